/*
 * Edits and converts rectangular regions of an in-memory OdsSheet using zero-based row and column
 * indices. Writes go through EnsureSize, which grows the sheet with SetSize before any index is
 * used. CopyRange, ClearRange and FromDataTable build on GetCell and SetCell. Row and column
 * insertion and deletion change the Rows and Cells lists directly. ToDataTable and FromDataTable
 * move data between a sheet and a DataTable, and CreateCellFromValue picks the cell type for each
 * value.
 */
using System;
using System.Data;
using System.Globalization;
using OdsToolkit.IO;

namespace OdsToolkit.Rpa;

public static class OdsRangeOperations
{
    /// <summary>
    /// Even a read grows the sheet so that (rowIndex, columnIndex) exists; the returned cell is the
    /// one stored in the row.
    /// </summary>
    public static OdsCell GetCell(OdsSheet sheet, int rowIndex, int columnIndex)
    {
        EnsureSize(sheet, rowIndex + 1, columnIndex + 1);
        return sheet.Rows[rowIndex].Cells[columnIndex];
    }

    public static void SetCell(OdsSheet sheet, int rowIndex, int columnIndex, OdsCell cell)
    {
        EnsureSize(sheet, rowIndex + 1, columnIndex + 1);
        sheet.Rows[rowIndex].Cells[columnIndex] = cell;
    }

    /// <summary>
    /// Returns early only when there are enough rows and the first row is wide enough; only row 0's
    /// width is checked. For a 3×2 sheet, a request for (5, 4) calls SetSize(5, 4), while (2, 1)
    /// changes nothing.
    /// </summary>
    public static void EnsureSize(OdsSheet sheet, int rows, int columns)
    {
        if (rows <= sheet.Rows.Count && (sheet.Rows.Count == 0 || sheet.Rows[0].Cells.Count >= columns))
        {
            return;
        }

        // Math.Max keeps both dimensions from shrinking.
        sheet.SetSize(Math.Max(sheet.Rows.Count, rows), Math.Max(sheet.GetSize().Columns, columns));
    }

    public static void CopyRange(
        OdsSheet sourceSheet,
        (int Row, int Column) sourceStart,
        OdsSheet targetSheet,
        (int Row, int Column) targetStart,
        int rowCount,
        int columnCount,
        OdsCopyType copyType)
    {
        // The target is grown once for the whole block before any cell is written.
        EnsureSize(targetSheet, targetStart.Row + rowCount, targetStart.Column + columnCount);
        for (var r = 0; r < rowCount; r++)
        {
            for (var c = 0; c < columnCount; c++)
            {
                // GetCell can also enlarge the source sheet when the range reaches past its edge.
                var sourceCell = GetCell(sourceSheet, sourceStart.Row + r, sourceStart.Column + c);
                // Values drops the formula and embedded object, Formulas drops the hyperlink and
                // embedded object, and any other copy type copies every field.
                var cell = copyType switch
                {
                    OdsCopyType.Values => CopyCellValues(sourceCell),
                    OdsCopyType.Formulas => CopyCellFormulas(sourceCell),
                    _ => CloneCell(sourceCell)
                };
                SetCell(targetSheet, targetStart.Row + r, targetStart.Column + c, cell);
            }
        }
    }

    /// <summary>
    /// A null value gives empty cells; otherwise every cell in the block gets the same string.
    /// </summary>
    public static void ClearRange(OdsSheet sheet, int rowIndex, int columnIndex, int rowCount, int columnCount, string? value)
    {
        EnsureSize(sheet, rowIndex + rowCount, columnIndex + columnCount);
        for (var r = 0; r < rowCount; r++)
        {
            for (var c = 0; c < columnCount; c++)
            {
                if (value is null)
                {
                    sheet.Rows[rowIndex + r].Cells[columnIndex + c] = OdsCell.Empty();
                }
                else
                {
                    sheet.Rows[rowIndex + r].Cells[columnIndex + c] = OdsCell.FromString(value);
                }
            }
        }
    }

    public static void InsertRows(OdsSheet sheet, int rowIndex, int count)
    {
        // Zero or negative counts change nothing.
        if (count <= 0)
        {
            return;
        }

        // New rows are as wide as the sheet reports, each filled with empty cells.
        var columnCount = sheet.GetSize().Columns;
        var templateRow = new OdsRow();
        for (var i = 0; i < columnCount; i++)
        {
            templateRow.Cells.Add(OdsCell.Empty());
        }

        for (var i = 0; i < count; i++)
        {
            // Each insert gets its own clone so rows do not share cell objects. Repeated inserts
            // at the same index put all count rows before the row that was at rowIndex.
            sheet.Rows.Insert(rowIndex, CloneRow(templateRow));
        }
    }

    public static void DeleteRows(OdsSheet sheet, int rowIndex, int count)
    {
        if (count <= 0 || rowIndex >= sheet.Rows.Count)
        {
            return;
        }

        // Clamps to the rows that exist: with 10 rows, deleting 5 from index 8 removes 2.
        var actualCount = Math.Min(count, sheet.Rows.Count - rowIndex);
        sheet.Rows.RemoveRange(rowIndex, actualCount);
    }

    public static void InsertColumns(OdsSheet sheet, int columnIndex, int count)
    {
        if (count <= 0)
        {
            return;
        }

        foreach (var row in sheet.Rows)
        {
            for (var i = 0; i < count; i++)
            {
                // Each row gets count empty cells at columnIndex, shifting later cells right.
                row.Cells.Insert(columnIndex, OdsCell.Empty());
            }
        }
    }

    public static void DeleteColumns(OdsSheet sheet, int columnIndex, int count)
    {
        if (count <= 0)
        {
            return;
        }

        foreach (var row in sheet.Rows)
        {
            // Rows too short to reach columnIndex are left untouched, and the removal is clamped
            // per row.
            if (columnIndex >= row.Cells.Count)
            {
                continue;
            }

            var actualCount = Math.Min(count, row.Cells.Count - columnIndex);
            row.Cells.RemoveRange(columnIndex, actualCount);
        }
    }

    public static DataTable ToDataTable(
        OdsSheet sheet,
        int startRow,
        int startColumn,
        int rowCount,
        int columnCount,
        bool hasHeaders)
    {
        var table = new DataTable();
        // -1 marks that no header row exists.
        var headerRow = hasHeaders ? startRow : -1;
        for (var c = 0; c < columnCount; c++)
        {
            // A header cell that is missing or has no text gives the 1-based name ColumnN, for
            // example Column3 for c = 2.
            var name = hasHeaders
                ? (TryGetCell(sheet, headerRow, startColumn + c)?.TextValue ?? $"Column{c + 1}")
                : $"Column{c + 1}";
            table.Columns.Add(name);
        }

        // rowCount includes the header row. With startRow 2, rowCount 5 and headers, the data rows
        // are 3 to 6.
        var dataStart = hasHeaders ? startRow + 1 : startRow;
        for (var r = dataStart; r < startRow + rowCount; r++)
        {
            var rowValues = new object?[columnCount];
            for (var c = 0; c < columnCount; c++)
            {
                // TryGetCell never grows the sheet, so cells outside it become null values.
                var cell = TryGetCell(sheet, r, startColumn + c);
                rowValues[c] = GetCellValue(cell);
            }

            table.Rows.Add(rowValues);
        }

        return table;
    }

    public static void FromDataTable(OdsSheet sheet, int startRow, int startColumn, DataTable table, bool writeHeaders, OdsValueType valueType)
    {
        var rowOffset = 0;
        // With headers, column names go in startRow and the data starts one row lower.
        if (writeHeaders)
        {
            EnsureSize(sheet, startRow + 1, startColumn + table.Columns.Count);
            for (var c = 0; c < table.Columns.Count; c++)
            {
                SetCell(sheet, startRow, startColumn + c, OdsCell.FromString(table.Columns[c].ColumnName));
            }

            rowOffset = 1;
        }

        for (var r = 0; r < table.Rows.Count; r++)
        {
            for (var c = 0; c < table.Columns.Count; c++)
            {
                var value = table.Rows[r][c];
                var cell = CreateCellFromValue(value, valueType);
                SetCell(sheet, startRow + rowOffset + r, startColumn + c, cell);
            }
        }
    }

    /// <summary>
    /// Maps by cell type; any type other than float, boolean, date or string gives null.
    /// </summary>
    private static object? GetCellValue(OdsCell? cell)
    {
        if (cell is null)
        {
            return null;
        }

        return cell.Type switch
        {
            OdsCellType.Float => cell.NumberValue,
            OdsCellType.Boolean => cell.BooleanValue,
            OdsCellType.Date => cell.DateValue,
            OdsCellType.String => cell.TextValue,
            _ => null
        };
    }

    private static OdsCell? TryGetCell(OdsSheet sheet, int rowIndex, int columnIndex)
    {
        // Returns null instead of growing the sheet, unlike GetCell.
        if (rowIndex < 0 || columnIndex < 0 || rowIndex >= sheet.Rows.Count)
        {
            return null;
        }

        var row = sheet.Rows[rowIndex];
        if (columnIndex >= row.Cells.Count)
        {
            return null;
        }

        return row.Cells[columnIndex];
    }

    /// <summary>
    /// Copies every field, including the formula, hyperlink and embedded object.
    /// </summary>
    private static OdsCell CloneCell(OdsCell cell)
    {
        return new OdsCell
        {
            Type = cell.Type,
            TextValue = cell.TextValue,
            NumberValue = cell.NumberValue,
            BooleanValue = cell.BooleanValue,
            DateValue = cell.DateValue,
            Formula = cell.Formula,
            StyleName = cell.StyleName,
            Hyperlink = cell.Hyperlink,
            EmbeddedObject = cell.EmbeddedObject
        };
    }

    private static OdsCell CopyCellValues(OdsCell cell)
    {
        return new OdsCell
        {
            Type = cell.Type,
            TextValue = cell.TextValue,
            NumberValue = cell.NumberValue,
            BooleanValue = cell.BooleanValue,
            DateValue = cell.DateValue,
            Hyperlink = cell.Hyperlink,
            StyleName = cell.StyleName
        };
    }

    private static OdsCell CopyCellFormulas(OdsCell cell)
    {
        return new OdsCell
        {
            Type = cell.Type,
            TextValue = cell.TextValue,
            NumberValue = cell.NumberValue,
            BooleanValue = cell.BooleanValue,
            DateValue = cell.DateValue,
            Formula = cell.Formula,
            StyleName = cell.StyleName
        };
    }

    private static OdsRow CloneRow(OdsRow row)
    {
        var cloned = new OdsRow();
        foreach (var cell in row.Cells)
        {
            cloned.Cells.Add(CloneCell(cell));
        }

        return cloned;
    }

    /// <summary>
    /// Text and Url types store any value as text. Other types keep booleans and dates, and turn
    /// anything convertible into a number. Money rounds to two places, so 3.456 becomes 3.46.
    /// Null and a DataTable's missing value (DBNull) give an empty cell.
    /// </summary>
    public static OdsCell CreateCellFromValue(object? value, OdsValueType valueType)
    {
        if (value is null or DBNull)
        {
            return OdsCell.Empty();
        }

        if (valueType == OdsValueType.Text || valueType == OdsValueType.Url)
        {
            return OdsCell.FromString(Convert.ToString(value) ?? string.Empty);
        }

        // Booleans are handled before the IConvertible branch, where they would otherwise become 1
        // or 0.
        if (value is bool b)
        {
            return OdsCell.FromBoolean(b);
        }

        // Dates are kept as dates before the numeric conversion is tried.
        if (value is DateTime dateTime)
        {
            return OdsCell.FromDate(dateTime);
        }

        if (value is IConvertible convertible)
        {
            try
            {
                // A string such as "12.5" becomes the number 12.5. A string such as "abc" throws,
                // the exception is caught, and the value falls through to a text cell.
                var number = convertible.ToDouble(CultureInfo.InvariantCulture);
                return valueType switch
                {
                    OdsValueType.Money => OdsCell.FromNumber(Math.Round(number, 2)),
                    _ => OdsCell.FromNumber(number)
                };
            }
            catch
            {
            }
        }

        // Values that are not convertible, or that fail the numeric conversion, are stored as
        // their string form.
        return OdsCell.FromString(Convert.ToString(value) ?? string.Empty);
    }

}
