/*
 * Result holders for automation calls, each pairing an OdtAutomationResult that starts as
 * OdtAutomationResult.Ok() with either the ranges found or a selected fragment and its page
 * number.
 */
using System.Collections.Generic;

using OdsToolkit.Odt.Core;

namespace OdsToolkit.Odt.Rpa;

public sealed class OdtRangesResult
{
    public OdtAutomationResult Result { get; set; } = OdtAutomationResult.Ok();

    public List<OdtRangeRef> Ranges { get; set; } = new List<OdtRangeRef>();
}

public sealed class OdtSelectRangeResult
{
    public OdtAutomationResult Result { get; set; } = OdtAutomationResult.Ok();

    public string Fragment { get; set; } = string.Empty;

    public int PageNumber { get; set; } = 0;
}
