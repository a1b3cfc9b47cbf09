/*
 * Tests the in-memory OdsDocument model with no file involved. It covers inserting, moving,
 * renaming and removing sheets under their naming rules, and Find/Replace across every sheet under
 * various OdsSearchOptions. The Document and Sheet helpers place the given cells in one row, so a
 * match's ColumnIndex equals the cell's position among the arguments.
 */
using System;
using System.Linq;
using OdsToolkit.IO;
using Xunit;

namespace ZenmeNix.Tests;

public class OdsDocumentTests
{
    [Fact]
    public void SheetsAreInsertedMovedRenamedAndRemoved()
    {
        var document = new OdsDocument();
        document.Sheets.Add(new OdsSheet("A"));
        // Inserting at 0 puts B before A, and inserting at 2 (the current count) appends C, giving
        // B, A, C.
        document.InsertSheet(0, new OdsSheet("B"));
        document.InsertSheet(2, new OdsSheet("C"));

        // Names match without regard to case. The order becomes C, B, A, and then A is renamed.
        document.MoveSheet("c", 0);
        document.RenameSheet("a", "Renamed");

        // Once the sheet is gone, RemoveSheet returns false instead of throwing.
        Assert.True(document.RemoveSheet("b"));
        Assert.False(document.RemoveSheet("B"));
        Assert.Equal(new[] { "C", "Renamed" }, document.Sheets.Select(sheet => sheet.Name));
    }

    [Fact]
    public void SheetCallsRejectMissingAndDuplicateNames()
    {
        var document = new OdsDocument();
        document.Sheets.Add(new OdsSheet("A"));
        document.Sheets.Add(new OdsSheet("B"));

        Assert.Equal("Sheet 'X' was not found.", Assert.Throws<InvalidOperationException>(() => document.RenameSheet("X", "Y")).Message);
        // The duplicate check ignores case and echoes the requested name. Inserting "a" next to
        // "A" fails for the same reason.
        Assert.Equal("Sheet 'b' already exists.", Assert.Throws<InvalidOperationException>(() => document.RenameSheet("A", "b")).Message);
        Assert.Throws<InvalidOperationException>(() => document.InsertSheet(0, new OdsSheet("a")));
        // With two sheets the valid positions are 0 and 1, so 2 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => document.MoveSheet("A", 2));
        Assert.Equal("Sheet 'X' was not found.", Assert.Throws<InvalidOperationException>(() => document.MoveSheet("X", 1)).Message);
        Assert.Throws<ArgumentException>(() => document.RenameSheet("A", " "));
        // A sheet may be renamed to another casing of its own name, since the only clash would be
        // with itself.
        document.RenameSheet("A", "a");
        Assert.Equal("a", document.Sheets[0].Name);
    }

    [Fact]
    public void FindAndReplaceGoThroughEverySheet()
    {
        var document = Document(OdsCell.FromString("Total sales"), OdsCell.FromNumber(12.5));
        document.Sheets.Add(Sheet("Second", OdsCell.FromString("grand TOTAL")));

        var matches = document.Find("total");
        // Matching ignores case in every sheet, with zero-based row and column indices. Replace
        // returns the number of changed cells and keeps the text around each match.
        Assert.Equal(new[] { ("Data", 0, 0), ("Second", 0, 0) }, matches.Select(match => (match.SheetName, match.RowIndex, match.ColumnIndex)));

        Assert.Equal(2, document.Replace("total", "Sum"));
        Assert.Equal(new[] { "Sum sales", "grand Sum" }, document.Sheets.Select(sheet => sheet.Rows[0].Cells[0].TextValue));
    }

    [Fact]
    public void SearchOptionsChangeWhatMatches()
    {
        var document = Document(
            OdsCell.FromString("  total \r\n"),
            OdsCell.FromString("subtotal"),
            OdsCell.FromNumber(3, formula: "of:=SUM([.A2:.A3])"),
            OdsCell.FromBoolean(true),
            OdsCell.FromDate(new DateTime(2026, 12, 13)));

        // By default the cell text is compared as it stands, so whole-cell "total" fails. With
        // TrimWhitespace both sides are trimmed, so " total\n" matches.
        Assert.Empty(document.Find("total", new OdsSearchOptions { MatchWholeCell = true }));
        Assert.Equal(new[] { 0 }, Columns(document.Find(" total\n", new OdsSearchOptions { MatchWholeCell = true, TrimWhitespace = true })));
        // TrimWhitespace does not imply a whole-cell match, so "TOTAL" also hits "subtotal".
        Assert.Equal(new[] { 0, 1 }, Columns(document.Find("TOTAL", new OdsSearchOptions { TrimWhitespace = true })));
        // Line endings are normalized by default, so "\n" in the search matches "\r\n" in the
        // cell. Turning NormalizeLineEndings off removes the match.
        Assert.Equal(new[] { 0 }, Columns(document.Find("  total \n", new OdsSearchOptions { MatchWholeCell = true })));
        Assert.Empty(document.Find("  total \n", new OdsSearchOptions { MatchWholeCell = true, NormalizeLineEndings = false }));
        // Formula text is searched only with IncludeFormulas, and the cell's value 3 does not
        // contain "SUM".
        Assert.Empty(document.Find("SUM"));
        Assert.Equal(new[] { 2 }, Columns(document.Find("SUM", new OdsSearchOptions { IncludeFormulas = true })));
        Assert.Equal(new[] { 3 }, Columns(document.Find("true")));
        // The date cell matches its yyyy-MM-ddTHH:mm:ss form by default, and the DateFormat form
        // when one is given.
        Assert.Equal(new[] { 4 }, Columns(document.Find("2026-12-13T00:00:00")));
        Assert.Equal(new[] { 4 }, Columns(document.Find("13.12.2026", new OdsSearchOptions { DateFormat = "dd.MM.yyyy" })));
    }

    [Fact]
    public void ReplaceChangesOtherTypesOnlyWhenAsked()
    {
        var document = Document(
            OdsCell.FromString("aaa"),
            OdsCell.FromNumber(1.5, formula: "of:=1.5"),
            OdsCell.FromBoolean(true),
            OdsCell.FromDate(new DateTime(2026, 12, 13)));
        var cells = document.Sheets[0].Rows[0].Cells;

        // Matches are replaced left to right without overlap, so "aaa" becomes "ba" and counts as
        // one cell.
        Assert.Equal(1, document.Replace("aa", "b"));
        Assert.Equal("ba", cells[0].TextValue);
        // Number cells are not changed by default. With IncludeFormulas only the formula text
        // changes and the value stays 1.5.
        Assert.Equal(0, document.Replace("1.5", "2.5"));
        Assert.Equal(1, document.Replace("1.5", "2.5", new OdsSearchOptions { IncludeFormulas = true }));
        Assert.Equal((1.5, "of:=2.5"), (cells[1].NumberValue.Value, cells[1].Formula));

        var typed = new OdsSearchOptions { ReplaceNonStringCells = true };
        // With ReplaceNonStringCells typed cells are rewritten and parsed again. The test expects
        // no change when "maybe" is not a boolean, and one change each for the number, the boolean
        // and the date.
        Assert.Equal(0, document.Replace("true", "maybe", typed));
        Assert.Equal(3, document.Replace("1.5", "7", typed) + document.Replace("True", "false", typed) + document.Replace("2026-12-13", "2027-01-31", typed));
        Assert.Equal((7.0, false, new DateTime(2027, 1, 31)), (cells[1].NumberValue.Value, cells[2].BooleanValue.Value, cells[3].DateValue.Value));

        var whole = Document(OdsCell.FromString(" AB "));
        // With both options, " ab" matches " AB " whatever the case, and the whole cell text is
        // replaced.
        Assert.Equal(1, whole.Replace(" ab", "whole", new OdsSearchOptions { MatchWholeCell = true, TrimWhitespace = true }));
        Assert.Equal("whole", whole.Sheets[0].Rows[0].Cells[0].TextValue);
    }

    private static int[] Columns(System.Collections.Generic.IEnumerable<OdsCellMatch> matches) => matches.Select(match => match.ColumnIndex).ToArray();

    private static OdsDocument Document(params OdsCell[] cells)
    {
        var document = new OdsDocument();
        document.Sheets.Add(Sheet("Data", cells));
        return document;
    }

    private static OdsSheet Sheet(string name, params OdsCell[] cells)
    {
        var sheet = new OdsSheet(name);
        var row = new OdsRow();
        row.Cells.AddRange(cells);
        sheet.Rows.Add(row);
        return sheet;
    }
}
