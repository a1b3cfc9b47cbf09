/*
 * Wraps ODS document reading, writing and editing behind a flat set of methods that take strings,
 * nullable numbers and 1-based coordinates, and turn failures into result objects instead of
 * exceptions. Each public method first clears ErrorMessage; most run their work inside try/catch,
 * and any caught exception or rejected input goes through SetError, which stores the message,
 * sends it to the optional logger and returns a failed result. Documents opened from a path get an
 * entry in a weak per-document table holding that path and a read-only flag. The mutating methods
 * check that flag first, and SaveOdsDocument falls back on the stored path. Sheets are found
 * through ResolveSheet by name, by 1-based position or by default, and cells through
 * ResolveCellAddress. String options are parsed case-insensitively into enums, and two methods
 * expand wildcard range strings with ParseRange before the range parser resolves them.
 */
using System;
using System.Data;
using System.Linq;
using OdsToolkit.IO;
using OdsToolkit.Styles;
using ZenmeNix;

namespace OdsToolkit.Rpa
{
    /// <summary>
    /// RPA-friendly facade for ODS automation scenarios.
    /// Provides document, worksheet, cell and range operations with simple state handling.
    /// </summary>
    public sealed class OdsAutomation
    {
        /// <summary>
        /// Cleared at the start of each public method and filled by SetError, so it describes only
        /// the most recent call; FindText's no-match result bypasses SetError and leaves it empty.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Derived from ErrorMessage, so it is true exactly when the latest call went through
        /// SetError, or when a caller assigned ErrorMessage directly.
        /// </summary>
        public bool IsError => ErrorMessage.Length > 0;

        /// <summary>
        /// Maps each document instance, by reference, to its remembered path and read-only flag.
        /// Only OpenOdsDocument adds entries explicitly; GetDocumentState adds a default entry (no
        /// path, writable) the first time any other document is looked up, such as one from
        /// CreateOdsDocument.
        /// </summary>
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<OdsDocument, DocumentState> _documentState =
            new System.Runtime.CompilerServices.ConditionalWeakTable<OdsDocument, DocumentState>();

        /// <summary>
        /// Optional sink for error messages; may be null, in which case Log does nothing.
        /// </summary>
        private readonly OdsAutomationLogger _logger;

        /// <summary>
        /// Creates a new OdsAutomation instance.
        /// </summary>
        /// <param name="logger">Optional callback delegate to receive log messages.</param>
        public OdsAutomation(OdsAutomationLogger logger = null)
        {
            // Stored as given; a null logger is allowed because every use goes through Log's
            // null-conditional call.
            _logger = logger;
        }

        /// <summary>
        /// Creates a new OdsDocument. When sheetName is omitted, "Sheet1" is used.
        /// </summary>
        public OdsDocument CreateOdsDocument(string sheetName = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                var document = new OdsDocument();
                // A null, empty or whitespace name falls back to Sheet1, and any other name is
                // trimmed, e.g. "  Data " becomes "Data". The new document gets no state entry
                // here, so its first SaveOdsDocument needs an explicit path.
                var name = string.IsNullOrWhiteSpace(sheetName) ? "Sheet1" : sheetName.Trim();
                document.Sheets.Add(new OdsSheet(name));
                return document;
            }
            catch (Exception ex) { SetError(ex.Message); return null; }
        }

        /// <summary>
        /// Opens an existing ODS document from the specified path.
        /// </summary>
        public OdsDocument OpenOdsDocument(string path, bool isReadOnly = false)
        {
            ErrorMessage = string.Empty;
            try
            {
                // Checked before calling OdsReader so a blank path yields this message rather than
                // whatever the reader would throw.
                if (string.IsNullOrWhiteSpace(path))
                {
                    SetError("Path must be provided.");
                    return null;
                }

                var document = OdsReader.Read(path);
                // ConditionalWeakTable.Add throws if the key is already present, so any existing
                // entry for the same instance is removed first; reopening replaces both the stored
                // path and the read-only flag.
                _documentState.Remove(document);
                _documentState.Add(document, new DocumentState(path: path, isReadOnly: isReadOnly));
                return document;
            }
            catch (Exception ex) { SetError(ex.Message); return null; }
        }

        /// <summary>
        /// Saves an OdsDocument. If path is omitted the path used for opening is used.
        /// </summary>
        public OdsAutomationResult SaveOdsDocument(OdsDocument document, string path = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                // Checked first, so a read-only document is refused even when a different target
                // path is given. A null document makes the weak-table lookup throw, which the
                // catch turns into an error result.
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }

                // An explicit path wins; otherwise the path remembered from OpenOdsDocument or
                // from an earlier successful save is used.
                var targetPath = string.IsNullOrWhiteSpace(path) ? GetDocumentState(document).Path : path;
                if (string.IsNullOrWhiteSpace(targetPath))
                {
                    return SetError("Path must be provided.");
                }

                OdsWriter.Write(targetPath, document);
                // Because this runs only after Write returns, a failed write leaves the remembered
                // path as it was.
                GetDocumentState(document).Path = targetPath; // Keep the path for future saves.
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex) { return SetError(ex.Message); }
        }

        /// <summary>
        /// Validates the document to close.
        /// </summary>
        public OdsAutomationResult CloseOdsDocument(OdsDocument document)
        {
            ErrorMessage = string.Empty;
            // Only the null check happens here: nothing is written, and the document's state entry
            // stays in the weak table until the document itself is collected.
            if (document == null) { return SetError("Document must be provided."); }
            return OdsAutomationResult.Ok();
        }

        /// <summary>
        /// Gets a cell value from the specified sheet and cell address.
        /// </summary>
        public OdsCellValueResult GetOdsCellValue(OdsDocument document, string sheetName = null, int? row = null, int? column = null, string cellName = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                var sheet = ResolveSheet(document, sheetName);
                // A non-blank cellName takes precedence over row and column; the resulting address
                // is 1-based and is shifted to 0-based indices below.
                var address = ResolveCellAddress(row, column, cellName);
                int rowIndex = address.Row - 1;
                int colIndex = address.Column - 1;
                // Catches a row or column of 0 or below, e.g. row 0 gives rowIndex -1, before the
                // sheet is read.
                if (rowIndex < 0 || colIndex < 0) { return new OdsCellValueResult { Result = SetError("Invalid cell coordinates.") }; }

                var cell = OdsRangeOperations.GetCell(sheet, rowIndex, colIndex);
                return new OdsCellValueResult
                {
                    Result = OdsAutomationResult.Ok(),
                    TextValue = cell.TextValue,
                    NumberValue = cell.NumberValue,
                    BooleanValue = cell.BooleanValue,
                    DateValue = cell.DateValue,
                    Formula = cell.Formula,
                    Hyperlink = cell.Hyperlink
                };
            }
            catch (Exception ex)
            {
                // On failure only Result is set; every value field keeps its default.
                return new OdsCellValueResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Sets a cell value in the specified sheet and cell.
        /// </summary>
        public OdsAutomationResult SetOdsCellValue(OdsDocument document, string sheetName = null, int? row = null, int? column = null, string cellName = null, object value = null, string valueType = "Default", string hyperlinkText = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                // This check comes before ResolveSheet, which can add a sheet to an empty
                // document, so that addition does not happen on a read-only document in this
                // method.
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }

                var sheet = ResolveSheet(document, sheetName);
                var address = ResolveCellAddress(row, column, cellName);
                int rowIndex = address.Row - 1;
                int colIndex = address.Column - 1;
                // Parsed after the sheet is resolved. A null type string matches no case and is
                // reported as unknown, while a blank one means Default.
                var parsedValueType = ParseValueType(valueType);
                if (!parsedValueType.HasValue) { return SetError($"Unknown value type: {valueType}"); }
                var cell = OdsRangeOperations.CreateCellFromValue(value, parsedValueType.Value);
                // For Url values the created cell's text becomes the link target. When
                // hyperlinkText is given, the cell turns into a plain string showing that text
                // while Hyperlink keeps the original value, e.g. value X with hyperlinkText "Docs"
                // shows Docs and links to X.
                if (parsedValueType.Value == OdsValueType.Url)
                {
                    cell.Hyperlink = cell.TextValue;
                    if (!string.IsNullOrWhiteSpace(hyperlinkText))
                    {
                        cell.Type = OdsCellType.String;
                        cell.TextValue = hyperlinkText;
                    }
                }
                OdsRangeOperations.SetCell(sheet, rowIndex, colIndex, cell);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Loads an ODS file into a DataTable.
        /// </summary>
        public OdsDataTableResult LoadOdsToDataTable(string path, bool hasHeaders = false, string sheetName = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                // Reads straight from disk and registers nothing in the state table; the returned
                // table is the only output and the document is not kept.
                var document = OdsReader.Read(path);
                var sheet = ResolveSheet(document, sheetName);
                // The whole size that GetSize reports is converted, starting at row 0, column 0.
                var (rows, cols) = sheet.GetSize();
                var table = OdsRangeOperations.ToDataTable(sheet, 0, 0, rows, cols, hasHeaders);
                return new OdsDataTableResult { Result = OdsAutomationResult.Ok(), Table = table };
            }
            catch (Exception ex)
            {
                return new OdsDataTableResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Saves a DataTable to an ODS file.
        /// </summary>
        public OdsAutomationResult SaveDataTableToOds(DataTable table, string path, string sheetName = null, bool writeHeaders = false, bool overwriteFile = false, bool appendToFile = false)
        {
            ErrorMessage = string.Empty;
            try
            {
                // overwriteFile deletes any existing file first, so combined with appendToFile it
                // starts a fresh document: the append check below then finds no file.
                if (overwriteFile && System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                // Appending reads the existing file only when it exists; otherwise an empty
                // document is built in memory.
                var document = appendToFile && System.IO.File.Exists(path)
                    ? OdsReader.Read(path)
                    : new OdsDocument();

                // createIfMissing adds the named sheet when it is absent. With no name, a new
                // document gets Sheet1 from ResolveSheet, while a read file uses its first sheet.
                var sheet = ResolveSheet(document, sheetName, createIfMissing: true);
                // When appending, writing begins at the sheet's current row count, e.g. 12
                // existing rows put the first new row at index 12; otherwise it starts at index 0.
                int startRow = appendToFile ? sheet.Rows.Count : 0;

                OdsRangeOperations.FromDataTable(sheet, startRow, 0, table, writeHeaders, OdsValueType.Default);
                // The target path is written directly and is not stored in the state table.
                OdsWriter.Write(path, document);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Adds a worksheet to the document.
        /// </summary>
        public OdsAutomationResult AddWorksheet(OdsDocument document, string name)
        {
            ErrorMessage = string.Empty;
            try
            {
                // The result carries the sheet count after the add.
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                var sheet = new OdsSheet(name);
                document.Sheets.Add(sheet);
                return OdsAutomationResult.Ok(document.Sheets.Count);
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a worksheet by name or 1-based index.
        /// </summary>
        public OdsAutomationResult DeleteWorksheet(OdsDocument document, string name = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                int? index = null;
                // A name that parses as an integer is treated as a 1-based position, e.g. "2"
                // removes Sheets[1], so a sheet literally named "2" can only be removed by
                // position. An out-of-range position makes RemoveSheetAt return false, which gives
                // the not-found error.
                if (int.TryParse(name, out var parsed)) { index = parsed; }
                // A null name is passed to RemoveSheet as an empty string; the boolean from either
                // branch decides between Ok and the not-found error.
                return (index.HasValue ? RemoveSheetAt(document, index.Value - 1) : document.RemoveSheet(name ?? string.Empty))
                    ? OdsAutomationResult.Ok()
                    : SetError("Worksheet not found.");
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Renames a worksheet.
        /// </summary>
        public OdsAutomationResult RenameWorksheet(OdsDocument document, string sheetName = null, string newName = "")
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                // The sheet is picked by ResolveSheet's rules, so a null or unmatched name renames
                // the first sheet and a numeric name selects by 1-based position; the rename
                // itself goes by that sheet's current name.
                var sheet = ResolveSheet(document, sheetName);
                var oldName = sheet.Name;
                document.RenameSheet(oldName, newName);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Checks that the worksheet to activate can be resolved.
        /// </summary>
        public OdsAutomationResult ActivateWorksheet(OdsDocument document, string name = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                // This method only resolves the sheet and sets no active sheet, so the result
                // reports whether the name or index can be resolved. Resolving can still add a
                // sheet to an empty document, and no read-only check is made.
                var sheet = ResolveSheet(document, name);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Copies a range from one sheet to another.
        /// </summary>
        public OdsAutomationResult CopyCells(OdsDocument sourceDocument, OdsDocument targetDocument, string sourceRange, string targetRange, string sourceSheetName = null, string targetSheetName = null, string copyType = "All")
        {
            ErrorMessage = string.Empty;
            try
            {
                // Only the target is checked for read-only; the source is only read.
                if (IsReadOnly(targetDocument)) { return SetError("Target document is read-only."); }
                var parsedCopyType = ParseCopyType(copyType);
                if (!parsedCopyType.HasValue) { return SetError($"Unknown copy type: {copyType}"); }

                var source = ResolveSheet(sourceDocument, sourceSheetName);
                var target = ResolveSheet(targetDocument, targetSheetName);
                // Each range is resolved against its own sheet into 1-based corners. Only the
                // target's start corner is used, so the copy's size comes entirely from the source
                // range.
                var (sourceStart, sourceEnd) = OdsRangeAddress.Parse(sourceRange).Resolve(source);
                var targetStart = OdsRangeAddress.Parse(targetRange).Resolve(target).Item1;
                // Spans are inclusive: a source resolving to rows 2..5 and columns 2..4 gives 4
                // rows and 3 columns.
                int rows = sourceEnd.Row - sourceStart.Row + 1;
                int cols = sourceEnd.Column - sourceStart.Column + 1;
                // Both start corners are shifted to 0-based tuples for CopyRange.
                OdsRangeOperations.CopyRange(
                    source,
                    (sourceStart.Row - 1, sourceStart.Column - 1),
                    target,
                    (targetStart.Row - 1, targetStart.Column - 1),
                    rows,
                    cols,
                    parsedCopyType.Value);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Returns a range as DataTable.
        /// </summary>
        public OdsDataTableResult GetRangeToDataTable(OdsDocument document, string range, string sheetName = null, bool hasHeaders = false)
        {
            ErrorMessage = string.Empty;
            try
            {
                var sheet = ResolveSheet(document, sheetName);
                // The range string is expanded by ParseRange first, so blank, single-cell and
                // asterisk forms reach to the sheet's end bounds.
                range = ParseRange(sheet, range);
                var (start, end) = OdsRangeAddress.Parse(range).Resolve(sheet);
                int rows = end.Row - start.Row + 1;
                int cols = end.Column - start.Column + 1;
                // The start corner is shifted to 0-based while rows and cols stay counts, e.g.
                // B2:D5 gives start (1, 1) with 4 rows and 3 columns.
                var table = OdsRangeOperations.ToDataTable(sheet, start.Row - 1, start.Column - 1, rows, cols, hasHeaders);
                return new OdsDataTableResult { Result = OdsAutomationResult.Ok(), Table = table };
            }
            catch (Exception ex)
            {
                return new OdsDataTableResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Sets the contents of a range from a DataTable.
        /// </summary>
        public OdsAutomationResult SetRangeFromDataTable(OdsDocument document, string startCell, DataTable table, string sheetName = null, string valueType = "Default", bool writeHeaders = false)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }

                var parsedValueType = ParseValueType(valueType);
                if (!parsedValueType.HasValue) { return SetError($"Unknown value type: {valueType}"); }

                var sheet = ResolveSheet(document, sheetName);
                // startCell goes straight to OdsCellAddress.Parse with no ParseRange expansion;
                // its 1-based row and column become the 0-based write origin.
                var address = OdsCellAddress.Parse(startCell);
                OdsRangeOperations.FromDataTable(sheet, address.Row - 1, address.Column - 1, table, writeHeaders, parsedValueType.Value);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Clears a range.
        /// </summary>
        public OdsAutomationResult ClearRange(OdsDocument document, string range, string sheetName = null, string value = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }

                var sheet = ResolveSheet(document, sheetName);
                // Same expansion as GetRangeToDataTable; value is passed through to
                // OdsRangeOperations.ClearRange as given.
                range = ParseRange(sheet, range);
                var (start, end) = OdsRangeAddress.Parse(range).Resolve(sheet);
                int rows = end.Row - start.Row + 1;
                int cols = end.Column - start.Column + 1;
                OdsRangeOperations.ClearRange(sheet, start.Row - 1, start.Column - 1, rows, cols, value);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Turns a range string into an explicit start:end form using the sheet's bounds. A
        /// two-part range whose end has no asterisk is returned as is. A blank range spans the
        /// sheet from its start to its end bounds, and a single cell is extended to the end corner.
        /// For the end part, ** means the end corner, *7 means the end column at row 7, and C*
        /// means column C at the end row. Other shapes, such as an asterisk in the middle of the
        /// end, come back unchanged. A null range throws at Split, and callers catch it.
        /// </summary>
        private string ParseRange(OdsSheet sheet, string range)
        {
            string[] str = range.Split(':');
            if (str.Length == 2 && !str[1].Contains("*")) { return range; }
            // Columns stay zero-based for ToColumnName, while rows get +1 to become 1-based A1
            // row numbers.
            int beginColumn = sheet.StartColumn;
            int finishColumn = sheet.EndColumn;
            // E.g. StartRow 0 and EndRow 9 give row numbers 1 and 10, so a blank range becomes the
            // start column's name plus 1, a colon, then the end column's name plus 10.
            int beginRow = sheet.StartRow + 1;
            int finishRow = sheet.EndRow + 1;
            // A blank range reaches this branch because splitting it yields one part, which fails
            // the early return above.
            if (range.IsEmpty())
            {
                range = beginColumn.ToColumnName() + beginRow.ToString();
                range += ":";
                range += finishColumn.ToColumnName() + finishRow.ToString();
            }
            else if (str.Length == 1)
            {
                range += ":";
                range += finishColumn.ToColumnName() + finishRow.ToString();
            }
            else if (str[1].Contains("*"))
            {
                // ** is tested before the prefix and suffix cases because it both starts and ends
                // with an asterisk.
                if (str[1] == "**")
                {
                    range = str[0];
                    range += ":";
                    range += finishColumn.ToColumnName() + finishRow.ToString();
                }
                else if (str[1].StartsWith("*"))
                {
                    // Leading asterisks are stripped and the rest is kept as the row, e.g. A1:*7
                    // becomes A1: followed by the end column's name and 7.
                    str[1] = str[1].TrimStart('*');
                    range = str[0];
                    range += ":";
                    range += finishColumn.ToColumnName() + str[1];
                }
                else if (str[1].EndsWith("*"))
                {
                    // Trailing asterisks are stripped and the rest is kept as the column, e.g.
                    // A1:C* becomes A1:C followed by the end row number.
                    str[1] = str[1].TrimEnd('*');
                    range = str[0];
                    range += ":";
                    range += str[1] + finishRow.ToString();
                }
            }
            return range;
        }

        /// <summary>
        /// Inserts a DataTable content into a sheet.
        /// </summary>
        public OdsAutomationResult InsertDataTable(OdsDocument document, string startCell, DataTable table, string sheetName = null, string valueType = "Default")
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }

                var parsedValueType = ParseValueType(valueType);
                if (!parsedValueType.HasValue) { return SetError($"Unknown value type: {valueType}"); }

                var sheet = ResolveSheet(document, sheetName);
                var address = OdsCellAddress.Parse(startCell);
                // Rows are inserted at the start row first, one per data row of the table. The
                // table is then written there without headers, so the inserted count matches the
                // table's data rows.
                OdsRangeOperations.InsertRows(sheet, address.Row - 1, table.Rows.Count);
                OdsRangeOperations.FromDataTable(sheet, address.Row - 1, address.Column - 1, table, writeHeaders: false, valueType: parsedValueType.Value);
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Finds text within the document.
        /// </summary>
        public OdsFindTextResult FindText(OdsDocument document, string text, string sheetName = null, string order = "ByRows", int? startRow = null, int? startColumn = null, bool matchWholeCell = false)
        {
            ErrorMessage = string.Empty;
            try
            {
                var parsedOrder = ParseSearchOrder(order);
                if (!parsedOrder.HasValue) { return new OdsFindTextResult { Result = SetError($"Unknown search order: {order}") }; }
                var sheet = ResolveSheet(document, sheetName);

                // Start positions are 1-based and default to 1; they become 0-based bounds, e.g.
                // startRow 3 keeps matches with RowIndex 2 or more.
                int firstRow = (startRow ?? 1) - 1;
                int firstColumn = (startColumn ?? 1) - 1;
                // The search runs over the whole document and is then narrowed to the resolved
                // sheet by case-insensitive name. Row and column limits apply independently, so a
                // match must lie in the rectangle at and to the right of the start and below it,
                // not merely after the start in reading order.
                var matches = document.Find(text, new OdsSearchOptions { MatchWholeCell = matchWholeCell })
                    .Where(match => string.Equals(match.SheetName, sheet.Name, StringComparison.OrdinalIgnoreCase))
                    .Where(match => match.RowIndex >= firstRow && match.ColumnIndex >= firstColumn);

                // ByColumns sorts by column, then row; otherwise by row, then column. The first
                // match in that order is the one returned.
                var ordered = parsedOrder == OdsSearchOrder.ByColumns
                    ? matches.OrderBy(match => match.ColumnIndex).ThenBy(match => match.RowIndex)
                    : matches.OrderBy(match => match.RowIndex).ThenBy(match => match.ColumnIndex);

                var match0 = ordered.FirstOrDefault();
                // No match returns Fail directly, not through SetError, so ErrorMessage stays
                // empty, nothing is logged, and Row and Column are -1.
                if (match0 == null) { return new OdsFindTextResult { Result = OdsAutomationResult.Fail("No matches found."), Address = "", Row = -1, Column = -1 }; }

                // Indices go back to 1-based, e.g. RowIndex 4 and ColumnIndex 1 give row 5 and
                // column 2.
                var address = new OdsCellAddress(match0.RowIndex + 1, match0.ColumnIndex + 1);
                return new OdsFindTextResult
                {
                    Result = OdsAutomationResult.Ok(),
                    Address = address.ToA1(),
                    Row = match0.RowIndex + 1,
                    Column = match0.ColumnIndex + 1
                };
            }
            catch (Exception ex)
            {
                return new OdsFindTextResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Returns the names of all worksheets in the document.
        /// </summary>
        public OdsWorksheetListResult GetWorksheetList(OdsDocument document, bool includeHidden = false)
        {
            ErrorMessage = string.Empty;
            try
            {
                // With includeHidden the document's own list is used; otherwise a filtered copy,
                // so WorksheetCount matches the returned names in both cases.
                var sheets = includeHidden
                    ? document.Sheets
                    : document.Sheets.Where(sheet => !sheet.IsHidden).ToList();
                return new OdsWorksheetListResult
                {
                    Result = OdsAutomationResult.Ok(),
                    WorksheetCount = sheets.Count,
                    WorksheetNames = sheets.Select(sheet => sheet.Name).ToList()
                };
            }
            catch (Exception ex)
            {
                return new OdsWorksheetListResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Inserts empty rows or columns.
        /// </summary>
        public OdsAutomationResult InsertRange(OdsDocument document, string insertMode = "Row", int count = 1, string sheetName = null, int? row = null, int? column = null, string cellName = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                var parsedInsertMode = ParseInsertMode(insertMode);
                if (!parsedInsertMode.HasValue) { return SetError($"Unknown insert mode: {insertMode}"); }

                var sheet = ResolveSheet(document, sheetName);
                // An address is required even though each mode uses only one of its coordinates.
                var address = ResolveCellAddress(row, column, cellName);
                int rowIndex = address.Row - 1;
                int colIndex = address.Column - 1;
                // Row and CellDown both call InsertRows at the address's 0-based row, while Column
                // and CellRight call InsertColumns at its column, e.g. cell C5 in Row mode inserts
                // count rows at index 4.
                if (parsedInsertMode is OdsInsertMode.Row or OdsInsertMode.CellDown)
                {
                    OdsRangeOperations.InsertRows(sheet, rowIndex, count);
                }
                else
                {
                    OdsRangeOperations.InsertColumns(sheet, colIndex, count);
                }
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Deletes rows or columns.
        /// </summary>
        public OdsAutomationResult DeleteRange(OdsDocument document, string deleteMode = "Row", int count = 1, string sheetName = null, int? row = null, int? column = null, string cellName = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                var parsedDeleteMode = ParseDeleteMode(deleteMode);
                if (!parsedDeleteMode.HasValue) { return SetError($"Unknown delete mode: {deleteMode}"); }

                var sheet = ResolveSheet(document, sheetName);
                var address = ResolveCellAddress(row, column, cellName);
                int rowIndex = address.Row - 1;
                int colIndex = address.Column - 1;
                // CellUp is handled like Row and CellLeft like Column: count rows or columns are
                // deleted, starting at the address's 0-based row or column.
                if (parsedDeleteMode is OdsDeleteMode.Row or OdsDeleteMode.CellUp)
                {
                    OdsRangeOperations.DeleteRows(sheet, rowIndex, count);
                }
                else
                {
                    OdsRangeOperations.DeleteColumns(sheet, colIndex, count);
                }
                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Gets row and column counts.
        /// </summary>
        public OdsCountResult GetRowColumnCount(OdsDocument document, string sheetName = null, int? row = null, int? column = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                // The sheet is resolved even when neither count is requested, so a bad index still
                // produces an error.
                var sheet = ResolveSheet(document, sheetName);
                var (rows, cols) = sheet.GetSize();

                // Only whether row or column is given matters, never their values: each asks for
                // the sheet's row or column count.
                return new OdsCountResult
                {
                    Result = OdsAutomationResult.Ok(),
                    RowCount = row.HasValue ? rows : (int?)null,
                    ColumnCount = column.HasValue ? cols : (int?)null
                };
            }
            catch (Exception ex)
            {
                return new OdsCountResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Sets font style for a range.
        /// </summary>
        public OdsAutomationResult SetRangeFontStyle(OdsDocument document, string range, string sheetName = null, string fontColor = null, string backgroundColor = null, bool bold = false, bool italic = false, bool underline = false, string fontSize = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }

                var sheet = ResolveSheet(document, sheetName);
                // The range is parsed directly, without ParseRange, so wildcard forms are not
                // expanded here.
                var (start, end) = OdsRangeAddress.Parse(range).Resolve(sheet);
                // Each call adds one new style to the document. Unset options are passed as null,
                // e.g. bold alone gives fontWeight "bold" and null for everything else.
                var style = CreateStyle(
                    document,
                    backgroundColor: backgroundColor,
                    border: null,
                    fontColor: fontColor,
                    fontSize: fontSize,
                    fontWeight: bold ? "bold" : null,
                    fontStyle: italic ? "italic" : null,
                    underline: underline ? "solid" : null);

                // Every cell in the inclusive range gets the new style name, replacing the style
                // it referenced before, so a border style set earlier on these cells stops
                // applying to them.
                for (int r = start.Row - 1; r <= end.Row - 1; r++)
                {
                    for (int c = start.Column - 1; c <= end.Column - 1; c++)
                    {
                        var cell = OdsRangeOperations.GetCell(sheet, r, c);
                        cell.StyleName = style.Name;
                        OdsRangeOperations.SetCell(sheet, r, c, cell);
                    }
                }

                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Sets borders for a range.
        /// </summary>
        public OdsAutomationResult SetRangeBorders(OdsDocument document, string range, string sheetName = null, string lineStyle = null, string thickness = null, string color = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                var sheet = ResolveSheet(document, sheetName);
                var (start, end) = OdsRangeAddress.Parse(range).Resolve(sheet);
                // Blank parts get defaults, e.g. lineStyle "dashed" alone gives "0.5pt dashed
                // #000000".
                string border = BuildBorderValue(thickness, lineStyle, color);
                var style = CreateStyle(document, backgroundColor: null, border: border, fontColor: null, fontSize: null, fontWeight: null, fontStyle: null, underline: null);

                // As in SetRangeFontStyle, each cell's style name is replaced, so font or color
                // settings made earlier on these cells stop applying to them.
                for (int r = start.Row - 1; r <= end.Row - 1; r++)
                {
                    for (int c = start.Column - 1; c <= end.Column - 1; c++)
                    {
                        var cell = OdsRangeOperations.GetCell(sheet, r, c);
                        cell.StyleName = style.Name;
                        OdsRangeOperations.SetCell(sheet, r, c, cell);
                    }
                }

                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Sets row heights and column widths for a range.
        /// </summary>
        public OdsAutomationResult SetRangeSize(OdsDocument document, string range, string sheetName = null, bool autoColumnWidth = false, string columnWidth = null, bool autoRowHeight = false, string rowHeight = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                if (IsReadOnly(document)) { return SetError("Document is read-only."); }
                var sheet = ResolveSheet(document, sheetName);
                var (start, end) = OdsRangeAddress.Parse(range).Resolve(sheet);

                // Explicit sizes are applied before auto-fit, so when both are requested for the
                // same axis, the auto-fit value is set last.
                if (!string.IsNullOrWhiteSpace(columnWidth))
                {
                    for (int c = start.Column - 1; c <= end.Column - 1; c++)
                    {
                        sheet.SetColumnWidth(c, columnWidth);
                    }
                }

                if (!string.IsNullOrWhiteSpace(rowHeight))
                {
                    for (int r = start.Row - 1; r <= end.Row - 1; r++)
                    {
                        sheet.SetRowHeight(r, rowHeight);
                    }
                }

                if (autoColumnWidth)
                {
                    AutoFitColumns(sheet, start.Column - 1, end.Column - 1);
                }

                if (autoRowHeight)
                {
                    AutoFitRows(sheet, start.Row - 1, end.Row - 1);
                }

                return OdsAutomationResult.Ok();
            }
            catch (Exception ex)
            {
                return SetError(ex.Message);
            }
        }

        /// <summary>
        /// Returns font and background colors of a cell.
        /// </summary>
        public OdsCellColorResult GetCellColor(OdsDocument document, string sheetName = null, int? row = null, int? column = null, string cellName = null)
        {
            ErrorMessage = string.Empty;
            try
            {
                var sheet = ResolveSheet(document, sheetName);
                var address = ResolveCellAddress(row, column, cellName);
                var cell = OdsRangeOperations.GetCell(sheet, address.Row - 1, address.Column - 1);
                // Styles are matched by exact name. A cell whose style name matches none gives
                // null for both colors rather than an error.
                var style = document.Styles.FirstOrDefault(item => item.Name == cell.StyleName);
                return new OdsCellColorResult
                {
                    Result = OdsAutomationResult.Ok(),
                    FontColor = style?.FontColor,
                    BackgroundColor = style?.BackgroundColor
                };
            }
            catch (Exception ex)
            {
                return new OdsCellColorResult { Result = SetError(ex.Message) };
            }
        }

        /// <summary>
        /// Finds the target sheet. An integer name is a 1-based position; an empty document first
        /// gets a sheet named List1, so "1" then succeeds. A position outside the sheets throws,
        /// and "0" gives index -1, which throws too. Any other non-blank name is matched
        /// case-insensitively and is added when createIfMissing is set. Blank or unmatched names
        /// fall through: an empty document gets a new Sheet1; otherwise defaultIndex, clamped into
        /// range, picks the sheet.
        /// </summary>
        private static OdsSheet ResolveSheet(OdsDocument document, string sheetName, int defaultIndex = 0, bool createIfMissing = false)
        {
            if (int.TryParse(sheetName, out var sheetIndex))
            {
                if (document.Sheets.Count == 0)
                {
                    document.Sheets.Add(new OdsSheet("List1"));
                }

                int index = sheetIndex - 1;
                if (index < 0 || index >= document.Sheets.Count)
                {
                    throw new InvalidOperationException("Worksheet index is out of range.");
                }
                return document.Sheets[index];
            }

            if (!string.IsNullOrWhiteSpace(sheetName))
            {
                var existing = document.Sheets.FirstOrDefault(sheet => string.Equals(sheet.Name, sheetName, StringComparison.OrdinalIgnoreCase));
                if (existing != null) { return existing; }
                if (createIfMissing)
                {
                    var sheet = new OdsSheet(sheetName);
                    document.Sheets.Add(sheet);
                    return sheet;
                }
            }

            if (document.Sheets.Count == 0)
            {
                var sheet = new OdsSheet("Sheet1");
                document.Sheets.Add(sheet);
                return sheet;
            }
            return document.Sheets[Clamp(defaultIndex, 0, document.Sheets.Count - 1)];
        }

        /// <summary>
        /// Bounds val by CompareTo, e.g. Clamp(5, 0, 2) is 2 and Clamp(-1, 0, 2) is 0.
        /// </summary>
        private static T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            if (val.CompareTo(max) > 0) return max;
            return val;
        }

        /// <summary>
        /// cellName wins whenever it is non-blank, even if row and column are also given. Otherwise
        /// both numbers are required and used as given, as 1-based values, with no range check
        /// here.
        /// </summary>
        private static OdsCellAddress ResolveCellAddress(int? row, int? column, string cellName)
        {
            if (!string.IsNullOrWhiteSpace(cellName))
            {
                return OdsCellAddress.Parse(cellName);
            }

            if (!row.HasValue || !column.HasValue)
            {
                throw new InvalidOperationException("Row and column must be provided.");
            }

            return new OdsCellAddress(row.Value, column.Value);
        }

        /// <summary>
        /// Removes by 0-based index and returns false instead of throwing when the index is out of
        /// range, so DeleteWorksheet can report not-found.
        /// </summary>
        private static bool RemoveSheetAt(OdsDocument document, int index)
        {
            if (index < 0 || index >= document.Sheets.Count) { return false; }
            document.Sheets.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Stores the message for ErrorMessage, logs it at Error level, and wraps it in a failed
        /// result that callers return or place in their Result property.
        /// </summary>
        private OdsAutomationResult SetError(string message)
        {
            ErrorMessage = message;
            Log(message, OdsMessageLevel.Error);
            return OdsAutomationResult.Fail(message);
        }

        /// <summary>
        /// Documents never opened through OpenOdsDocument are writable, because the default state
        /// has the flag off.
        /// </summary>
        private bool IsReadOnly(OdsDocument document)
        {
            return GetDocumentState(document).IsReadOnly;
        }

        /// <summary>
        /// GetValue creates and stores the default state on first lookup, so later changes to Path,
        /// as made by SaveOdsDocument, persist for that instance.
        /// </summary>
        private DocumentState GetDocumentState(OdsDocument document) =>
            _documentState.GetValue(document, _ => new DocumentState(path: null, isReadOnly: false));

        private static OdsValueType? ParseValueType(string value)
        {
            // Input is trimmed and lower-cased with the invariant culture, so " Money " gives
            // Money. Blank or whitespace input maps to Default, while null skips every string case
            // and reaches the discard, which callers report as unknown.
            return value?.Trim().ToLowerInvariant() switch
            {
                "" or "any" or "default" => OdsValueType.Default,
                "text" => OdsValueType.Text,
                "number" => OdsValueType.Number,
                "money" => OdsValueType.Money,
                "url" => OdsValueType.Url,
                _ => null
            };
        }

        /// <summary>
        /// Same normalisation as ParseValueType; blank means All, and null is unknown.
        /// </summary>
        private static OdsCopyType? ParseCopyType(string value)
        {
            return value?.Trim().ToLowerInvariant() switch
            {
                "" or "all" => OdsCopyType.All,
                "values" => OdsCopyType.Values,
                "formulas" => OdsCopyType.Formulas,
                _ => null
            };
        }

        /// <summary>
        /// Same normalisation; blank means ByRows, and null is unknown.
        /// </summary>
        private static OdsSearchOrder? ParseSearchOrder(string value)
        {
            return value?.Trim().ToLowerInvariant() switch
            {
                "" or "byrows" => OdsSearchOrder.ByRows,
                "bycolumns" => OdsSearchOrder.ByColumns,
                _ => null
            };
        }

        /// <summary>
        /// Blank means Row. CellDown and CellRight are accepted as separate values, and InsertRange
        /// then handles them like Row and Column.
        /// </summary>
        private static OdsInsertMode? ParseInsertMode(string value)
        {
            return value?.Trim().ToLowerInvariant() switch
            {
                "" or "row" => OdsInsertMode.Row,
                "column" => OdsInsertMode.Column,
                "celldown" => OdsInsertMode.CellDown,
                "cellright" => OdsInsertMode.CellRight,
                _ => null
            };
        }

        /// <summary>
        /// Blank means Row. CellUp and CellLeft are accepted as separate values, and DeleteRange
        /// then handles them like Row and Column.
        /// </summary>
        private static OdsDeleteMode? ParseDeleteMode(string value)
        {
            return value?.Trim().ToLowerInvariant() switch
            {
                "" or "row" => OdsDeleteMode.Row,
                "column" => OdsDeleteMode.Column,
                "cellup" => OdsDeleteMode.CellUp,
                "cellleft" => OdsDeleteMode.CellLeft,
                _ => null
            };
        }

        /// <summary>
        /// Names the style auto followed by one more than the current style count, e.g. 3 existing
        /// styles give auto4, and adds it to the document's styles so cells can reference it by
        /// name.
        /// </summary>
        private OdsStyleDefinition CreateStyle(OdsDocument document, string backgroundColor = null, string border = null, string fontColor = null, string fontSize = null, string fontWeight = null, string fontStyle = null, string underline = null)
        {
            string name = $"auto{document.Styles.Count + 1}";
            var style = new OdsStyleDefinition(name, backgroundColor, border, fontColor, fontSize, fontWeight, fontStyle, underline, null, null, null, null);
            document.Styles.Add(style);
            return style;
        }

        /// <summary>
        /// Each blank part falls back to a default (0.5pt, solid, #000000), and the parts are
        /// joined by single spaces in the order thickness, line style, color.
        /// </summary>
        private static string BuildBorderValue(string thickness, string lineStyle, string color)
        {
            string resolvedThickness = string.IsNullOrWhiteSpace(thickness) ? "0.5pt" : thickness;
            string resolvedLineStyle = string.IsNullOrWhiteSpace(lineStyle) ? "solid" : lineStyle;
            string resolvedColor = string.IsNullOrWhiteSpace(color) ? "#000000" : color;
            return $"{resolvedThickness} {resolvedLineStyle} {resolvedColor}";
        }

        /// <summary>
        /// Scans every row of the sheet, not just the range's rows, for the longest value in each
        /// column. Rows too short to reach the column are skipped, and a cell with neither text nor
        /// number counts as length 0.
        /// </summary>
        private static void AutoFitColumns(OdsSheet sheet, int startColumn, int endColumn)
        {
            for (int column = startColumn; column <= endColumn; column++)
            {
                int maxLength = 0;
                foreach (var row in sheet.Rows)
                {
                    if (column >= row.Cells.Count) { continue; }
                    var cell = row.Cells[column];
                    string text = cell.TextValue ?? cell.NumberValue?.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    maxLength = Math.Max(maxLength, text?.Length ?? 0);
                }

                // 0.2 cm per character with at least one character, in the invariant culture, e.g.
                // 12 characters give "2.40cm"; an empty column still gets 0.20cm.
                var width = Math.Max(1, maxLength) * 0.2;
                var widthText = width.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "cm";
                sheet.SetColumnWidth(column, widthText);
            }
        }

        private static void AutoFitRows(OdsSheet sheet, int startRow, int endRow)
        {
            for (int row = startRow; row <= endRow; row++)
            {
                // Rows past the end of the sheet's row list are skipped.
                if (row >= sheet.Rows.Count) { continue; }
                // The longest value among the row's cells decides the height; an empty row still
                // gets 0.10cm from the one-character minimum.
                int maxLength = sheet.Rows[row].Cells
                    .Select(cell => cell.TextValue ?? cell.NumberValue?.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Select(text => text?.Length ?? 0)
                    .DefaultIfEmpty(0)
                    .Max();

                // 0.1 cm per character of the longest value in the row, in the invariant culture,
                // e.g. 30 characters give "3.00cm".
                var height = Math.Max(1, maxLength) * 0.1;
                var heightText = height.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "cm";
                sheet.SetRowHeight(row, heightText);
            }
        }

        private void Log(string message, OdsMessageLevel level)
        {
            // With a null logger, messages are dropped.
            _logger?.Invoke(message, level);
        }

        /// <summary>
        /// Holds internal per-document state for save-location tracking.
        /// The ConditionalWeakTable ensures entries are removed when documents are garbage-collected.
        /// </summary>
        private sealed class DocumentState
        {
            public DocumentState(string path, bool isReadOnly)
            {
                Path = path;
                IsReadOnly = isReadOnly;
            }

            /// <summary>
            /// Settable so SaveOdsDocument can record a new location; IsReadOnly, by contrast, is
            /// fixed when the state is created.
            /// </summary>
            public string Path { get; set; }
            public bool IsReadOnly { get; }
        }
    }
}
