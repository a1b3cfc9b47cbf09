/*
 * Serializes an in-memory spreadsheet into a zip package. Write creates the file and adds the
 * entries in a fixed order: the uncompressed mimetype first, then content.xml, then styles.xml,
 * then the manifest. BuildContent walks every sheet and writes its column elements, then one row
 * element per row and one cell element per cell. Sizing styles for columns and rows are collected
 * into automatic-styles as it goes. BuildCell and BuildFrame share the archive and the manifest
 * list with Write. Embedded images and charts become entries of their own while content is being
 * built, and their paths are added to the list, so the manifest can only be written once
 * content.xml is done.
 */
namespace OdsToolkit.IO;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using OdsXml = OdsReader.OdsXml;

/// <summary>
/// Writes <see cref="OdsDocument"/> objects as OpenDocument spreadsheet packages that
/// <see cref="OdsReader"/> reads back.
/// </summary>
public static class OdsWriter
{
    private const string MimeType = "application/vnd.oasis.opendocument.spreadsheet";
    private const string ChartMimeType = "application/vnd.oasis.opendocument.chart";

    /// <summary>
    /// File.Create replaces an existing file. The archive is disposed before the file stream, which
    /// lets it finish the zip directory before the file closes.
    /// </summary>
    public static void Write(string path, OdsDocument document)
    {
        using var output = File.Create(path);
        using var archive = new ZipArchive(output, ZipArchiveMode.Create);
        // The manifest starts with the package root and the two XML parts; BuildFrame appends
        // images and charts while content.xml is being built.
        var manifest = new List<(string Path, string MediaType)> { ("/", MimeType), ("content.xml", "text/xml"), ("styles.xml", "text/xml") };

        // The mimetype entry comes first and is stored uncompressed, as the format asks.
        WriteEntry(archive, "mimetype", Encoding.ASCII.GetBytes(MimeType), CompressionLevel.NoCompression);
        // This call must come before the manifest is written, because it is the step that adds the
        // embedded objects to the list.
        WriteEntry(archive, "content.xml", BuildContent(document, archive, manifest));
        WriteEntry(archive, "styles.xml", BuildStyles(document));

        var manifestRoot = new XElement(OdsXml.Manifest + "manifest",
            new XAttribute(XNamespace.Xmlns + "manifest", OdsXml.Manifest),
            new XAttribute(OdsXml.Manifest + "version", "1.2"),
            manifest.Select(entry => new XElement(OdsXml.Manifest + "file-entry",
                new XAttribute(OdsXml.Manifest + "full-path", entry.Path),
                new XAttribute(OdsXml.Manifest + "media-type", entry.MediaType))));
        WriteEntry(archive, "META-INF/manifest.xml", ToBytes(manifestRoot));
    }

    private static byte[] BuildContent(OdsDocument document, ZipArchive archive, List<(string Path, string MediaType)> manifest)
    {
        // Filled by SizedElement; it sits in front of the body in the root, as a style's
        // definition comes before its use.
        var automaticStyles = new XElement(OdsXml.Office + "automatic-styles");
        // The number of automatic styles so far, which names the next one; counting the
        // elements again for each row would make a save quadratic in the row count.
        var styleCount = 0;
        var spreadsheet = new XElement(OdsXml.Office + "spreadsheet");

        // Sheets become table elements in document order, and hidden sheets are collapsed.
        foreach (var sheet in document.Sheets)
        {
            var table = new XElement(OdsXml.Table + "table", new XAttribute(OdsXml.Table + "name", sheet.Name));
            if (sheet.IsHidden)
            {
                table.Add(new XAttribute(OdsXml.Table + "visibility", "collapse"));
            }

            // At least one column is written, since a table needs one; widths and hidden columns
            // past the last cell are kept too.
            var columnCount = new[] { 1, sheet.GetSize().Columns }
                .Concat(sheet.ColumnWidths.Keys.Select(index => index + 1))
                .Concat(sheet.HiddenColumns.Select(index => index + 1))
                .Max();
            // Worked example: with cells reaching 3 columns and a width set for zero-based column
            // 5, columnCount is max(1, 3, 6) = 6, so elements for columns 0 to 5 are written.
            for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                // styleCount is passed by ref, so names keep counting across columns, rows and
                // sheets. A width on column 0 followed by a height on row 0 gives "table-column1"
                // and then "table-row2".
                table.Add(SizedElement(automaticStyles, ref styleCount, "table-column", "column-width", sheet.ColumnWidths, sheet.HiddenColumns, columnIndex));
            }

            // One element a row and a cell, never a repeated one.
            for (var rowIndex = 0; rowIndex < sheet.Rows.Count; rowIndex++)
            {
                var row = SizedElement(automaticStyles, ref styleCount, "table-row", "row-height", sheet.RowHeights, sheet.HiddenRows, rowIndex);
                // Cells carry no column index and no repeat count, so a cell's position in the row
                // is its position in the Cells list.
                foreach (var cell in sheet.Rows[rowIndex].Cells)
                {
                    row.Add(BuildCell(cell, archive, manifest));
                }

                table.Add(row);
            }

            spreadsheet.Add(table);
        }

        // The namespace declarations go on the root so every part of the content shares the same
        // prefixes.
        var root = new XElement(OdsXml.Office + "document-content",
            Namespaces(),
            new XAttribute(OdsXml.Office + "version", "1.2"),
            automaticStyles,
            new XElement(OdsXml.Office + "body", spreadsheet));
        return ToBytes(root);
    }

    /// <summary>
    /// Builds the value attributes for the cell's type. text holds what is shown in the cell's
    /// paragraph; an Empty cell sets no value type and leaves text null.
    /// </summary>
    private static XElement BuildCell(OdsCell cell, ZipArchive archive, List<(string Path, string MediaType)> manifest)
    {
        var element = new XElement(OdsXml.Table + "table-cell");
        string? text = null;
        switch (cell.Type)
        {
            case OdsCellType.String:
                element.Add(new XAttribute(OdsXml.Office + "value-type", "string"));
                // A string cell with no text still gets an empty paragraph.
                text = cell.TextValue ?? string.Empty;
                break;
            case OdsCellType.Float:
                var number = cell.NumberValue ?? 0;
                // The "R" format keeps every digit, so the value reads back as the same double;
                // the paragraph uses the shorter default form, for example 2.5 as "2.5".
                element.Add(new XAttribute(OdsXml.Office + "value-type", "float"), new XAttribute(OdsXml.Office + "value", number.ToString("R", CultureInfo.InvariantCulture)));
                text = number.ToString(CultureInfo.InvariantCulture);
                break;
            case OdsCellType.Boolean:
                var boolean = cell.BooleanValue ?? false;
                element.Add(new XAttribute(OdsXml.Office + "value-type", "boolean"), new XAttribute(OdsXml.Office + "boolean-value", boolean ? "true" : "false"));
                // The attribute stores lower-case "true" or "false", while the shown text is
                // "TRUE" or "FALSE".
                text = boolean ? "TRUE" : "FALSE";
                break;
            case OdsCellType.Date:
                // A missing date becomes DateTime.MinValue, written as "0001-01-01T00:00:00". The
                // F digits drop trailing zeros, and the point too when the fraction is zero, so
                // half a second past 12:30 gives "…T12:30:00.5".
                var date = (cell.DateValue ?? DateTime.MinValue).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                element.Add(new XAttribute(OdsXml.Office + "value-type", "date"), new XAttribute(OdsXml.Office + "date-value", date));
                text = date;
                break;
        }

        if (!string.IsNullOrEmpty(cell.Formula))
        {
            // The formula is written next to the value, which stays as the cell's stored result.
            element.Add(new XAttribute(OdsXml.Table + "formula", cell.Formula));
        }

        if (!string.IsNullOrEmpty(cell.StyleName))
        {
            element.Add(new XAttribute(OdsXml.Table + "style-name", cell.StyleName));
        }

        if (cell.EmbeddedObject is not null)
        {
            // The frame goes in before the paragraph, so it comes first in the cell element.
            element.Add(BuildFrame(cell.EmbeddedObject, archive, manifest));
        }

        // The link text is the cell's own text; an Empty cell has none and shows the URL itself.
        if (!string.IsNullOrEmpty(cell.Hyperlink))
        {
            element.Add(new XElement(OdsXml.Text + "p", new XElement(OdsXml.Text + "a",
                new XAttribute(OdsXml.XLink + "type", "simple"),
                new XAttribute(OdsXml.XLink + "href", cell.Hyperlink),
                text ?? cell.Hyperlink)));
        }
        else if (text is not null)
        {
            element.Add(new XElement(OdsXml.Text + "p", text));
        }

        return element;
    }

    /// <summary>
    /// An image goes into the package under its file name; a chart becomes an embedded chart
    /// document in a folder named after it, holding its title and its range.
    /// </summary>
    private static XElement BuildFrame(OdsEmbeddedObject embedded, ZipArchive archive, List<(string Path, string MediaType)> manifest)
    {
        // An embedded object that is neither an image nor a chart gets only the named, empty
        // frame.
        var frame = new XElement(OdsXml.Draw + "frame", new XAttribute(OdsXml.Draw + "name", embedded.Name));
        if (embedded is OdsImageDefinition image)
        {
            // Content holds the image as Base64 and is decoded to raw bytes. FileName serves as
            // both the zip path and the href, so the two always match.
            WriteEntry(archive, image.FileName, Convert.FromBase64String(image.Content));
            manifest.Add((image.FileName, image.MimeType));
            frame.Add(new XElement(OdsXml.Draw + "image", Link(image.FileName)));
        }
        else if (embedded is OdsChartDefinition chart)
        {
            // Builds a minimal bar chart document that holds only the chart's title and the cell
            // range it plots.
            var chartContent = new XElement(OdsXml.Office + "document-content",
                Namespaces(),
                new XAttribute(OdsXml.Office + "version", "1.2"),
                new XElement(OdsXml.Office + "body", new XElement(OdsXml.Office + "chart",
                    new XElement(OdsXml.Chart + "chart",
                        new XAttribute(OdsXml.Chart + "class", "chart:bar"),
                        new XElement(OdsXml.Chart + "title", new XElement(OdsXml.Text + "p", chart.Title)),
                        new XElement(OdsXml.Chart + "plot-area", new XAttribute(OdsXml.Table + "cell-range-address", chart.RangeAddress))))));
            WriteEntry(archive, chart.Name + "/content.xml", ToBytes(chartContent));
            // The chart folder is listed with the chart media type and its content.xml as XML, and
            // the frame points at the folder through the relative "./" path.
            manifest.Add((chart.Name + "/", ChartMimeType));
            manifest.Add((chart.Name + "/content.xml", "text/xml"));
            frame.Add(new XElement(OdsXml.Draw + "object", Link("./" + chart.Name)));
        }

        return frame;
    }

    /// <summary>
    /// Each style stands where <see cref="OdsReader"/> reads it back: a table-cell style with its
    /// cell and text properties.
    /// </summary>
    private static byte[] BuildStyles(OdsDocument document)
    {
        var styles = new XElement(OdsXml.Office + "styles");
        // Styles whose name is null, empty or whitespace are skipped, since cells refer to styles
        // only by name.
        foreach (var style in document.Styles.Where(item => !string.IsNullOrWhiteSpace(item.Name)))
        {
            styles.Add(new XElement(OdsXml.Style + "style",
                new XAttribute(OdsXml.Style + "name", style.Name),
                new XAttribute(OdsXml.Style + "family", "table-cell"),
                Properties(OdsXml.Style + "table-cell-properties",
                    (OdsXml.Fo + "background-color", style.BackgroundColor),
                    (OdsXml.Fo + "border", style.Border),
                    (OdsXml.Style + "data-style-name", style.NumberFormat),
                    (OdsXml.Style + "rotation-angle", style.TextRotation),
                    (OdsXml.Fo + "text-align", style.HorizontalAlignment),
                    (OdsXml.Style + "vertical-align", style.VerticalAlignment)),
                Properties(OdsXml.Style + "text-properties",
                    (OdsXml.Fo + "color", style.FontColor),
                    (OdsXml.Fo + "font-size", style.FontSize),
                    (OdsXml.Fo + "font-weight", style.FontWeight),
                    (OdsXml.Fo + "font-style", style.FontStyle),
                    (OdsXml.Style + "text-underline-style", style.Underline))));
        }

        return ToBytes(new XElement(OdsXml.Office + "document-styles",
            Namespaces(),
            new XAttribute(OdsXml.Office + "version", "1.2"),
            styles));
    }

    /// <summary>
    /// Null when no value is set, so the element is left out.
    /// </summary>
    private static XElement? Properties(XName name, params (XName Name, string Value)[] attributes)
    {
        // Only null values are dropped, so an empty string still becomes an attribute; when every
        // value is null, the properties element is left out.
        var set = attributes.Where(attribute => attribute.Value is not null).Select(attribute => new XAttribute(attribute.Name, attribute.Value)).ToList();
        return set.Count == 0 ? null : new XElement(name, set);
    }

    /// <summary>
    /// A table-column or table-row element: its size goes through an automatic style of the same
    /// family, and a hidden one is collapsed.
    /// </summary>
    private static XElement SizedElement(XElement automaticStyles, ref int styleCount, string family, string property, IReadOnlyDictionary<int, string> sizes, ISet<int> hidden, int index)
    {
        var element = new XElement(OdsXml.Table + family);
        if (sizes.TryGetValue(index, out var size))
        {
            // The counter is incremented before use, so the first sized element of a save is named
            // family plus 1, such as "table-column1".
            var styleName = $"{family}{++styleCount}";
            automaticStyles.Add(new XElement(OdsXml.Style + "style",
                new XAttribute(OdsXml.Style + "name", styleName),
                new XAttribute(OdsXml.Style + "family", family),
                new XElement(OdsXml.Style + family + "-properties", new XAttribute(OdsXml.Style + property, size))));
            element.Add(new XAttribute(OdsXml.Table + "style-name", styleName));
        }

        // Hiding does not depend on size: an element can have a style, a collapsed visibility,
        // both or neither.
        if (hidden.Contains(index))
        {
            element.Add(new XAttribute(OdsXml.Table + "visibility", "collapse"));
        }

        return element;
    }

    /// <summary>
    /// Shared by images and charts; "embed" with "onLoad" shows the object inside the frame as soon
    /// as the document loads.
    /// </summary>
    private static IEnumerable<XAttribute> Link(string href) => new[]
    {
        new XAttribute(OdsXml.XLink + "href", href),
        new XAttribute(OdsXml.XLink + "type", "simple"),
        new XAttribute(OdsXml.XLink + "show", "embed"),
        new XAttribute(OdsXml.XLink + "actuate", "onLoad")
    };

    /// <summary>
    /// Used by content.xml, styles.xml and each chart's content, so all parts declare the same
    /// prefixes.
    /// </summary>
    private static IEnumerable<XAttribute> Namespaces() => new[]
    {
        new XAttribute(XNamespace.Xmlns + "office", OdsXml.Office),
        new XAttribute(XNamespace.Xmlns + "style", OdsXml.Style),
        new XAttribute(XNamespace.Xmlns + "text", OdsXml.Text),
        new XAttribute(XNamespace.Xmlns + "table", OdsXml.Table),
        new XAttribute(XNamespace.Xmlns + "fo", OdsXml.Fo),
        new XAttribute(XNamespace.Xmlns + "xlink", OdsXml.XLink),
        new XAttribute(XNamespace.Xmlns + "draw", OdsXml.Draw),
        new XAttribute(XNamespace.Xmlns + "chart", OdsXml.Chart),
        // Formulas name their grammar with this prefix, as in "of:=SUM([.A1:.A3])".
        new XAttribute(XNamespace.Xmlns + "of", "urn:oasis:names:tc:opendocument:xmlns:of:1.2")
    };

    /// <summary>
    /// UTF8Encoding(false) writes no byte-order mark. The inner using disposes the writer, which
    /// flushes it into the buffer before ToArray reads it, and DisableFormatting adds no whitespace
    /// between elements.
    /// </summary>
    private static byte[] ToBytes(XElement root)
    {
        using var buffer = new MemoryStream();
        using (var writer = new StreamWriter(buffer, new UTF8Encoding(false)))
        {
            new XDocument(new XDeclaration("1.0", "UTF-8", null), root).Save(writer, SaveOptions.DisableFormatting);
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// Entries are compressed with Optimal unless a level is passed; only mimetype is stored
    /// uncompressed.
    /// </summary>
    private static void WriteEntry(ZipArchive archive, string name, byte[] content, CompressionLevel level = CompressionLevel.Optimal)
    {
        using var stream = archive.CreateEntry(name, level).Open();
        stream.Write(content, 0, content.Length);
    }
}
