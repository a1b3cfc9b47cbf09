/*
 * A plain model of a text document, filled by OdtReader and written by OdtWriter, and read through
 * Newtonsoft.Json when a file is not a package. Text and Paragraphs both hold the body text: the
 * reader joins the paragraphs into Text with newlines, and the writer uses Text whenever it is not
 * empty.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace OdsToolkit.Odt.Core;

public sealed class OdtDocument
{
    /// <summary>
    /// Skipped by Newtonsoft.Json when serializing and deserializing.
    /// </summary>
    [JsonIgnore]
    internal bool IsReadOnly { get; set; }

    public string Text { get; set; } = string.Empty;

    public List<OdtParagraph> Paragraphs { get; } = new List<OdtParagraph>();

    public List<OdtTable> Tables { get; } = new List<OdtTable>();

    public List<Styles.OdtStyleDefinition> Styles { get; } = new List<Styles.OdtStyleDefinition>();
}

public sealed class OdtParagraph
{
    public string Text { get; set; } = string.Empty;

    public Styles.OdtFontStyle Font { get; set; } = new Styles.OdtFontStyle();

    public string? BackgroundColor { get; set; }
}

public sealed class OdtTable
{
    public List<OdtTableRow> Rows { get; } = new List<OdtTableRow>();
}

public sealed class OdtTableRow
{
    public List<OdtTableCell> Cells { get; } = new List<OdtTableCell>();
}

public sealed class OdtTableCell
{
    public string Text { get; set; } = string.Empty;

    public Styles.OdtFontStyle Font { get; set; } = new Styles.OdtFontStyle();

    public OdtImage? Image { get; set; }
}

public sealed class OdtImage
{
    public string Content { get; set; } = string.Empty;

    public int Width { get; set; }

    public int Height { get; set; }
}
