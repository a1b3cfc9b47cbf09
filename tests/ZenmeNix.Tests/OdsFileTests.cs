/*
 * Tests the .ods file layer. OdsWriter followed by OdsReader must give back an equal document, and
 * OdsStreamingValidator must accept a large written table. OdsReader must also expand the compact
 * repeated-row, repeated-column and repeated-cell forms found in spreadsheet files. Hand-written
 * content.xml is wrapped by Content with the needed namespaces and packaged by TempFiles.Package.
 */
using System;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using OdsToolkit.IO;
using OdsToolkit.Performance;
using OdsToolkit.Styles;
using Xunit;

namespace ZenmeNix.Tests;

public class OdsFileTests
{
    [Fact]
    public void WrittenDocumentReadsBackEqual()
    {
        var document = new OdsDocument();
        // One style sets every constructor argument and the other sets only a font colour, so both
        // full and sparse styles must survive the round trip.
        document.Styles.Add(new OdsStyleDefinition("Heading", "#FFFF00", "0.5pt solid #000000", "#FF0000", "14pt", "bold", "italic", "solid", "N1", "90", "center", "middle"));
        document.Styles.Add(new OdsStyleDefinition("Plain", fontColor: "#0000FF"));
        var sheet = new OdsSheet("Data");
        sheet.Rows.Add(Row(OdsCell.FromString("Name", "Heading"), OdsCell.FromNumber(1.25), OdsCell.FromNumber(2.5, formula: "of:=[.B1]*2")));
        // This row covers a boolean, a date with a time, a string with a hyperlink whose query
        // holds "&" (which XML must escape), and an empty cell.
        sheet.Rows.Add(Row(
            OdsCell.FromBoolean(true),
            OdsCell.FromDate(new DateTime(2026, 12, 13, 8, 30, 15)),
            new OdsCell { Type = OdsCellType.String, TextValue = "Site", Hyperlink = "https://example.org/a?b=1&c=2" },
            OdsCell.Empty()));
        // Column and row indices are zero-based, so index 1 is the second column.
        sheet.SetColumnWidth(1, "3.5cm");
        sheet.SetColumnHidden(2, true);
        sheet.SetRowHeight(0, "0.8cm");
        sheet.SetRowHidden(1, true);
        document.Sheets.Add(sheet);
        document.Sheets.Add(new OdsSheet("Hidden") { IsHidden = true });
        var path = TempFiles.NewPath("all.ods");

        OdsWriter.Write(path, document);
        var read = OdsReader.Read(path);

        // Comparing JSON serializations checks every public property at once. Any style, flag,
        // size or value lost on the round trip makes the strings differ.
        Assert.Equal(JsonConvert.SerializeObject(document), JsonConvert.SerializeObject(read));
        Assert.Equal("3.5cm", read.Sheets[0].GetColumnWidth(1));
        Assert.Equal("0.8cm", read.Sheets[0].GetRowHeight(0));
    }

    [Fact]
    public void StreamingValidatorAcceptsAWrittenLargeTable()
    {
        var document = new OdsDocument();
        var sheet = new OdsSheet("Large");
        // The sheet has 1001 rows and 11 columns holding row*11+column+0.5. The validator
        // recomputes the same formula, so for example row 2, column 3 must hold 25.5.
        sheet.SetSize(1001, 11, (row, column) => OdsCell.FromNumber(row * 11 + column + 0.5));
        document.Sheets.Add(sheet);
        var path = TempFiles.NewPath("large.ods");

        OdsWriter.Write(path, document);
        var result = OdsStreamingValidator.ValidateLargeTable(path, 1001, 11, (row, column) => row * 11 + column + 0.5);

        Assert.True(result.IsValid, string.Join("; ", result.Errors));
    }

    [Fact]
    public void ReaderUnrollsRepeatedColumnsRowsAndCells()
    {
        // Column style "CO1" resolves to "co1" despite the case and repeats 2.5cm over columns 0
        // and 1. The collapsed column inside the group becomes hidden column 2. The header row
        // repeats into rows 0..2, the collapsed grouped row is row 3, and the block repeated
        // 1048572 times adds only one more row, giving 5.
        var path = TempFiles.Package("repeated.ods", Content(
            "<office:automatic-styles><style:style style:name=\"co1\" style:family=\"table-column\"><style:table-column-properties style:column-width=\"2.5cm\"/></style:style>"
            + "<style:style style:name=\"ro1\" style:family=\"table-row\"><style:table-row-properties style:row-height=\"1cm\"/></style:style></office:automatic-styles>",
            "<table:table table:name=\"S\" table:visibility=\"filter\"><table:table-column table:style-name=\"CO1\" table:number-columns-repeated=\"2\"/><table:table-column-group><table:table-column table:visibility=\"collapse\"/></table:table-column-group>"
            + "<table:table-header-rows><table:table-row table:style-name=\"ro1\" table:number-rows-repeated=\"3\"><table:table-cell office:value-type=\"string\" table:style-name=\"ce1\" table:number-columns-repeated=\"2\"><text:p>kept</text:p></table:table-cell>"
            + "<table:table-cell office:value-type=\"currency\" office:value=\"1.5\" table:number-columns-repeated=\"0\"/></table:table-row></table:table-header-rows>"
            + "<table:table-row-group><table:table-row table:visibility=\"collapse\"><table:table-cell office:value-type=\"percentage\" office:value=\"0.25\" table:formula=\"of:=1\" table:number-columns-spanned=\"2\"><text:p><text:a xlink:href=\"\">a</text:a><text:a xlink:href=\"https://example.org/\">b</text:a></text:p></table:table-cell>"
            + "<table:covered-table-cell/><table:table-cell office:value-type=\"time\" office:time-value=\"PT12H00M00S\"/></table:table-row></table:table-row-group>"
            + "<table:table-row table:style-name=\"ro1\" table:number-rows-repeated=\"1048572\"><table:table-cell table:number-columns-repeated=\"3\"/></table:table-row></table:table>"));

        var sheet = OdsReader.Read(path).Sheets.Single();

        // Visibility "filter" does not count as hidden.
        Assert.False(sheet.IsHidden);
        Assert.Equal(("2.5cm", "2.5cm", null), (sheet.GetColumnWidth(0), sheet.GetColumnWidth(1), sheet.GetColumnWidth(2)));
        Assert.Equal(new[] { 2 }, sheet.HiddenColumns);
        Assert.Equal(new[] { 3 }, sheet.HiddenRows);
        Assert.Equal(("1cm", "1cm", null, 5), (sheet.GetRowHeight(0), sheet.GetRowHeight(2), sheet.GetRowHeight(3), sheet.Rows.Count));
        Assert.Equal(new[] { "kept ce1", "kept ce1" }, sheet.Rows[2].Cells.Take(2).Select(cell => cell.TextValue + " " + cell.StyleName));
        // number-columns-repeated 0 still yields one cell, so row 0 has 2 + 1 = 3 cells, the last
        // a currency read as 1.5.
        Assert.Equal((3, 1.5), (sheet.Rows[0].Cells.Count, sheet.Rows[0].Cells[2].NumberValue));
        // Repeated cells and rows are separate objects, so editing one copy leaves the others
        // unchanged.
        Assert.NotSame(sheet.Rows[0].Cells[0], sheet.Rows[0].Cells[1]);
        Assert.NotSame(sheet.Rows[0].Cells[0], sheet.Rows[1].Cells[0]);
        var other = sheet.Rows[3].Cells;
        // The percentage reads as its number and the formula is kept. Hyperlink takes the
        // non-empty href of the second link, the covered cell is Empty, and PT12H00M00S reads as
        // 0.5 of a day.
        Assert.Equal((0.25, "of:=1", "https://example.org/"), (other[0].NumberValue, other[0].Formula, other[0].Hyperlink));
        Assert.Equal((OdsCellType.Empty, 0.5), (other[1].Type, other[2].NumberValue));
    }

    [Fact]
    public void ReaderGivesNoSheetsForAFileWithNoSpreadsheetBody()
    {
        // A body holding office:text instead of office:spreadsheet gives zero sheets, while a zip
        // with no content.xml throws.
        var text = TempFiles.Package("text.ods", "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\"><office:body><office:text/></office:body></office:document-content>");

        Assert.Empty(OdsReader.Read(text).Sheets);
        var notOds = TempFiles.NewPath("empty.ods");
        using (ZipFile.Open(notOds, ZipArchiveMode.Create))
        {
        }

        Assert.Equal("content.xml not found", Assert.Throws<InvalidOperationException>(() => OdsReader.Read(notOds)).Message);
    }

    private static string Content(string automaticStyles, string tables)
        => "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\""
            + " xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:xlink=\"http://www.w3.org/1999/xlink\">"
            + automaticStyles + "<office:body><office:spreadsheet>" + tables + "</office:spreadsheet></office:body></office:document-content>";

    private static OdsRow Row(params OdsCell[] cells)
    {
        var row = new OdsRow();
        row.Cells.AddRange(cells);
        return row;
    }
}
