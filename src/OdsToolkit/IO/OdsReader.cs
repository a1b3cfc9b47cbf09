/*
 * Opens an OpenDocument spreadsheet zip and builds an OdsDocument from its content.xml and
 * styles.xml. Read first collects column widths and row heights from the automatic styles in
 * content.xml. It then copies named styles from styles.xml and walks each table element, expanding
 * repeated columns, rows and cells into separate entries and handing each cell element to
 * ParseCell. Widths and heights are looked up by style name in the maps that LoadAutomaticStyles
 * fills, so that step has to run before the sheets are walked. Sheets, rows and cells are appended
 * in document order.
 */
namespace OdsToolkit.IO;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Reads OpenDocument spreadsheets and converts them into <see cref="OdsDocument"/> objects.
/// </summary>
public static class OdsReader
{
    /// <summary>
    /// Caps column expansion within a sheet, both for column width and visibility settings and for
    /// repeated cells in one row; any repeats beyond it are dropped without an error.
    /// </summary>
    private const int MaxColumnCount = 16384;

    /// <summary>
    /// Throws when the zip has no content.xml. A missing styles.xml or spreadsheet body is not an
    /// error: the result then holds whatever was read so far, possibly no sheets. Parse failures
    /// from ParseCell propagate to the caller.
    /// </summary>
    public static OdsDocument Read(string path)
    {
        // The archive stays open for the whole method because ReadStyles opens a second entry from
        // it.
        using var archive = System.IO.Compression.ZipFile.OpenRead(path);
        var document = new OdsDocument();

        var contentEntry = archive.GetEntry("content.xml") ?? throw new InvalidOperationException("content.xml not found");
        using (var contentStream = contentEntry.Open())
        {
            var contentDocument = XDocument.Load(contentStream);
            // Built before the loops below so they can resolve style names. ReadStyles runs before
            // the body check, so named styles are kept even when the file has no spreadsheet body.
            var automaticStyles = LoadAutomaticStyles(contentDocument);
            ReadStyles(archive, document);

            var body = contentDocument.Root?.Element(OdsXml.Office + "body")?.Element(OdsXml.Office + "spreadsheet");
            if (body is null)
            {
                return document;
            }

            foreach (var sheetElement in body.Elements(OdsXml.Table + "table"))
            {
                // Every unnamed table gets the same fallback name, so sheet names can repeat.
                var sheetName = sheetElement.Attribute(OdsXml.Table + "name")?.Value ?? "Sheet";
                var sheet = new OdsSheet(sheetName);
                var sheetVisibility = sheetElement.Attribute(OdsXml.Table + "visibility")?.Value;
                // Only the value "collapse", compared without case, hides the sheet; an absent or
                // different value leaves it visible.
                sheet.IsHidden = string.Equals(sheetVisibility, "collapse", StringComparison.OrdinalIgnoreCase);

                // Zero-based position that runs across all column elements of the sheet, so each
                // element continues where the previous one's repeats ended. Example: a column
                // repeated 3 times followed by a plain column sets indexes 0 to 2, then 3.
                var columnIndex = 0;
                // Columns and rows inside header and group elements are read in document order
                // with the rest.
                foreach (var columnElement in sheetElement.Descendants(OdsXml.Table + "table-column"))
                {
                    var repeatValue = ParseRepeatCount(columnElement.Attribute(OdsXml.Table + "number-columns-repeated")?.Value);
                    var columnStyleName = columnElement.Attribute(OdsXml.Table + "style-name")?.Value;
                    var columnVisibility = columnElement.Attribute(OdsXml.Table + "visibility")?.Value;

                    for (int i = 0; i < repeatValue && columnIndex < MaxColumnCount; i++)
                    {
                        // The width is kept as the raw attribute text with its unit, not
                        // converted; an unknown style name leaves the width unset.
                        if (!string.IsNullOrWhiteSpace(columnStyleName) && automaticStyles.ColumnWidths.TryGetValue(columnStyleName, out var width))
                        {
                            sheet.SetColumnWidth(columnIndex, width);
                        }

                        if (string.Equals(columnVisibility, "collapse", StringComparison.OrdinalIgnoreCase))
                        {
                            sheet.SetColumnHidden(columnIndex, true);
                        }

                        columnIndex++;
                    }
                }

                var rowElements = sheetElement.Descendants(OdsXml.Table + "table-row").ToList();
                // Index of the last row element that has a direct table-cell carrying
                // office:value-type. When no row has a value, this is -1 and every row element is
                // read once regardless of its repeat count.
                var lastValueRow = rowElements.FindLastIndex(element => element.Elements(OdsXml.Table + "table-cell").Any(cell => cell.Attribute(OdsXml.Office + "value-type") != null));
                // Follows the expanded row position, so it equals the index each row gets in
                // sheet.Rows. Example: elements [repeat 2 with a value, repeat 1000 empty] give
                // lastValueRow 0, rows 0 and 1 from the first element, and only row 2 from the
                // second.
                var rowIndex = 0;
                // A repeated row is read as that many rows, each with the element's cells, height
                // and visibility. Files pad a sheet with empty rows repeated up to its last row,
                // so a row element after the last one that holds a value stays one row.
                foreach (var rowElement in rowElements.SelectMany((element, index) => Enumerable.Repeat(element, index <= lastValueRow ? ParseRepeatCount(element.Attribute(OdsXml.Table + "number-rows-repeated")?.Value) : 1)))
                {
                    // Each copy of a repeated row gets a new OdsRow whose cells are parsed again,
                    // so copies share no cell objects.
                    var row = new OdsRow();

                    var rowStyleName = rowElement.Attribute(OdsXml.Table + "style-name")?.Value;
                    if (!string.IsNullOrWhiteSpace(rowStyleName) && automaticStyles.RowHeights.TryGetValue(rowStyleName, out var rowHeight))
                    {
                        sheet.SetRowHeight(rowIndex, rowHeight);
                    }

                    var rowVisibility = rowElement.Attribute(OdsXml.Table + "visibility")?.Value;
                    if (string.Equals(rowVisibility, "collapse", StringComparison.OrdinalIgnoreCase))
                    {
                        sheet.SetRowHidden(rowIndex, true);
                    }

                    // A covered cell, hidden under a merged one, holds its column as an empty cell.
                    foreach (var cellElement in rowElement.Elements().Where(element => element.Name == OdsXml.Table + "table-cell" || element.Name == OdsXml.Table + "covered-table-cell"))
                    {
                        // A repeated cell is expanded into that many copies of the parsed cell,
                        // each with its value, style, formula and link. Expansion stops at
                        // MaxColumnCount so a huge repeat count cannot grow the row without bound.
                        var cellRepeatCount = CellParseRepeatCount(cellElement.Attribute(OdsXml.Table + "number-columns-repeated")?.Value);
                        // A missing or invalid count gives 0 and falls to the single-cell branch,
                        // while a count of 1 takes the loop and also adds one cell. Example:
                        // number-columns-repeated "3" adds three separately parsed cells.
                        if (cellRepeatCount > 0)
                        {
                            for (int i = 0; i < cellRepeatCount && row.Cells.Count < MaxColumnCount; i++)
                            {
                                row.Cells.Add(ParseCell(cellElement));
                            }
                        }
                        else
                        {
                            row.Cells.Add(ParseCell(cellElement));
                        }
                    }

                    // Rows are added even when they are empty, which keeps positions aligned with
                    // the heights and hidden flags set above.
                    sheet.Rows.Add(row);
                    rowIndex++;
                }

                document.Sheets.Add(sheet);
            }

            return document;
        }
    }

    /// <summary>
    /// Numbers (float, currency and percentage) and dates are parsed with the invariant culture,
    /// and a time becomes its number of days, as spreadsheets count it; a value that fails to
    /// parse throws rather than yielding an empty cell. Unknown or missing value types become
    /// empty cells that still keep formula, style and link.
    /// </summary>
    private static OdsCell ParseCell(XElement cellElement)
    {
        var valueType = cellElement.Attribute(OdsXml.Office + "value-type")?.Value;
        var styleName = cellElement.Attribute(OdsXml.Table + "style-name")?.Value;
        var formula = cellElement.Attribute(OdsXml.Table + "formula")?.Value;
        // The first text:a anywhere inside the cell whose xlink:href is not blank, in document
        // order; null when there is none.
        var hyperlink = cellElement.Descendants(OdsXml.Text + "a")
            .Select(link => link.Attribute(OdsXml.XLink + "href")?.Value)
            .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));

        // A string cell reads only its first text:p, including the text of that element's
        // children; further paragraphs are dropped. Missing value attributes fall back to 0,
        // false, DateTime.MinValue or a zero duration. Example: time-value "PT1H30M" becomes 1.5 /
        // 24 = 0.0625.
        var cell = valueType switch
        {
            "string" => OdsCell.FromString(cellElement.Element(OdsXml.Text + "p")?.Value ?? string.Empty, styleName),
            "float" or "currency" or "percentage" => OdsCell.FromNumber(double.Parse(cellElement.Attribute(OdsXml.Office + "value")?.Value ?? "0", CultureInfo.InvariantCulture), styleName, formula),
            "boolean" => OdsCell.FromBoolean(bool.Parse(cellElement.Attribute(OdsXml.Office + "boolean-value")?.Value ?? "false"), styleName),
            "date" => OdsCell.FromDate(DateTime.Parse(cellElement.Attribute(OdsXml.Office + "date-value")?.Value ?? DateTime.MinValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), styleName),
            "time" => OdsCell.FromNumber(XmlConvert.ToTimeSpan(cellElement.Attribute(OdsXml.Office + "time-value")?.Value ?? "PT0S").TotalDays, styleName, formula),
            _ => OdsCell.Empty()
        };
        // Set after the switch for every branch, including those whose factory takes no formula,
        // so each cell keeps its formula, style and link; this overwrites whatever the factory
        // set.
        cell.Formula = formula;
        cell.StyleName = styleName;
        cell.Hyperlink = hyperlink;
        return cell;
    }

    /// <summary>
    /// Copies each style:style with a non-blank name, wherever it sits in styles.xml, into
    /// document.Styles as raw attribute strings. Nothing is parsed or validated, and absent
    /// properties are passed as null.
    /// </summary>
    private static void ReadStyles(ZipArchive archive, OdsDocument document)
    {
        var stylesEntry = archive.GetEntry("styles.xml");
        if (stylesEntry == null)
        {
            return;
        }

        using var stylesStream = stylesEntry.Open();
        var stylesDocument = XDocument.Load(stylesStream);

        foreach (var styleElement in stylesDocument.Descendants(OdsXml.Style + "style"))
        {
            var name = styleElement.Attribute(OdsXml.Style + "name")?.Value;
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            var cellProperties = styleElement.Element(OdsXml.Style + "table-cell-properties");
            var textProperties = styleElement.Element(OdsXml.Style + "text-properties");

            var backgroundColor = cellProperties?.Attribute(OdsXml.Fo + "background-color")?.Value;
            var border = cellProperties?.Attribute(OdsXml.Fo + "border")?.Value;
            var dataStyleName = cellProperties?.Attribute(OdsXml.Style + "data-style-name")?.Value;
            var rotationAngle = cellProperties?.Attribute(OdsXml.Style + "rotation-angle")?.Value;
            var textAlign = cellProperties?.Attribute(OdsXml.Fo + "text-align")?.Value;
            var verticalAlign = cellProperties?.Attribute(OdsXml.Style + "vertical-align")?.Value;

            var foreColor = textProperties?.Attribute(OdsXml.Fo + "color")?.Value;
            var fontSize = textProperties?.Attribute(OdsXml.Fo + "font-size")?.Value;
            var fontWeight = textProperties?.Attribute(OdsXml.Fo + "font-weight")?.Value;
            var fontStyle = textProperties?.Attribute(OdsXml.Fo + "font-style")?.Value;
            var textUnderline = textProperties?.Attribute(OdsXml.Style + "text-underline-style")?.Value;

            document.Styles.Add(new OdsToolkit.Styles.OdsStyleDefinition(
                name,
                backgroundColor,
                border,
                foreColor,
                fontSize,
                fontWeight,
                fontStyle,
                textUnderline,
                dataStyleName,
                rotationAngle,
                textAlign,
                verticalAlign));
        }
    }

    /// <summary>
    /// Reads only the direct style:style children of office:automatic-styles in content.xml and
    /// keeps column widths and row heights keyed by style name. Styles of other families, and
    /// styles without the relevant property, are skipped.
    /// </summary>
    private static AutomaticStyles LoadAutomaticStyles(XDocument content)
    {
        var automaticStyles = new AutomaticStyles();

        var automaticStylesElement = content.Root?.Element(OdsXml.Office + "automatic-styles");
        if (automaticStylesElement is null)
        {
            return automaticStyles;
        }

        foreach (var styleElement in automaticStylesElement.Elements(OdsXml.Style + "style"))
        {
            var styleName = styleElement.Attribute(OdsXml.Style + "name")?.Value;
            if (string.IsNullOrWhiteSpace(styleName))
            {
                continue;
            }

            var family = styleElement.Attribute(OdsXml.Style + "family")?.Value;
            if (string.Equals(family, "table-column", StringComparison.OrdinalIgnoreCase))
            {
                var properties = styleElement.Element(OdsXml.Style + "table-column-properties");
                var width = properties?.Attribute(OdsXml.Style + "column-width")?.Value;
                if (!string.IsNullOrWhiteSpace(width))
                {
                    // A repeated style name overwrites the earlier entry, so the last definition
                    // wins.
                    automaticStyles.ColumnWidths[styleName] = width;
                }
            }

            if (string.Equals(family, "table-row", StringComparison.OrdinalIgnoreCase))
            {
                var properties = styleElement.Element(OdsXml.Style + "table-row-properties");
                var height = properties?.Attribute(OdsXml.Style + "row-height")?.Value;
                if (!string.IsNullOrWhiteSpace(height))
                {
                    automaticStyles.RowHeights[styleName] = height;
                }
            }
        }

        return automaticStyles;
    }

    /// <summary>
    /// Missing, non-numeric, zero or negative repeat values count as a single column or row.
    /// </summary>
    private static int ParseRepeatCount(string? repeatValue)
        => int.TryParse(repeatValue, out var parsed) && parsed > 0 ? parsed : 1;

    /// <summary>
    /// Unlike ParseRepeatCount, this returns 0 for a missing, non-numeric, zero or negative value,
    /// and Read then adds a single cell.
    /// </summary>
    private static int CellParseRepeatCount(string? repeatValue)
        => int.TryParse(repeatValue, out var parsed) && parsed > 0 ? parsed : 0;

    /// <summary>
    /// Namespace URIs joined with local names through the + operator to build the XNames used in
    /// every lookup; an element in another namespace is not found.
    /// </summary>
    internal static class OdsXml
    {
        public static readonly XNamespace Office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        public static readonly XNamespace Table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
        public static readonly XNamespace Text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        public static readonly XNamespace Style = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
        public static readonly XNamespace Fo = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";
        public static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";
        public static readonly XNamespace Draw = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0";
        public static readonly XNamespace Chart = "urn:oasis:names:tc:opendocument:xmlns:chart:1.0";
        public static readonly XNamespace Manifest = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0";
    }

    /// <summary>
    /// Maps each automatic style name to raw width or height text. The keys compare without case;
    /// the maps are filled once by LoadAutomaticStyles and read by Read.
    /// </summary>
    private sealed class AutomaticStyles
    {
        public Dictionary<string, string> ColumnWidths { get; } = new(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, string> RowHeights { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
