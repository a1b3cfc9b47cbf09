/*
 * Checks a large spreadsheet file by streaming it instead of loading it whole. It opens the zip
 * archive, reads content.xml with a forward-only XmlReader, and counts table-row and table-cell
 * elements to track the current position. Numeric cell values in the first row, the last expected
 * row and one sample cell near the middle are compared with a caller-supplied function of (row,
 * column). The total row count is checked at the end. Every problem becomes a message string in
 * the returned result, which is valid only when no messages were collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Xml;

namespace OdsToolkit.Performance;

public static class OdsStreamingValidator
{
    public static LargeTableValidationResult ValidateLargeTable(string path, int expectedRows, int expectedColumns, Func<int, int, double> expectedNumberFactory)
    {
        using var archive = ZipFile.OpenRead(path);
        // A missing content.xml throws instead of producing a validation error.
        var contentEntry = archive.GetEntry("content.xml") ?? throw new InvalidOperationException("content.xml not found");
        using var contentStream = contentEntry.Open();
        var settings = new XmlReaderSettings { IgnoreWhitespace = true };
        using var reader = XmlReader.Create(contentStream, settings);

        // Both counters start at -1 so the first matching element moves them to index 0.
        var currentRow = -1;
        var currentColumn = -1;
        var errors = new List<string>();
        var sampleChecked = false;

        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "table-row")
            {
                // Every table-row element in content.xml is counted, so rows of all tables in the
                // file add to the same counter.
                currentRow++;
                // Resets the column so the first cell of each row gets index 0.
                currentColumn = -1;
            }
            else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "table-cell")
            {
                currentColumn++;
                // Only the first row and the last expected row are compared in full, which keeps
                // the work per cell small on large tables.
                if (currentRow == 0 || currentRow == expectedRows - 1)
                {
                    // Reads office:value in the OpenDocument office namespace; cells without it,
                    // or with a value that does not parse as a number, are skipped without an
                    // error.
                    var valueAttr = reader.GetAttribute("value", "urn:oasis:names:tc:opendocument:xmlns:office:1.0");
                    if (valueAttr is not null && double.TryParse(valueAttr, NumberStyles.Any, CultureInfo.InvariantCulture, out var actual))
                    {
                        var expected = expectedNumberFactory(currentRow, currentColumn);
                        // Tolerance of 0.0001: expected 2.5 and actual 2.50005 pass, while 2.5 and
                        // 2.5002 are reported.
                        if (Math.Abs(expected - actual) > 0.0001)
                        {
                            errors.Add($"Mismatch at {currentRow},{currentColumn}: expected {expected} got {actual}");
                        }
                    }
                }

                // The sample cell is (expectedRows / 2, expectedColumns / 2), for example (500, 5)
                // for 1000 rows and 10 columns; the flag keeps it to a single check.
                if (!sampleChecked && currentRow == expectedRows / 2 && currentColumn == expectedColumns / 2)
                {
                    sampleChecked = true;
                    var valueAttr = reader.GetAttribute("value", "urn:oasis:names:tc:opendocument:xmlns:office:1.0");
                    if (valueAttr is not null && double.TryParse(valueAttr, NumberStyles.Any, CultureInfo.InvariantCulture, out var actual))
                    {
                        var expected = expectedNumberFactory(currentRow, currentColumn);
                        if (Math.Abs(expected - actual) > 0.0001)
                        {
                            errors.Add($"Mismatch at sample {currentRow},{currentColumn}: expected {expected} got {actual}");
                        }
                    }
                }
            }
        }

        // currentRow holds the last row index, so adding 1 gives the count; a file with no rows
        // gives -1 + 1 = 0.
        if (currentRow + 1 != expectedRows)
        {
            errors.Add($"Row count mismatch: expected {expectedRows} got {currentRow + 1}");
        }

        return new LargeTableValidationResult(errors);
    }
}

public sealed class LargeTableValidationResult
{
    public LargeTableValidationResult(IReadOnlyList<string> errors)
    {
        Errors = errors;
    }

    public IReadOnlyList<string> Errors { get; }

    /// <summary>
    /// True only when no error message was collected.
    /// </summary>
    public bool IsValid => Errors.Count == 0;
}
