/*
 * Drives OdsAutomation through its document, cell, worksheet, range, search and formatting calls.
 * Each call returns a result carrying Success and ErrorText. The constructor passes a callback
 * that stores every logged message as "level: message" in _logged, so tests check both results and
 * log output. Most tests build a document with Grid and round-trip it through a temporary file
 * with SaveAndReopen, so assertions cover what the file keeps, not just memory. Table and Text
 * convert between DataTable and a compact "a,b;c,d" string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using OdsToolkit.IO;
using OdsToolkit.Rpa;
using Xunit;

namespace ZenmeNix.Tests;

public class OdsAutomationTests
{
    /// <summary>
    /// The constructor's callback fills this list. xUnit creates a new class instance for each
    /// test, so the log counts asserted in each test start from zero.
    /// </summary>
    private readonly List<string> _logged = new();
    private readonly OdsAutomation _ods;

    public OdsAutomationTests()
    {
        _ods = new OdsAutomation((message, level) => _logged.Add($"{level}: {message}"));
    }

    [Fact]
    public void DocumentIsSavedToTheKeptPathAndOpenedAgain()
    {
        // The first save gives a path. The second save gives none and is expected to reuse that
        // path, which the reopen confirms by reading "second save".
        var document = _ods.CreateOdsDocument("Data");
        var path = TempFiles.NewPath("kept.ods");
        Assert.True(_ods.SaveOdsDocument(document, path).Success);
        _ods.SetOdsCellValue(document, cellName: "A1", value: "second save");
        Assert.True(_ods.SaveOdsDocument(document).Success);

        var reopened = _ods.OpenOdsDocument(path);
        Assert.Equal("second save", _ods.GetOdsCellValue(reopened, cellName: "A1").TextValue);
        // The reopened document is saved without a path, so it must write back to the file it came
        // from. The final read by sheet name, row 2, column 1 (A2) checks this.
        _ods.SetOdsCellValue(reopened, cellName: "A2", value: 7);
        Assert.True(_ods.SaveOdsDocument(reopened).Success);
        Assert.True(_ods.CloseOdsDocument(reopened).Success);

        Assert.Equal(7.0, _ods.GetOdsCellValue(_ods.OpenOdsDocument(path), "Data", 2, 1).NumberValue);
    }

    [Fact]
    public void DocumentCallsFailWithTheirMessage()
    {
        // Four calls fail here, each logging once: a missing file, a blank open path, a save with
        // no path, and closing null. IsError and ErrorMessage describe the latest failure.
        Assert.Null(_ods.OpenOdsDocument(TempFiles.NewPath("missing.ods")));
        Assert.True(_ods.IsError);
        Assert.Null(_ods.OpenOdsDocument(" "));
        Assert.Equal("Path must be provided.", _ods.ErrorMessage);
        // A document from CreateOdsDocument has no path yet, so a save without one fails with the
        // same text as a blank open path.
        Assert.Equal("Path must be provided.", _ods.SaveOdsDocument(_ods.CreateOdsDocument()).ErrorText);
        Assert.Equal("Document must be provided.", _ods.CloseOdsDocument(null).ErrorText);
        Assert.Equal(4, _logged.Count);
    }

    [Fact]
    public void ReadOnlyDocumentRefusesWrites()
    {
        var path = TempFiles.NewPath("read-only.ods");
        // A Grid file is written first so there is something to open read-only.
        _ods.SaveOdsDocument(Grid(), path);
        var document = _ods.OpenOdsDocument(path, isReadOnly: true);
        var table = Table(new[] { "X" }, new object[] { "new" });

        // Every changing call must fail, including a save to a new path and a CopyCells whose
        // target is the read-only document. Afterwards the content must still be the untouched
        // grid.
        var results = new[]
        {
            _ods.SaveOdsDocument(document, TempFiles.NewPath("copy.ods")),
            _ods.SetOdsCellValue(document, cellName: "A1", value: "new"),
            _ods.SetRangeFromDataTable(document, "A1", table),
            _ods.InsertDataTable(document, "A1", table),
            _ods.ClearRange(document, "A1:C4"),
            _ods.InsertRange(document, cellName: "A1"),
            _ods.DeleteRange(document, cellName: "A1"),
            _ods.SetRangeFontStyle(document, "A1", bold: true),
            _ods.CopyCells(Grid(), document, "A1", "A1")
        };

        Assert.All(results, result => Assert.False(result.Success));
        Assert.Equal("Target document is read-only.", results.Last().ErrorText);
        Assert.Equal("Document is read-only.", results.First().ErrorText);
        // An empty range reads the whole used area.
        Assert.Equal("H1,H2,H3;1,2,3;4,5,6;7,8,9", Text(_ods.GetRangeToDataTable(document, "").Table));
    }

    [Fact]
    public void CellValuesOfEachTypeSurviveASave()
    {
        var document = _ods.CreateOdsDocument();
        // Type names are matched after trimming and ignoring case, as " money " and "URL" show. An
        // empty type infers from the value, and "Any" keeps a boolean as a boolean.
        _ods.SetOdsCellValue(document, row: 1, column: 1, value: "12", valueType: "Text");
        _ods.SetOdsCellValue(document, row: 1, column: 2, value: "12.5", valueType: "Number");
        _ods.SetOdsCellValue(document, cellName: "C1", value: 3.456, valueType: " money ");
        _ods.SetOdsCellValue(document, cellName: "D1", value: true, valueType: "Any");
        _ods.SetOdsCellValue(document, cellName: "E1", value: new DateTime(2026, 1, 2), valueType: "");
        _ods.SetOdsCellValue(document, cellName: "F1", value: "https://example.org/", valueType: "Url", hyperlinkText: "Example");
        _ods.SetOdsCellValue(document, cellName: "G1", value: "https://example.org/x", valueType: "URL");
        // Text that will not parse under the Number type is kept as text, so H1 reads back as
        // "n/a".
        _ods.SetOdsCellValue(document, cellName: "H1", value: "n/a", valueType: "Number");

        var reopened = SaveAndReopen(document);

        AssertCellValue(reopened, "A1", "12");
        AssertCellValue(reopened, "B1", 12.5);
        // The money type rounds to two places, so 3.456 reads back as 3.46.
        AssertCellValue(reopened, "C1", 3.46);
        AssertCellValue(reopened, "D1", true);
        AssertCellValue(reopened, "E1", new DateTime(2026, 1, 2));
        // With hyperlinkText the cell shows that text and stores the URL in Hyperlink. Without it,
        // G1 still carries its URL as the hyperlink.
        AssertCellValue(reopened, "F1", "Example");
        Assert.Equal("https://example.org/", _ods.GetOdsCellValue(reopened, cellName: "F1").Hyperlink);
        Assert.Equal("https://example.org/x", _ods.GetOdsCellValue(reopened, cellName: "G1").Hyperlink);
        AssertCellValue(reopened, "H1", "n/a");
    }

    [Fact]
    public void CellCallsRejectBadArguments()
    {
        var document = _ods.CreateOdsDocument();

        Assert.Equal("Unknown value type: Date", _ods.SetOdsCellValue(document, cellName: "A1", value: 1, valueType: "Date").ErrorText);
        // Rows and columns are one-based, so row 0 is invalid. A row given without a column is a
        // separate error.
        Assert.Equal("Invalid cell coordinates.", _ods.GetOdsCellValue(document, row: 0, column: 1).Result.ErrorText);
        Assert.Equal("Row and column must be provided.", _ods.GetOdsCellValue(document, row: 1).Result.ErrorText);
        // When both cellName and row/column are passed, cellName is used, so the value lands in B7
        // and not A1.
        _ods.SetOdsCellValue(document, row: 1, column: 1, cellName: "B7", value: "B7 wins");
        Assert.Equal("B7 wins", _ods.GetOdsCellValue(document, cellName: "B7").TextValue);
        // Only the three failures are logged, in call order and with their level. The successful
        // set and get add nothing.
        Assert.Equal(new[] { "Error: Unknown value type: Date", "Error: Invalid cell coordinates.", "Error: Row and column must be provided." }, _logged);
    }

    [Fact]
    public void DataTableIsSavedToAFileAndLoaded()
    {
        var path = TempFiles.NewPath("people.ods");

        // writeHeaders writes the column names as the first row, and hasHeaders on load turns that
        // row back into column names. Text then shows only the data rows.
        Assert.True(_ods.SaveDataTableToOds(Table(new[] { "Name", "Age" }, new object[] { "Ann", 31 }, new object[] { "Bob", 42 }), path, "People", writeHeaders: true).Success);
        var loaded = _ods.LoadOdsToDataTable(path, hasHeaders: true, sheetName: "People").Table;

        Assert.Equal(new[] { "Name", "Age" }, loaded.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
        Assert.Equal("Ann,31;Bob,42", Text(loaded));
    }

    [Fact]
    public void SaveDataTableToOdsAppendsOrOverwrites()
    {
        var path = TempFiles.NewPath("append.ods");
        _ods.SaveDataTableToOds(Table(new[] { "A" }, new object[] { "first" }), path);

        // appendToFile adds the new rows below the existing data in the same sheet.
        _ods.SaveDataTableToOds(Table(new[] { "A" }, new object[] { "second" }), path, appendToFile: true);
        Assert.Equal("first;second", Text(_ods.LoadOdsToDataTable(path).Table));

        // overwriteFile takes precedence over appendToFile, so the file ends up holding only
        // "third".
        _ods.SaveDataTableToOds(Table(new[] { "A" }, new object[] { "third" }), path, overwriteFile: true, appendToFile: true);
        Assert.Equal("third", Text(_ods.LoadOdsToDataTable(path).Table));

        // Appending under a new sheet name adds that sheet and leaves the earlier sheet's "third"
        // unchanged. A load without sheetName still returns "third".
        _ods.SaveDataTableToOds(Table(new[] { "A" }, new object[] { "other" }), path, "Other", appendToFile: true);
        Assert.Equal("third", Text(_ods.LoadOdsToDataTable(path).Table));
        Assert.Equal("other", Text(_ods.LoadOdsToDataTable(path, sheetName: "Other").Table));
    }

    [Fact]
    public void WorksheetsAreAddedRenamedListedAndDeleted()
    {
        var document = _ods.CreateOdsDocument("First");
        // AddWorksheet returns the new sheet's one-based position, which is 2 here.
        Assert.Equal(2, _ods.AddWorksheet(document, "Second").Result);
        _ods.AddWorksheet(document, "Third");
        // Sheet names match without regard to case, so "second" finds "Second".
        Assert.True(_ods.RenameWorksheet(document, "second", "Renamed").Success);
        // Sheets is zero-based, so index 2 hides "Third".
        document.Sheets[2].IsHidden = true;

        var reopened = SaveAndReopen(document);
        Assert.True(_ods.ActivateWorksheet(reopened, "Renamed").Success);
        // Hidden sheets are left out unless includeHidden is true, which gives all 3 sheets.
        Assert.Equal(new[] { "First", "Renamed" }, _ods.GetWorksheetList(reopened).WorksheetNames);
        Assert.Equal(3, _ods.GetWorksheetList(reopened, includeHidden: true).WorksheetCount);

        // "1" is read as a one-based index and deletes First. Third is deleted by name even though
        // it is hidden.
        Assert.True(_ods.DeleteWorksheet(reopened, "1").Success);
        Assert.True(_ods.DeleteWorksheet(reopened, "Third").Success);
        Assert.Equal(new[] { "Renamed" }, _ods.GetWorksheetList(reopened, true).WorksheetNames);
    }

    [Fact]
    public void SheetsResolveByNameOrOneBasedIndex()
    {
        var document = _ods.CreateOdsDocument("First");
        _ods.AddWorksheet(document, "Second");
        // A numeric sheet argument is a one-based index. For these cell calls an unknown name
        // falls back to the first sheet, as the read of "1" shows.
        _ods.SetOdsCellValue(document, "2", cellName: "A1", value: "on second");
        _ods.SetOdsCellValue(document, "Unknown", cellName: "A1", value: "on first");

        Assert.Equal("on second", _ods.GetOdsCellValue(document, "second", cellName: "A1").TextValue);
        Assert.Equal("on first", _ods.GetOdsCellValue(document, "1", cellName: "A1").TextValue);
        // Indexes 3 and 0 fall outside 1..2 for ActivateWorksheet, while DeleteWorksheet reports
        // any unresolved sheet as not found. Each failure logs, giving 5 entries.
        Assert.Equal("Worksheet index is out of range.", _ods.ActivateWorksheet(document, "3").ErrorText);
        Assert.Equal("Worksheet index is out of range.", _ods.ActivateWorksheet(document, "0").ErrorText);
        Assert.Equal("Worksheet not found.", _ods.DeleteWorksheet(document, "3").ErrorText);
        Assert.Equal("Worksheet not found.", _ods.DeleteWorksheet(document, "Missing").ErrorText);
        Assert.Equal("Sheet 'first' already exists.", _ods.RenameWorksheet(document, "2", "first").ErrorText);
        Assert.Equal(5, _logged.Count);
    }

    [Fact]
    public void RangesAreWrittenCopiedAndReadThroughAFile()
    {
        var document = Grid();
        // Writing at B5 with headers puts X,Y in row 5 and 10 plus DBNull in row 6. DBNull leaves
        // C6 without text.
        Assert.True(_ods.SetRangeFromDataTable(document, "B5", Table(new[] { "X", "Y" }, new object[] { 10, DBNull.Value }), valueType: "Text", writeHeaders: true).Success);
        // This copies the 2x2 block A2:B3 (values 1,2;4,5) to D1:E2 within the same document.
        Assert.True(_ods.CopyCells(document, document, "A2:B3", "D1").Success);
        Assert.True(_ods.ClearRange(document, "C1:C2").Success);
        // Given a value, ClearRange fills the cells instead of emptying them, so C3:C4 become "-".
        Assert.True(_ods.ClearRange(document, "C3:C4", value: "-").Success);

        var reopened = SaveAndReopen(document);

        // Take row 1 as an example: H1, H2, C1 cleared, then 1,2 from the copy in D1:E1. The area
        // grows to 5 columns because of the copy and to 6 rows because of the table at B5.
        Assert.Equal("H1,H2,,1,2;1,2,,4,5;4,5,-,,;7,8,-,,;,X,Y,,;,10,,,", Text(_ods.GetRangeToDataTable(reopened, "").Table));
        Assert.Equal("10", _ods.GetOdsCellValue(reopened, cellName: "B6").TextValue);
        Assert.Null(_ods.GetOdsCellValue(reopened, cellName: "C6").TextValue);
        // With row 1 and column 1 given, the call reports 6 rows and 5 columns. With neither
        // given, RowCount is null.
        var counts = _ods.GetRowColumnCount(reopened, row: 1, column: 1);
        Assert.Equal((6, 5), (counts.RowCount, counts.ColumnCount));
        Assert.Null(_ods.GetRowColumnCount(reopened).RowCount);
    }

    /// <summary>
    /// "" means the whole used area, and a lone cell such as B2 runs from there to the used edge. A
    /// "*" in the end address means the used edge on that axis. So B2:*3 spans to the last column
    /// but stops at row 3, and B2:B* stays in column B down to the last row.
    /// </summary>
    [Theory]
    [InlineData("", "H1,H2,H3;1,2,3;4,5,6;7,8,9")]
    [InlineData("A1:B2", "H1,H2;1,2")]
    [InlineData("B2", "2,3;5,6;8,9")]
    [InlineData("B2:**", "2,3;5,6;8,9")]
    [InlineData("B2:*3", "2,3;5,6")]
    [InlineData("B2:B*", "2;5;8")]
    public void RangeFormsCoverTheUsedArea(string range, string expected)
    {
        Assert.Equal(expected, Text(_ods.GetRangeToDataTable(Grid(), range).Table));
    }

    [Fact]
    public void RangeToDataTableTakesHeaders()
    {
        // hasHeaders turns the first range row (H1,H2) into column names, leaving two data rows
        // out of three.
        var table = _ods.GetRangeToDataTable(Grid(), "A1:B3", hasHeaders: true).Table;

        Assert.Equal(new[] { "H1", "H2" }, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
        Assert.Equal("1,2;4,5", Text(table));
    }

    [Fact]
    public void CopyTypesKeepValuesOrFormulas()
    {
        // A2 gets a formula and a hyperlink on top of its number 1, so each copy type shows which
        // parts it carries.
        var source = Grid();
        var cell = source.Sheets[0].Rows[1].Cells[0];
        cell.Formula = "of:=1";
        cell.Hyperlink = "https://example.org/";
        var target = _ods.CreateOdsDocument();

        _ods.CopyCells(source, target, "A2", "A1", copyType: "Values");
        _ods.CopyCells(source, target, "A2", "B1", copyType: "Formulas");
        _ods.CopyCells(source, target, "A2", "C1");
        var reopened = SaveAndReopen(target);

        var values = _ods.GetOdsCellValue(reopened, cellName: "A1");
        var formulas = _ods.GetOdsCellValue(reopened, cellName: "B1");
        var all = _ods.GetOdsCellValue(reopened, cellName: "C1");
        // Values carries the number and hyperlink but not the formula. Formulas carries the number
        // and formula but drops the hyperlink. The default carries both formula and hyperlink.
        Assert.Equal((1.0, null, "https://example.org/"), (values.NumberValue.Value, values.Formula, values.Hyperlink));
        Assert.Equal((1.0, "of:=1", null), (formulas.NumberValue.Value, formulas.Formula, formulas.Hyperlink));
        Assert.Equal(("of:=1", "https://example.org/"), (all.Formula, all.Hyperlink));
    }

    /// <summary>
    /// Mode names ignore case. CellDown inserts a whole empty row 2 across all columns, and
    /// cellright inserts a whole empty column B, header row included.
    /// </summary>
    [Theory]
    [InlineData("CellDown", "H1,H2,H3;,,;1,2,3;4,5,6;7,8,9")]
    [InlineData("cellright", "H1,,H2,H3;1,,2,3;4,,5,6;7,,8,9")]
    public void InsertRangeOpensRowsOrColumns(string mode, string expected)
    {
        var document = Grid();

        Assert.True(_ods.InsertRange(document, mode, cellName: "B2").Success);

        Assert.Equal(expected, Text(_ods.GetRangeToDataTable(document, "").Table));
    }

    /// <summary>
    /// With count 2 at row 2, column 2, Row removes rows 2 and 3. CellLeft removes columns B and C
    /// from every row, headers included.
    /// </summary>
    [Theory]
    [InlineData("Row", "H1,H2,H3;7,8,9")]
    [InlineData("CellLeft", "H1;1;4;7")]
    public void DeleteRangeRemovesRowsOrColumns(string mode, string expected)
    {
        var document = Grid();

        Assert.True(_ods.DeleteRange(document, mode, count: 2, row: 2, column: 2).Success);

        Assert.Equal(expected, Text(_ods.GetRangeToDataTable(document, "").Table));
    }

    [Fact]
    public void InsertDataTablePushesRowsDown()
    {
        var document = Grid();

        // The rows are inserted before row 2 instead of overwriting it. The table's headers are
        // not written, and column C of the new row stays empty.
        _ods.InsertDataTable(document, "A2", Table(new[] { "X", "Y" }, new object[] { "a", "b" }));

        Assert.Equal("H1,H2,H3;a,b,;1,2,3;4,5,6;7,8,9", Text(_ods.GetRangeToDataTable(document, "").Table));
    }

    [Fact]
    public void UnknownModeNamesFailAndAreLogged()
    {
        var document = Grid();

        // Each unknown name fails with "Unknown <kind>: <name>" and logs once. InsertDataTable
        // checks the value type even for an empty table.
        Assert.Equal("Unknown copy type: Styles", _ods.CopyCells(document, document, "A1", "B1", copyType: "Styles").ErrorText);
        Assert.Equal("Unknown insert mode: Sheet", _ods.InsertRange(document, "Sheet", cellName: "A1").ErrorText);
        Assert.Equal("Unknown delete mode: Cell", _ods.DeleteRange(document, "Cell", cellName: "A1").ErrorText);
        Assert.Equal("Unknown search order: Diagonal", _ods.FindText(document, "1", order: "Diagonal").Result.ErrorText);
        Assert.Equal("Unknown value type: Html", _ods.InsertDataTable(document, "A1", new DataTable(), valueType: "Html").ErrorText);

        Assert.Equal(5, _logged.Count);
        Assert.All(_logged, message => Assert.StartsWith("Error: Unknown ", message));
    }

    [Fact]
    public void FindTextReturnsTheFirstMatchInOrder()
    {
        var document = Grid();
        _ods.SetOdsCellValue(document, cellName: "C2", value: "needle");
        _ods.SetOdsCellValue(document, cellName: "A4", value: "needle");
        var reopened = SaveAndReopen(document);

        // The default order scans row by row, so C2 comes before A4. ByColumns scans column A
        // first and finds A4. Case is ignored, as "NEEDLE" shows.
        Assert.Equal("C2", _ods.FindText(reopened, "needle").Address);
        var byColumns = _ods.FindText(reopened, "NEEDLE", order: "ByColumns");
        Assert.Equal(("A4", 4, 1), (byColumns.Address, byColumns.Row.Value, byColumns.Column.Value));
        // startColumn 2 skips column A and startRow 3 skips row 2, and each changes which cell is
        // found first.
        Assert.Equal("C2", _ods.FindText(reopened, "needle", order: "ByColumns", startColumn: 2).Address);
        Assert.Equal("A4", _ods.FindText(reopened, "needle", startRow: 3).Address);
        // With matchWholeCell the cell text must equal "5", which is B3 in the grid.
        Assert.Equal("B3", _ods.FindText(reopened, "5", matchWholeCell: true).Address);
    }

    [Fact]
    public void FindTextWithNoMatchFailsWithoutAnError()
    {
        // A search with no match is not an error. Success is false, but IsError stays false,
        // nothing is logged, and Row, Column and Address are -1, -1 and "".
        var result = _ods.FindText(Grid(), "need", matchWholeCell: true);

        Assert.False(result.Result.Success);
        Assert.Equal((-1, -1, ""), (result.Row.Value, result.Column.Value, result.Address));
        Assert.False(_ods.IsError);
        Assert.Empty(_logged);
    }

    [Fact]
    public void FormattingSurvivesASave()
    {
        var document = Grid();
        // The colours and font settings become a style on each cell of A1:B1. The checks below
        // look that style up by the cell's StyleName after reopening.
        _ods.SetRangeFontStyle(document, "A1:B1", fontColor: "#FF0000", backgroundColor: "#FFFF00", bold: true, italic: true, underline: true, fontSize: "14pt");
        _ods.SetRangeBorders(document, "A2", color: "#00FF00");
        _ods.SetRangeSize(document, "A1:B2", columnWidth: "3cm", rowHeight: "1cm");
        var culture = CultureInfo.CurrentCulture;
        // Auto sizing runs under a culture that uses a comma as its decimal separator. The
        // expected "0.40cm" and "0.10cm" show the lengths are still written with a dot.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try
        {
            _ods.SetRangeSize(document, "C3:C3", autoColumnWidth: true, autoRowHeight: true);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        var reopened = SaveAndReopen(document);

        var color = _ods.GetCellColor(reopened, cellName: "B1");
        Assert.Equal(("#FF0000", "#FFFF00"), (color.FontColor, color.BackgroundColor));
        var font = reopened.Styles.Single(style => style.Name == reopened.Sheets[0].Rows[0].Cells[0].StyleName);
        Assert.Equal(("bold", "italic", "solid", "14pt"), (font.FontWeight, font.FontStyle, font.Underline, font.FontSize));
        var border = reopened.Styles.Single(style => style.Name == reopened.Sheets[0].Rows[1].Cells[0].StyleName);
        // Setting only a colour is expected to give a "0.5pt solid" border in that colour.
        Assert.Equal("0.5pt solid #00FF00", border.Border);
        Assert.Null(_ods.GetCellColor(reopened, cellName: "C3").FontColor);
        var sheet = reopened.Sheets[0];
        Assert.Equal(("3cm", "3cm", "1cm", "1cm"), (sheet.GetColumnWidth(0), sheet.GetColumnWidth(1), sheet.GetRowHeight(0), sheet.GetRowHeight(1)));
        Assert.Equal(("0.40cm", "0.10cm"), (sheet.GetColumnWidth(2), sheet.GetRowHeight(2)));
    }

    [Fact]
    public void FailedCallsReachTheLogger()
    {
        // A single failed call gives exactly one Error entry carrying its ErrorText.
        _ods.DeleteWorksheet(_ods.CreateOdsDocument(), "Missing");

        Assert.Equal(new[] { "Error: Worksheet not found." }, _logged);
    }

    /// <summary>
    /// Four rows of three columns: a header row of text, then the numbers 1 to 9.
    /// </summary>
    private OdsDocument Grid()
    {
        var document = _ods.CreateOdsDocument();
        for (var column = 1; column <= 3; column++)
        {
            _ods.SetOdsCellValue(document, row: 1, column: column, value: $"H{column}");
            for (var row = 2; row <= 4; row++)
            {
                // (row - 2) * 3 + column numbers the data cells left to right and then down: row 2
                // holds 1..3 and row 4 holds 7..9.
                _ods.SetOdsCellValue(document, row: row, column: column, value: (row - 2) * 3 + column);
            }
        }

        return document;
    }

    private OdsDocument SaveAndReopen(OdsDocument document)
    {
        var path = TempFiles.NewPath("book.ods");
        // ErrorMessage is passed as the assertion message so that a failed save shows its reason.
        Assert.True(_ods.SaveOdsDocument(document, path).Success, _ods.ErrorMessage);
        return _ods.OpenOdsDocument(path);
    }

    private void AssertCellValue(OdsDocument document, string cellName, object expected)
    {
        var result = _ods.GetOdsCellValue(document, cellName: cellName);
        Assert.True(result.Result.Success);
        // Assert.Equal on objects compares type as well, so a string "12.5" would not equal the
        // expected double.
        Assert.Equal(expected, result.GetValue());
    }

    internal static DataTable Table(string[] columns, params object[][] rows)
    {
        var table = new DataTable();
        foreach (var column in columns)
        {
            // The columns are typed object so that rows can mix strings, numbers and DBNull.
            table.Columns.Add(column, typeof(object));
        }

        foreach (var row in rows)
        {
            // Each array becomes one row. DataTable rejects an array longer than the column count.
            table.Rows.Add(row);
        }

        return table;
    }

    /// <summary>
    /// Rows joined by ";" and cells by ",".
    /// </summary>
    internal static string Text(DataTable table)
        => string.Join(";", table.Rows.Cast<DataRow>().Select(row => string.Join(",", row.ItemArray)));
}
