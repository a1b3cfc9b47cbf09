/*
 * Tests drive one OdtAutomation instance through creating, saving, reopening, editing and querying
 * documents, and check text, tables, result objects and error messages. Documents come either from
 * the automation API or from the Document helper, which builds tables of two rows with two equal
 * cells each. Tables are compared as strings, through the statically imported Text helper or the
 * local Cells helper, with cells joined by commas and rows by semicolons. Each file goes to a
 * fresh folder from TempFiles, so no two tests touch the same file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OdsToolkit.Odt.Core;
using OdsToolkit.Odt.Rpa;
using Xunit;
using static ZenmeNix.Tests.OdsAutomationTests;

namespace ZenmeNix.Tests;

public class OdtAutomationTests
{
    /// <summary>
    /// Expected document text joins paragraphs with the platform newline, so the assertions are
    /// built with it too.
    /// </summary>
    private static readonly string NL = Environment.NewLine;
    /// <summary>
    /// xUnit creates a new class instance for each test, so the IsError flag read in one test does
    /// not come from another.
    /// </summary>
    private readonly OdtAutomation _odt = new();

    [Fact]
    public void DocumentIsSavedAndOpenedAgain()
    {
        var document = _odt.CreateOdtDocument();
        _odt.AddParagraphOdtDocument(document, "First");
        _odt.AddParagraphOdtDocument(document, "Second", "Arial", 12, "Bold Italic", "#FF0000", "#FFFFFF");
        var path = TempFiles.NewPath("doc.odt");
        Assert.True(_odt.SaveOdtDocument(document, path).Success);

        var reopened = _odt.OpenOdtDocument(path);

        Assert.Equal("First" + NL + "Second", _odt.GetTextOdtDocument(reopened).Text);
        Assert.True(_odt.PrintOdtDocument(reopened).Success);
        Assert.True(_odt.CloseOdtDocument(reopened).Success);
        var font = document.Paragraphs[1].Font;
        // The style string "Bold Italic" turns on Bold and Italic and leaves Underline off; the
        // font is read from the in-memory document, not the reopened one.
        Assert.Equal(("Arial", 12.0, true, true, false), (font.FontName, font.FontSize.Value, font.Bold, font.Italic, font.Underline));
    }

    [Fact]
    public void JsonDocumentOpensWithItsTextAndTables()
    {
        var path = TempFiles.NewPath("doc.json");
        // The stored IsReadOnly flag is true, yet the SetText call below is expected to succeed,
        // so only the readOnly argument of OpenOdtDocument blocks writes.
        File.WriteAllText(path, "{\"Text\":\"Hello\",\"IsReadOnly\":true,\"Paragraphs\":[{\"Text\":\"Hello\"}],\"Tables\":[{\"Rows\":[{\"Cells\":[{\"Text\":\"a\"},{\"Text\":\"b\"}]}]}]}");

        var document = _odt.OpenOdtDocument(path);

        Assert.Equal("Hello", _odt.GetTextOdtDocument(document).Text);
        Assert.Equal("a,b", Text(_odt.GetOneTableOdtDocument(document, 1).Table));
        Assert.True(_odt.SetTextOdtDocument(document, "writable").Success);
        // A missing file gives null rather than an exception and sets the instance's IsError flag.
        Assert.Null(_odt.OpenOdtDocument(TempFiles.NewPath("missing.odt")));
        Assert.True(_odt.IsError);
    }

    [Fact]
    public void ReaderFillsCoveredAndRepeatedCells()
    {
        // The package has only content.xml, with a heading, a list item, a spanned cell, a covered
        // cell, a cell holding two paragraphs and a repeated cell.
        var path = TempFiles.Package("cells.odt",
            "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\">"
            + "<office:body><office:text><text:p>One</text:p><text:h>heading</text:h><text:list><text:list-item><text:p>item</text:p></text:list-item></text:list><text:p>Two</text:p><table:table>"
            + "<table:table-header-rows><table:table-row><table:table-cell table:number-columns-spanned=\"2\"><text:p>span</text:p></table:table-cell><table:covered-table-cell/><table:table-cell><text:p>c</text:p><text:p>d</text:p></table:table-cell></table:table-row></table:table-header-rows>"
            + "<table:table-row><table:table-cell table:number-columns-repeated=\"2\"><text:p>r</text:p></table:table-cell><table:table-cell table:number-columns-spanned=\"2\"><text:p>s</text:p></table:table-cell></table:table-row>"
            + "</table:table></office:text></office:body></office:document-content>");

        var document = _odt.OpenOdtDocument(path);

        // Headings and the paragraphs inside list items are read as paragraphs, in document order.
        Assert.Equal("One" + NL + "heading" + NL + "item" + NL + "Two", document.Text);
        // Traced: "span" spans two columns and the covered cell becomes an empty cell; the "c" and
        // "d" paragraphs stay in one cell, joined by a newline; the repeated cell yields "r"
        // twice; and the spanned "s" is followed by an empty filler cell.
        Assert.Equal("span,,c" + NL + "d,;r,r,s,", Text(_odt.GetTablesOdtDocument(document).Tables.Single()));
    }

    [Fact]
    public void ReadOnlyDocumentRefusesWrites()
    {
        var path = TempFiles.NewPath("read-only.odt");
        // The file is written by a writable document with one table, then opened read-only.
        _odt.SaveOdtDocument(Document("text", 1), path);
        var document = _odt.OpenOdtDocument(path, readOnly: true);
        var table = Table(new[] { "A" }, new object[] { "x" });

        var results = new[]
        {
            _odt.SaveOdtDocument(document, TempFiles.NewPath("copy.odt")),
            _odt.SetTextOdtDocument(document, "x"),
            _odt.AddParagraphOdtDocument(document, "x"),
            _odt.ReplaceTextOdtDocument(document, "text", "x"),
            _odt.FullReplaceTextOdtDocument(document, new Dictionary<string, string> { ["text"] = "x" }),
            _odt.SetTablesOdtDocument(document, new[] { table }),
            _odt.SetOneTableOdtDocument(document, 1, table),
            _odt.InsertOdtDataTable(document, table, 1),
            _odt.CopyTableOdtDocument(Document("", 1), 1, document),
            _odt.InsertOdtTableRange(document, 1, "Row", 1),
            _odt.DeleteOdtTableRange(document, 1, "Row", 1),
            _odt.InsertOdtImageCell(document, 1, 1, 1, true, "aW1n", 10, 10),
            _odt.InsertOdtTextCell(document, 1, 1, 1, true, "x"),
            _odt.SetOdtFontCell(document, 1, 1, 1, bold: true)
        };

        Assert.All(results, result => Assert.Equal("The document was opened in read-only mode.", result.ErrorText));
        // After every refused call, the text and the table still match what was saved.
        Assert.Equal("text", document.Text);
        Assert.Equal("t1r1,t1r1;t1r2,t1r2", Text(_odt.GetOneTableOdtDocument(document, 1).Table));
    }

    [Fact]
    public void TextIsSetReplacedAndReplacedInFiles()
    {
        var document = _odt.CreateOdtDocument();
        _odt.SetTextOdtDocument(document, "alpha beta" + NL + NL + "gamma");
        // The blank line between the two texts does not produce a paragraph, so there are two.
        Assert.Equal(2, document.Paragraphs.Count);
        _odt.AddParagraphOdtDocument(document, "beta");
        // Every occurrence in every paragraph is replaced, including the paragraph added after
        // SetText.
        _odt.ReplaceTextOdtDocument(document, "beta", "BETA");
        Assert.Equal(new[] { "alpha BETA", "gamma", "BETA" }, document.Paragraphs.Select(paragraph => paragraph.Text));
        // Pairs apply one after another: "alpha" becomes "a", giving "a BETA", and then "a "
        // becomes "b ", giving "b BETA".
        _odt.FullReplaceTextOdtDocument(document, new Dictionary<string, string> { ["alpha"] = "a", ["a "] = "b " });
        // The document text still shows the blank line from SetText, although Paragraphs has no
        // entry for it.
        Assert.Equal("b BETA" + NL + NL + "gamma" + NL + "BETA", _odt.GetTextOdtDocument(document).Text);
        var path = TempFiles.NewPath("in.odt");
        _odt.SaveOdtDocument(document, path);

        var replaced = _odt.ReplaceTextInOdtFile(path, TempFiles.NewPath("out.odt"), "BETA", "beta");
        // Two paragraphs each hold "BETA" once, so the count is 2.
        Assert.Equal(2, replaced.ReplacementsCount);
        var output = TempFiles.NewPath("full.odt");
        var full = _odt.FullReplaceTextInOdtFile(path, output, new Dictionary<string, string> { ["BETA"] = "mm", ["mm"] = "n" });
        // Traced: "BETA" to "mm" makes 2 replacements ("b mm", "mm"), and then "mm" to "n" makes 3
        // ("b n", "gana", "n"), since "gamma" now matches too: 5 in all.
        Assert.Equal(5, full.ReplacementsCount);
        // After saving and reopening, the text holds three paragraphs and no blank line.
        Assert.Equal("b n" + NL + "gana" + NL + "n", _odt.GetTextOdtDocument(_odt.OpenOdtDocument(output)).Text);
        Assert.False(_odt.ReplaceTextInOdtFile(TempFiles.NewPath("missing.odt"), output, "a", "b").Result.Success);
    }

    [Fact]
    public void TablesAreSetCopiedAndReadThroughAFile()
    {
        var document = _odt.CreateOdtDocument();
        // Each table has columns A and B and one row of a name and null, which is read back as an
        // empty cell, for example "t1,".
        _odt.SetTablesOdtDocument(document, new[] { "t1", "t2", "t3" }.Select(name => Table(new[] { "A", "B" }, new object[] { name, null })));
        _odt.SetOneTableOdtDocument(document, 2, Table(new[] { "A" }, new object[] { "two" }, new object[] { "rows" }));
        // Copying table 1 into its own document appends it as a fourth table.
        _odt.CopyTableOdtDocument(document, 1, document);
        var path = TempFiles.NewPath("tables.odt");
        _odt.SaveOdtDocument(document, path);

        var reopened = _odt.OpenOdtDocument(path);

        Assert.Equal(new[] { "t1,", "two;rows", "t3,", "t1," }, _odt.GetTablesOdtDocument(reopened).Tables.Select(Text));
        Assert.Equal(new[] { "two;rows", "t3," }, _odt.GetTablesOdtDocument(reopened, 2, 3).Tables.Select(Text));
        Assert.Equal(new[] { "t3,", "t1," }, _odt.GetTablesOdtDocument(reopened, 3).Tables.Select(Text));
        // The table index counts from the start of the document, not from the page range: index 3
        // with range 2-3 returns the third table.
        Assert.Equal("t3,", Text(_odt.GetOneTableOdtDocument(reopened, 3, 2, 3).Table));
        Assert.Equal("Table index 1 is out of requested page range 2-3.", _odt.GetOneTableOdtDocument(reopened, 1, 2, 3).Result.ErrorText);
        Assert.Equal("Table index 5 is out of range.", _odt.GetOneTableOdtDocument(reopened, 5).Result.ErrorText);
    }

    /// <summary>
    /// Each case starts from four tables: 2-3 collapses both into the new one; 3 with no end
    /// replaces table 3 through the end; 9 lies past the end, so the table is appended; and an end
    /// of 1, below the start, replaces only table 3.
    /// </summary>
    [Theory]
    [InlineData(2, 3, "t1r1;new;t4r1")]
    [InlineData(3, null, "t1r1;t2r1;new")]
    [InlineData(9, null, "t1r1;t2r1;t3r1;t4r1;new")]
    [InlineData(3, 1, "t1r1;t2r1;new;t4r1")]
    public void SetTablesReplacesThePageRange(int start, int? end, string expected)
    {
        var document = Document("", 4);

        _odt.SetTablesOdtDocument(document, new[] { Table(new[] { "A" }, new object[] { "new" }) }, start, end);

        // Only the first cell of the first row identifies each table.
        Assert.Equal(expected, string.Join(";", document.Tables.Select(table => table.Rows[0].Cells[0].Text)));
    }

    [Fact]
    public void InsertOdtDataTableSkipsRowsAndCanReplace()
    {
        var document = Document("", 1);
        var rows = Table(new[] { "A" }, new object[] { "h" }, new object[] { "x" }, new object[] { "y" }, new object[] { "z" });

        // The test expects "h" and "x" to be dropped, leaving "y" and "z" inserted after the first
        // document row and padded to the table's two columns.
        Assert.Equal(1, _odt.InsertOdtDataTable(document, rows, 1, skipHeader: true, skipInsertedRows: 1, skipDocumentRows: 1).Result);
        Assert.Equal("t1r1,t1r1;y,;z,;t1r2,t1r2", Text(_odt.GetOneTableOdtDocument(document, 1).Table));

        // With replaceText on a one-table document, tableNumber 3 gives three tables, and table 3
        // holds the single remaining row "z" as a single cell.
        _odt.InsertOdtDataTable(document, rows, 1, replaceText: true, skipInsertedRows: 3, skipDocumentRows: 2, tableNumber: 3);
        Assert.Equal("z", Text(_odt.GetOneTableOdtDocument(document, 3).Table));
        Assert.Equal(3, document.Tables.Count);
        // replaceText keeps the first document row and replaces every later row with "y" and "z".
        _odt.InsertOdtDataTable(document, rows, 1, replaceText: true, skipInsertedRows: 2, skipDocumentRows: 1);
        Assert.Equal("t1r1,t1r1;y,;z,", Text(_odt.GetOneTableOdtDocument(document, 1).Table));
    }

    [Fact]
    public void TableRangesAreInsertedAndDeleted()
    {
        var document = Document("", 1);

        // The expected strings show that the trailing argument sets what is inserted: "Row" puts
        // an empty row before the former second row, despite the earlier "Column".
        _odt.InsertOdtTableRange(document, 1, "Column", 2, "Row");
        Assert.Equal("t1r1,t1r1;,;t1r2,t1r2", Cells(document));
        // newIndex 9 is past the last column, so each row gains an empty cell at its end.
        _odt.InsertOdtTableRange(document, 1, "Column", 1, "Middle", newIndex: 9);
        Assert.Equal("t1r1,t1r1,;,,;t1r2,t1r2,", Cells(document));
        _odt.DeleteOdtTableRange(document, 1, "Row", 2);
        Assert.Equal("t1r1,t1r1,;t1r2,t1r2,", Cells(document));
        // Row 3 does not exist in a two-row table; the call still succeeds and changes nothing.
        Assert.True(_odt.DeleteOdtTableRange(document, 1, "Row", 3).Success);
        Assert.Equal("t1r1,t1r1,;t1r2,t1r2,", Cells(document));
        // Here the trailing "Column" removes the first column from each row.
        _odt.DeleteOdtTableRange(document, 1, "Row", 1, "Column");
        Assert.Equal("t1r1,;t1r2,", Cells(document));
        Assert.Equal("Table index 2 is out of range.", _odt.DeleteOdtTableRange(document, 2, "Row", 1).ErrorText);
    }

    [Fact]
    public void CellsTakeTextImagesAndFonts()
    {
        var document = Document("", 1);

        // False appends "+more" to the existing text and sets the cell's font name and size.
        _odt.InsertOdtTextCell(document, 1, 1, 1, false, "+more", "Arial", 10);
        // Row 3 does not exist yet, so the table grows by one row; its first cell stays empty.
        _odt.InsertOdtTextCell(document, 1, 3, 2, true, "new");
        // True replaces the cell's content, so the text "t1r1" in row 1, column 2 gives way to the
        // image.
        _odt.InsertOdtImageCell(document, 1, 1, 2, true, "aW1n", 20, 10);
        // Bold and underline are added to the Arial 10 font set earlier; italic stays off.
        _odt.SetOdtFontCell(document, 1, 1, 1, bold: true, underline: true);

        Assert.Equal("t1r1+more,;t1r2,t1r2;,new", Cells(document));
        var cell = document.Tables[0].Rows[0].Cells[0];
        Assert.Equal(("Arial", 10.0, true, false, true), (cell.Font.FontName, cell.Font.FontSize.Value, cell.Font.Bold, cell.Font.Italic, cell.Font.Underline));
        var image = document.Tables[0].Rows[0].Cells[1].Image;
        Assert.Equal(("aW1n", 20, 10), (image.Content, image.Width, image.Height));
        Assert.Equal("Row and column indexes must be greater than zero.", _odt.InsertOdtTextCell(document, 1, 0, 1, false, "x").ErrorText);
        Assert.Equal("Table index must be greater than zero.", _odt.SetOdtFontCell(document, 0, 1, 1).ErrorText);
    }

    [Fact]
    public void SearchFindsOneBasedRangesOnLogicalPages()
    {
        var document = _odt.CreateOdtDocument();
        // The text is 1,807 characters long: "aaaa", 1,800 dots, then "xaa" at positions 1805 to
        // 1807.
        _odt.SetTextOdtDocument(document, "aaaa" + new string('.', 1800) + "xaa");

        var all = _odt.SearchRangesOdtDocument(document, "aa").Ranges;
        // Matches do not overlap: "aaaa" gives ranges 1-2 and 3-4, and character indexes count
        // across the whole text even on page 2.
        Assert.Equal(new[] { new OdtRangeRef(1, 1, 2, "aa"), new OdtRangeRef(1, 3, 4, "aa"), new OdtRangeRef(2, 1806, 1807, "aa") }, all);
        Assert.Equal(new[] { 1806 }, _odt.SearchRangesOdtDocument(document, "aa", startPageIndex: 2).Ranges.Select(range => range.StartCharIndex));
        Assert.Equal(new[] { 2 }, _odt.SearchRangesOdtDocument(document, "aa", endPageIndex: 1, startCharIndex: 1, endCharIndex: 3).Ranges.Select(range => range.StartCharIndex));
        Assert.False(_odt.SearchRangesOdtDocument(document, "aa", startCharIndex: 5000).Result.Success);
        // The wait is bounded, so a search that never returns fails the test after five seconds
        // instead of hanging it.
        var emptySearch = Task.Run(() => _odt.SearchRangesOdtDocument(document, ""));
        Assert.True(emptySearch.Wait(5000));
        Assert.Equal((true, 0), (emptySearch.Result.Result.Success, emptySearch.Result.Ranges.Count));

        var selected = _odt.SelectRangeOdtDocument(document, 0, 0, 1805, 1807);
        // Zero page arguments allow any page; characters 1805 to 1807 give "xaa", which lies on
        // page 2.
        Assert.Equal(("xaa", 2), (selected.Fragment, selected.PageNumber));
        // A start after the end gives an empty fragment.
        Assert.Equal("", _odt.SelectRangeOdtDocument(document, 1, 1, 3, 2).Fragment);
        // An end past the text is clipped to its last character.
        Assert.Equal("aa", _odt.SelectRangeOdtDocument(document, 1, 1, 1806, 9999).Fragment);
    }

    /// <summary>
    /// A document with the given text and that many tables of two rows, "t1r1" and so on.
    /// </summary>
    private static OdtDocument Document(string text, int tables)
    {
        var document = new OdtDocument { Text = text };
        for (var number = 1; number <= tables; number++)
        {
            var table = new OdtTable();
            for (var row = 1; row <= 2; row++)
            {
                var tableRow = new OdtTableRow();
                // Both cells carry the same text, so expected strings such as "t1r1,t1r1" repeat
                // it.
                tableRow.Cells.Add(new OdtTableCell { Text = $"t{number}r{row}" });
                tableRow.Cells.Add(new OdtTableCell { Text = $"t{number}r{row}" });
                table.Rows.Add(tableRow);
            }

            document.Tables.Add(table);
        }

        return document;
    }

    /// <summary>
    /// Only the first table is rendered.
    /// </summary>
    private static string Cells(OdtDocument document)
        => string.Join(";", document.Tables[0].Rows.Select(row => string.Join(",", row.Cells.Select(cell => cell.Text))));
}
