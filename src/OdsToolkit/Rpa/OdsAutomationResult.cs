/*
 * Defines the values that automation steps return. OdsAutomationResult carries a success flag,
 * optional error text and an optional payload, and is built through the Ok and Fail factories. The
 * other classes each hold the typed output of one kind of operation, such as a cell value, sheet
 * names, a DataTable, a found address, counts or colors. Each of them also has an optional
 * OdsAutomationResult reporting whether the operation succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace OdsToolkit.Rpa;

public sealed class OdsAutomationResult
{
    public bool Success { get; set; }

    public string? ErrorText { get; set; }

    public object? Result { get; set; } = null;

    /// <summary>
    /// Leaves Result and ErrorText null.
    /// </summary>
    public static OdsAutomationResult Ok() => new()
    {
        Success = true
    };

    public static OdsAutomationResult Ok(object? result) => new()
    {
        Success = true,
        Result = result
    };

    /// <summary>
    /// Leaves Result null; only the message is set.
    /// </summary>
    public static OdsAutomationResult Fail(string errorText) => new()
    {
        Success = false,
        ErrorText = errorText
    };
}

public sealed class OdsCellValueResult
{
    public string? TextValue { get; set; }

    public double? NumberValue { get; set; }

    public bool? BooleanValue { get; set; }

    public DateTime? DateValue { get; set; }

    public string? Formula { get; set; }

    public string? Hyperlink { get; set; }

    /// <summary>
    /// Returns the first set field in the order text, number, boolean, date, hyperlink. If both
    /// TextValue and NumberValue are set, the text wins. Formula is never returned, and when
    /// nothing is set the result is an empty string rather than null.
    /// </summary>
    public object GetValue()
    {
        if (TextValue is not null)
        {
            return TextValue;
        }

        if (NumberValue.HasValue)
        {
            return NumberValue.Value;
        }

        if (BooleanValue.HasValue)
        {
            return BooleanValue.Value;
        }

        if (DateValue.HasValue)
        {
            return DateValue.Value;
        }

        if (Hyperlink is not null)
        {
            return Hyperlink;
        }

        return string.Empty;
    }

    public OdsAutomationResult? Result { get; set; } = null;
}

public sealed class OdsWorksheetListResult
{
    public int WorksheetCount { get; set; }

    public List<string> WorksheetNames { get; set; } = new();

    public OdsAutomationResult? Result { get; set; } = null;
}

public sealed class OdsDataTableResult
{
    public DataTable? Table { get; set; }

    public OdsAutomationResult? Result { get; set; } = null;
}

public sealed class OdsRangeOperationResult
{
    public OdsAutomationResult? Result { get; set; } = null;
}

public sealed class OdsFindTextResult
{
    public string? Address { get; set; }

    public int? Row { get; set; }

    public int? Column { get; set; }

    public OdsAutomationResult? Result { get; set; } = null;
}

public sealed class OdsCountResult
{
    public int? RowCount { get; set; }

    public int? ColumnCount { get; set; }

    public OdsAutomationResult? Result { get; set; } = null;
}

public sealed class OdsCellColorResult
{
    public string? FontColor { get; set; }

    public string? BackgroundColor { get; set; }

    public OdsAutomationResult? Result { get; set; } = null;
}
