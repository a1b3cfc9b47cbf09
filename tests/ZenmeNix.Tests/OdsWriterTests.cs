using System;
using Newtonsoft.Json;
using OdsToolkit.IO;
using OdsToolkit.Performance;
using OdsToolkit.Styles;
using Xunit;

namespace ZenmeNix.Tests;

public class OdsWriterTests
{
    [Fact]
    public void WrittenDocumentReadsBackEqual()
    {
        var document = new OdsDocument();
        document.Styles.Add(new OdsStyleDefinition("Heading", "#FFFF00", "0.5pt solid #000000", "#FF0000", "14pt", "bold", "italic", "solid", "N1", "90", "center", "middle"));
        document.Styles.Add(new OdsStyleDefinition("Plain", fontColor: "#0000FF"));
        var sheet = new OdsSheet("Data");
        sheet.Rows.Add(Row(OdsCell.FromString("Name", "Heading"), OdsCell.FromNumber(1.25), OdsCell.FromNumber(2.5, formula: "of:=[.B1]*2")));
        sheet.Rows.Add(Row(
            OdsCell.FromBoolean(true),
            OdsCell.FromDate(new DateTime(2026, 12, 13, 8, 30, 15)),
            new OdsCell { Type = OdsCellType.String, TextValue = "Site", Hyperlink = "https://example.org/a?b=1&c=2" },
            OdsCell.Empty()));
        sheet.SetColumnWidth(1, "3.5cm");
        sheet.SetColumnHidden(2, true);
        sheet.SetRowHeight(0, "0.8cm");
        sheet.SetRowHidden(1, true);
        document.Sheets.Add(sheet);
        document.Sheets.Add(new OdsSheet("Hidden") { IsHidden = true });
        var path = TempFiles.NewPath("all.ods");

        OdsWriter.Write(path, document);
        var read = OdsReader.Read(path);

        Assert.Equal(JsonConvert.SerializeObject(document), JsonConvert.SerializeObject(read));
        Assert.Equal("3.5cm", read.Sheets[0].GetColumnWidth(1));
        Assert.Equal("0.8cm", read.Sheets[0].GetRowHeight(0));
    }

    [Fact]
    public void StreamingValidatorAcceptsAWrittenLargeTable()
    {
        var document = new OdsDocument();
        var sheet = new OdsSheet("Large");
        sheet.SetSize(1001, 11, (row, column) => OdsCell.FromNumber(row * 11 + column + 0.5));
        document.Sheets.Add(sheet);
        var path = TempFiles.NewPath("large.ods");

        OdsWriter.Write(path, document);
        var result = OdsStreamingValidator.ValidateLargeTable(path, 1001, 11, (row, column) => row * 11 + column + 0.5);

        Assert.True(result.IsValid, string.Join("; ", result.Errors));
    }

    private static OdsRow Row(params OdsCell[] cells)
    {
        var row = new OdsRow();
        row.Cells.AddRange(cells);
        return row;
    }
}
