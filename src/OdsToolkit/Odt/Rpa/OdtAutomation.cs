/*
 * Exposes an ODT text document to automation callers as operations that return result objects
 * instead of throwing. Most public methods run their body through Execute, ExecuteResult or
 * ExecuteWriteResult, which clear ErrorMessage, catch any exception and turn it into a failed
 * result while keeping its message in ErrorMessage. Documents come from OdtReader or are created
 * empty. They are changed in memory through Text, Paragraphs and Tables and written back with
 * OdtWriter. The file-level replace methods read, edit and write in a single call. Tables, rows,
 * columns and characters use 1-based numbers, and a page is either a table position or a
 * LogicalPageSize slice of Text, depending on the method.
 */
using OdsToolkit.Odt.Core;
using OdsToolkit.Odt.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace OdsToolkit.Odt.Rpa
{
    /// <summary>
    /// Holds no document state of its own. The only state shared between calls is ErrorMessage, so
    /// one instance reports the outcome of whichever call ran last.
    /// </summary>
    public sealed class OdtAutomation
    {
        /// <summary>
        /// Characters per logical page for the text-range methods: indexes 0 to 1799 are page 1 and
        /// 1800 to 3599 are page 2, so index 3600 gives 3600 / 1800 + 1 = 3.
        /// </summary>
        private const int LogicalPageSize = 1800;
        /// <summary>
        /// True when the most recent call failed. Every wrapped call and CreateOdtDocument reset
        /// ErrorMessage to empty first, so an older failure does not linger.
        /// </summary>
        public bool IsError => ErrorMessage.Length > 0;
        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Clears ErrorMessage directly because it does not go through the Execute wrappers.
        /// </summary>
        public OdtDocument CreateOdtDocument()
        {
            ErrorMessage = string.Empty;
            return new OdtDocument();
        }

        /// <summary>
        /// On a read failure, Execute has no failure shape for OdtDocument and returns null, so
        /// callers must check IsError or null. readOnly only sets the flag that ExecuteWriteResult
        /// checks before every editing method.
        /// </summary>
        public OdtDocument OpenOdtDocument(string filePath, bool readOnly = false) => Execute(() =>
        {
            var document = OdtReader.Read(filePath);
            document.IsReadOnly = readOnly;
            return document;
        });

        /// <summary>
        /// Goes through the write wrapper, so a document opened read-only cannot be saved, even to
        /// another path.
        /// </summary>
        public OdtAutomationResult SaveOdtDocument(OdtDocument document, string filePath) => ExecuteWriteResult(document, () =>
        {
            OdtWriter.Write(filePath, document);
            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// This method and PrintOdtDocument only reset ErrorMessage and return success; the
        /// document is not touched.
        /// </summary>
        public OdtAutomationResult CloseOdtDocument(OdtDocument document) => ExecuteResult(OdtAutomationResult.Ok);

        public OdtAutomationResult PrintOdtDocument(OdtDocument document) => ExecuteResult(OdtAutomationResult.Ok);

        public OdtTextResult GetTextOdtDocument(OdtDocument document) => Execute(() => new OdtTextResult { Result = OdtAutomationResult.Ok(), Text = document.Text });

        /// <summary>
        /// Rebuilds Paragraphs by splitting on each carriage-return and line-feed character.
        /// Because empty pieces are dropped, "a", CR LF CR LF, "b" yields the two paragraphs "a"
        /// and "b", and the blank line survives only in Text. A null text becomes empty and clears
        /// all paragraphs.
        /// </summary>
        public OdtAutomationResult SetTextOdtDocument(OdtDocument document, string text) => ExecuteWriteResult(document, () =>
        {
            document.Text = text ?? string.Empty;
            document.Paragraphs.Clear();
            foreach (var paragraph in document.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                document.Paragraphs.Add(new OdtParagraph { Text = paragraph });
            }

            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// fontStyle is matched by substring, so "Bold Italic" sets both flags, while null or blank
        /// leaves all three false.
        /// </summary>
        public OdtAutomationResult AddParagraphOdtDocument(OdtDocument document, string text, string? font = null, double? fontSize = null, string? fontStyle = null, string? fontColor = null, string? backgroundColor = null) => ExecuteWriteResult(document, () =>
        {
            document.Paragraphs.Add(new OdtParagraph
            {
                Text = text,
                Font = new Styles.OdtFontStyle
                {
                    FontName = font,
                    FontSize = fontSize,
                    Bold = ContainsStyle(fontStyle, "bold"),
                    Italic = ContainsStyle(fontStyle, "italic"),
                    Underline = ContainsStyle(fontStyle, "underline"),
                    FontColor = fontColor
                },
                BackgroundColor = backgroundColor
            });

            // Keeps Text equal to the paragraphs joined by Environment.NewLine: the first
            // paragraph added to an empty Text gets no leading separator.
            if (document.Text.Length > 0)
                document.Text += Environment.NewLine;

            document.Text += text;
            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Applies an ordinal String.Replace to Text and to each paragraph separately. An empty or
        /// null searchText makes Replace throw, which comes back as a failed result.
        /// </summary>
        public OdtAutomationResult ReplaceTextOdtDocument(OdtDocument document, string searchText, string newText) => ExecuteWriteResult(document, () =>
        {
            document.Text = document.Text.Replace(searchText, newText);
            foreach (var paragraph in document.Paragraphs)
            {
                paragraph.Text = paragraph.Text.Replace(searchText, newText);
            }

            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Applies the pairs in the order the dictionary enumerates them, each on the output of the
        /// one before: with a→b then b→c, "a" ends as "c". Only Text is rewritten here; Paragraphs
        /// keep their text.
        /// </summary>
        public OdtAutomationResult FullReplaceTextOdtDocument(OdtDocument document, IDictionary<string, string> dictionary) => ExecuteWriteResult(document, () =>
        {
            foreach (var pair in dictionary)
            {
                document.Text = document.Text.Replace(pair.Key, pair.Value);
            }

            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Counts before replacing, using the same ordinal, non-overlapping rule as Replace, so the
        /// count equals the number of substitutions. Read, edit and write all sit inside Execute,
        /// so a failure at any step yields a failed result with no count.
        /// </summary>
        public OdtReplaceInFileResult ReplaceTextInOdtFile(string inputFile, string outputFile, string searchText, string newText) => Execute(() =>
        {
            var doc = OdtReader.Read(inputFile);
            var count = CountOccurrences(doc.Text, searchText);
            doc.Text = doc.Text.Replace(searchText, newText);
            OdtWriter.Write(outputFile, doc);
            return new OdtReplaceInFileResult { Result = OdtAutomationResult.Ok(), ReplacementsCount = count };
        });

        /// <summary>
        /// Each key is counted against text already changed by earlier pairs, so a value that
        /// introduces a later key adds to the total: with x→yy then y→z on "x", the total is 1 + 2
        /// = 3. An empty key counts 0, but its Replace throws.
        /// </summary>
        public OdtReplaceInFileResult FullReplaceTextInOdtFile(string inputFile, string outputFile, IDictionary<string, string> dictionary) => Execute(() =>
        {
            var doc = OdtReader.Read(inputFile);
            var totalCount = 0;
            foreach (var pair in dictionary)
            {
                totalCount += CountOccurrences(doc.Text, pair.Key);
                doc.Text = doc.Text.Replace(pair.Key, pair.Value);
            }

            OdtWriter.Write(outputFile, doc);
            return new OdtReplaceInFileResult { Result = OdtAutomationResult.Ok(), ReplacementsCount = totalCount };
        });

        /// <summary>
        /// Page numbers here are table positions: pages 2 to 3 of five tables return tables 2 and
        /// 3. With no bounds, every table is returned. Each table is copied into a new DataTable of
        /// strings.
        /// </summary>
        public OdtTablesResult GetTablesOdtDocument(OdtDocument document, int? startPageIndex = null, int? endPageIndex = null) => Execute(() =>
        {
            var tables = EnumerateTablesByPageRange(document, startPageIndex, endPageIndex).Select(ToDataTable).ToList();
            return new OdtTablesResult { Result = OdtAutomationResult.Ok(), Tables = tables };
        });

        /// <summary>
        /// Without bounds, all tables are replaced by the given ones. With bounds, the default end
        /// counts existing plus new tables: for five tables, pages 2 to 3 and one new table,
        /// insertionIndex is 1 and removeCount is min(5, 3) - 1 = 2, so tables 2 and 3 give way to
        /// the new one. A start past the last table removes nothing and appends.
        /// </summary>
        public OdtAutomationResult SetTablesOdtDocument(OdtDocument document, IEnumerable<DataTable> tables, int? startPageIndex = null, int? endPageIndex = null) => ExecuteWriteResult(document, () =>
        {
            // Materialised once, because the list is counted for the default end and then
            // enumerated again for the insert.
            var tableList = tables.ToList();
            if (startPageIndex == null && endPageIndex == null)
            {
                document.Tables.Clear();
                foreach (var table in tableList)
                    document.Tables.Add(FromDataTable(table));
                return OdtAutomationResult.Ok();
            }

            var (page, pageEnd) = ResolvePageRange(startPageIndex, endPageIndex, document.Tables.Count + tableList.Count);
            var insertionIndex = Math.Min(page - 1, document.Tables.Count);
            var removeCount = Math.Max(0, Math.Min(document.Tables.Count, pageEnd) - insertionIndex);
            if (removeCount > 0)
            {
                document.Tables.RemoveRange(insertionIndex, removeCount);
            }

            document.Tables.InsertRange(insertionIndex, tableList.Select(FromDataTable));
            return OdtAutomationResult.Ok();
        });

        public OdtTableResult GetOneTableOdtDocument(OdtDocument document, int tableIndex, int? startPageIndex = null, int? endPageIndex = null) => Execute(() =>
        {
            // The bounds act only as a guard: the table must lie within them, yet it is still
            // fetched by its own 1-based number.
            EnsurePageIncludesTable(tableIndex, document.Tables.Count, startPageIndex, endPageIndex);
            var table = GetTable(document, tableIndex);
            return new OdtTableResult { Result = OdtAutomationResult.Ok(), Table = ToDataTable(table) };
        });

        /// <summary>
        /// Unlike the getter, a table number past the end creates empty tables up to it. Only the
        /// rows are replaced, so the same OdtTable object stays in Tables.
        /// </summary>
        public OdtAutomationResult SetOneTableOdtDocument(OdtDocument document, int tableIndex, DataTable table, int? startPageIndex = null, int? endPageIndex = null) => ExecuteWriteResult(document, () =>
        {
            EnsurePageIncludesTable(tableIndex, document.Tables.Count, startPageIndex, endPageIndex);
            var target = EnsureTable(document, tableIndex);
            target.Rows.Clear();
            foreach (var row in FromDataTable(table).Rows)
            {
                target.Rows.Add(row);
            }

            return OdtAutomationResult.Ok();
        });

        public OdtAutomationResult InsertOdtDataTable(OdtDocument document, DataTable insertedTable, int tableIndex, bool replaceText = false, bool skipHeader = false, int skipInsertedRows = 0, int skipDocumentRows = 0, int? tableNumber = null) => ExecuteWriteResult(document, () =>
        {
            // tableNumber, when given, wins over tableIndex, and the result carries the table
            // the rows went into.
            var resolvedTableIndex = tableNumber ?? tableIndex;
            var target = EnsureTable(document, resolvedTableIndex);
            // Both skips count data rows of insertedTable. skipInsertedRows 2 with skipHeader
            // gives startFrom 3, so copying starts at the fourth row.
            var startFrom = Math.Max(0, skipInsertedRows) + (skipHeader ? 1 : 0);
            var rows = insertedTable.AsEnumerable().Skip(startFrom).ToList();
            // Clamped to the current row count, so skipDocumentRows 10 on a four-row table appends
            // after row 4.
            var insertAt = Math.Min(Math.Max(0, skipDocumentRows), target.Rows.Count);

            // Drops every row from insertAt to the end before inserting, so only the first
            // skipDocumentRows rows are kept.
            if (replaceText)
            {
                while (target.Rows.Count > insertAt)
                {
                    target.Rows.RemoveAt(insertAt);
                }
            }

            foreach (var dataRow in rows)
            {
                var tableRow = new OdtTableRow();
                foreach (var item in dataRow.ItemArray)
                {
                    tableRow.Cells.Add(new OdtTableCell { Text = item?.ToString() ?? string.Empty });
                }

                // The post-increment places inserted rows one after another, in source order.
                target.Rows.Insert(insertAt++, tableRow);
            }

            return OdtAutomationResult.Ok(resolvedTableIndex);
        });

        /// <summary>
        /// Checks only the destination, so copying out of a read-only source is allowed. The round
        /// trip through ToDataTable and FromDataTable builds a detached copy with cell text only
        /// and short rows padded with empty cells. The copy is appended as the last table.
        /// </summary>
        public OdtAutomationResult CopyTableOdtDocument(OdtDocument sourceDocument, int tableNumber, OdtDocument destinationDocument) => ExecuteResult(() =>
        {
            EnsureWritable(destinationDocument);
            var source = GetTable(sourceDocument, tableNumber);
            destinationDocument.Tables.Add(FromDataTable(ToDataTable(source)));
            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Positions are 1-based, and newIndex, when given, replaces beforeIndex; 0 or a negative
        /// number acts as 1. A new row gets as many empty cells as the widest row. A new column
        /// puts one empty cell into every row, clamped per row, so shorter rows receive it at their
        /// end.
        /// </summary>
        public OdtAutomationResult InsertOdtTableRange(OdtDocument document, int tableNumber, string operationType, int beforeIndex, string alignment = "Row", int? newIndex = null) => ExecuteWriteResult(document, () =>
        {
            var table = GetTable(document, tableNumber);
            var zeroIndex = Math.Max(0, (newIndex ?? beforeIndex) - 1);
            var rangeType = ResolveRangeType(operationType, alignment);

            if (rangeType.Equals("Row", StringComparison.OrdinalIgnoreCase))
            {
                var row = new OdtTableRow();
                foreach (var _ in Enumerable.Range(0, GetMaxColumnCount(table)))
                {
                    row.Cells.Add(new OdtTableCell());
                }

                table.Rows.Insert(Math.Min(zeroIndex, table.Rows.Count), row);
            }
            else
            {
                foreach (var row in table.Rows)
                {
                    row.Cells.Insert(Math.Min(zeroIndex, row.Cells.Count), new OdtTableCell());
                }
            }

            return OdtAutomationResult.Ok();
        });

        public OdtAutomationResult DeleteOdtTableRange(OdtDocument document, int tableNumber, string operationType, int index, string alignment = "Row") => ExecuteWriteResult(document, () =>
        {
            var table = GetTable(document, tableNumber);
            // Same 1-based, clamped-to-first rule as insertion: index 0 and index 1 both remove
            // the first row or column.
            var zeroIndex = Math.Max(0, index - 1);
            var rangeType = ResolveRangeType(operationType, alignment);

            // A row position past the last row removes nothing, as a column position past the
            // end of every row does.
            if (rangeType.Equals("Row", StringComparison.OrdinalIgnoreCase))
            {
                if (table.Rows.Count > zeroIndex)
                    table.Rows.RemoveAt(zeroIndex);
                return OdtAutomationResult.Ok();
            }

            // Rows shorter than the position are skipped, so a ragged table loses only cells that
            // exist.
            foreach (var row in table.Rows.Where(row => row.Cells.Count > zeroIndex))
            {
                row.Cells.RemoveAt(zeroIndex);
            }

            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// GetCell grows tables, rows and cells as needed to reach the position. clearContent
        /// clears text only; any earlier image is overwritten either way.
        /// </summary>
        public OdtAutomationResult InsertOdtImageCell(OdtDocument document, int tableNumber, int row, int column, bool clearContent, string image, int width, int height) => ExecuteWriteResult(document, () =>
        {
            var cell = GetCell(document, tableNumber, row, column);
            if (clearContent) cell.Text = string.Empty;
            cell.Image = new OdtImage { Content = image, Width = width, Height = height };
            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Text is appended to the cell's current text unless clearContent empties it first. Font
        /// name and size change only when given.
        /// </summary>
        public OdtAutomationResult InsertOdtTextCell(OdtDocument document, int tableNumber, int row, int column, bool clearContent, string text, string? font = null, double? fontSize = null) => ExecuteWriteResult(document, () =>
        {
            var cell = GetCell(document, tableNumber, row, column);
            if (clearContent) cell.Text = string.Empty;
            cell.Text += text;
            if (font is not null) cell.Font.FontName = font;
            if (fontSize.HasValue) cell.Font.FontSize = fontSize;
            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Name and size change only when given, but the three flags are always written, so a call
        /// without bold turns existing bold off.
        /// </summary>
        public OdtAutomationResult SetOdtFontCell(OdtDocument document, int tableNumber, int row, int column, string? fontName = null, double? fontSize = null, bool bold = false, bool italic = false, bool underline = false) => ExecuteWriteResult(document, () =>
        {
            var cell = GetCell(document, tableNumber, row, column);
            if (fontName is not null) cell.Font.FontName = fontName;
            if (fontSize.HasValue) cell.Font.FontSize = fontSize;
            cell.Font.Bold = bold;
            cell.Font.Italic = italic;
            cell.Font.Underline = underline;
            return OdtAutomationResult.Ok();
        });

        /// <summary>
        /// Returns each non-overlapping ordinal match whose start lies between the character
        /// bounds, as 1-based inclusive positions. For example, "abc" at index 1799 gives page 1
        /// and range 1800 to 1802. A match starting before end counts even if it runs past end.
        /// </summary>
        public OdtRangesResult SearchRangesOdtDocument(OdtDocument document, string text, int? startPageIndex = null, int? endPageIndex = null, int? startCharIndex = null, int? endCharIndex = null) => Execute(() =>
        {
            var ranges = new List<OdtRangeRef>();
            var fullText = document.Text;
            var start = Math.Max(0, startCharIndex ?? 0);
            var end = Math.Min(fullText.Length, endCharIndex ?? fullText.Length);
            // A start past the end of Text throws in IndexOf, and the exception is returned as a
            // failed result. An empty text would match at every position without moving forward,
            // so it finds nothing, as in CountOccurrences.
            var index = text == string.Empty ? -1 : fullText.IndexOf(text, start, StringComparison.Ordinal);
            while (index >= 0 && index < end)
            {
                var page = index / LogicalPageSize + 1;
                // Page bounds filter matches but do not stop the scan, so the search still runs to
                // the character end.
                var inPageRange = (!startPageIndex.HasValue || page >= startPageIndex.Value)
                    && (!endPageIndex.HasValue || page <= endPageIndex.Value);

                if (inPageRange)
                {
                    ranges.Add(new OdtRangeRef(page, index + 1, index + text.Length, text));
                }

                // Resumes after the whole match, so "aa" in "aaaa" is found twice, not three
                // times.
                index = fullText.IndexOf(text, index + text.Length, StringComparison.Ordinal);
            }

            return new OdtRangesResult { Result = OdtAutomationResult.Ok(), Ranges = ranges };
        });

        /// <summary>
        /// Character bounds are 1-based and inclusive: 1801 to 1805 gives zeroBased 1800, length 5
        /// and page 2. An end before the start, or a start past the text, gives an empty fragment.
        /// The page comes from the start alone.
        /// </summary>
        public OdtSelectRangeResult SelectRangeOdtDocument(OdtDocument document, int startPageIndex, int endPageIndex, int startCharIndex, int endCharIndex) => Execute(() =>
        {
            var zeroBased = Math.Max(0, startCharIndex - 1);
            var length = Math.Max(0, endCharIndex - startCharIndex + 1);
            var fragment = zeroBased >= document.Text.Length ? string.Empty : document.Text.Substring(zeroBased, Math.Min(length, document.Text.Length - zeroBased));
            return new OdtSelectRangeResult
            {
                Result = OdtAutomationResult.Ok(),
                Fragment = fragment,
                PageNumber = zeroBased / LogicalPageSize + 1
            };
        });

        /// <summary>
        /// Picks the failure value by T's simple name, so a result type must appear in the switch
        /// to get a failed Result. For any other T, such as OdtDocument, the value is default,
        /// which is null for reference types.
        /// </summary>
        private T Execute<T>(Func<T> func)
        {
            ErrorMessage = string.Empty;
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return typeof(T).Name switch
                {
                    nameof(OdtTextResult) => (T)(object)new OdtTextResult { Result = OdtAutomationResult.Fail(ex.Message) },
                    nameof(OdtTablesResult) => (T)(object)new OdtTablesResult { Result = OdtAutomationResult.Fail(ex.Message) },
                    nameof(OdtTableResult) => (T)(object)new OdtTableResult { Result = OdtAutomationResult.Fail(ex.Message) },
                    nameof(OdtReplaceInFileResult) => (T)(object)new OdtReplaceInFileResult { Result = OdtAutomationResult.Fail(ex.Message) },
                    nameof(OdtRangesResult) => (T)(object)new OdtRangesResult { Result = OdtAutomationResult.Fail(ex.Message) },
                    nameof(OdtSelectRangeResult) => (T)(object)new OdtSelectRangeResult { Result = OdtAutomationResult.Fail(ex.Message) },
                    _ => default!
                };
            }
        }

        /// <summary>
        /// Shared catch for methods returning OdtAutomationResult; the message goes both into
        /// ErrorMessage and into the failed result.
        /// </summary>
        private OdtAutomationResult ExecuteResult(Func<OdtAutomationResult> func)
        {
            ErrorMessage = string.Empty;
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return OdtAutomationResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Checks IsReadOnly inside the try, so a read-only document yields a failed result instead
        /// of an exception, and the body never runs.
        /// </summary>
        private OdtAutomationResult ExecuteWriteResult(OdtDocument document, Func<OdtAutomationResult> func) => ExecuteResult(() =>
        {
            EnsureWritable(document);
            return func();
        });

        private static void EnsureWritable(OdtDocument document)
        {
            if (document.IsReadOnly)
            {
                throw new InvalidOperationException("The document was opened in read-only mode.");
            }
        }

        /// <summary>
        /// Takes a 1-based number and throws for 0, negatives or anything past the last table; it
        /// never creates a table.
        /// </summary>
        private static OdtTable GetTable(OdtDocument document, int index)
        {
            var zeroBased = index - 1;
            if (zeroBased < 0 || zeroBased >= document.Tables.Count)
            {
                throw new InvalidOperationException($"Table index {index} is out of range.");
            }

            return document.Tables[zeroBased];
        }

        /// <summary>
        /// Pads Tables with empty tables until the 1-based index exists: index 3 on a one-table
        /// document adds two. Zero or a negative index throws.
        /// </summary>
        private static OdtTable EnsureTable(OdtDocument document, int index)
        {
            if (index <= 0)
            {
                throw new InvalidOperationException("Table index must be greater than zero.");
            }

            while (document.Tables.Count < index)
            {
                document.Tables.Add(new OdtTable());
            }

            return document.Tables[index - 1];
        }

        /// <summary>
        /// Applies the same growth rule down to the cell. Row 4, column 2 of an empty table leaves
        /// rows 1 to 3 with no cells and gives row 4 two cells.
        /// </summary>
        private static OdtTableCell GetCell(OdtDocument document, int tableNumber, int row, int column)
        {
            if (row <= 0 || column <= 0)
            {
                throw new InvalidOperationException("Row and column indexes must be greater than zero.");
            }

            var table = EnsureTable(document, tableNumber);
            while (table.Rows.Count < row)
                table.Rows.Add(new OdtTableRow());

            var tableRow = table.Rows[row - 1];
            while (tableRow.Cells.Count < column)
                tableRow.Cells.Add(new OdtTableCell());

            return tableRow.Cells[column - 1];
        }

        /// <summary>
        /// Builds string columns named Column1 to ColumnN, where N is the widest row, and pads
        /// shorter rows with empty strings. Only cell text is copied. A table with no rows gives a
        /// DataTable with no columns.
        /// </summary>
        private static DataTable ToDataTable(OdtTable table)
        {
            var result = new DataTable();
            var maxColumns = table.Rows.Select(r => r.Cells.Count).DefaultIfEmpty(0).Max();
            for (var i = 0; i < maxColumns; i++)
                result.Columns.Add($"Column{i + 1}");

            foreach (var row in table.Rows)
            {
                var values = row.Cells.Select(c => (object)c.Text).ToArray();
                result.Rows.Add(values.Concat(Enumerable.Repeat<object>(string.Empty, Math.Max(0, maxColumns - values.Length))).ToArray());
            }

            return result;
        }

        /// <summary>
        /// Column names are ignored. Each DataRow becomes one row with one cell per item, and null
        /// items become empty text.
        /// </summary>
        private static OdtTable FromDataTable(DataTable table)
        {
            var target = new OdtTable();
            foreach (DataRow row in table.Rows)
            {
                var tableRow = new OdtTableRow();
                foreach (var item in row.ItemArray)
                {
                    tableRow.Cells.Add(new OdtTableCell { Text = item?.ToString() ?? string.Empty });
                }

                target.Rows.Add(tableRow);
            }

            return target;
        }

        /// <summary>
        /// A substring test, so "boldface" also counts as bold.
        /// </summary>
        private static bool ContainsStyle(string? style, string keyword) => !string.IsNullOrWhiteSpace(style) && style.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// A valid alignment (Row or Column, in any case) wins; otherwise operationType is tried,
        /// and otherwise the result is Row. Because alignment defaults to "Row", operationType
        /// matters only when alignment holds something else. The string is returned as given, so
        /// callers compare it case-insensitively.
        /// </summary>
        private static string ResolveRangeType(string operationType, string alignment)
        {
            if (alignment.Equals("Row", StringComparison.OrdinalIgnoreCase) || alignment.Equals("Column", StringComparison.OrdinalIgnoreCase))
                return alignment;

            if (operationType.Equals("Row", StringComparison.OrdinalIgnoreCase) || operationType.Equals("Column", StringComparison.OrdinalIgnoreCase))
                return operationType;

            return "Row";
        }

        /// <summary>
        /// Gives zero for a table with no rows because of DefaultIfEmpty; Max alone would throw.
        /// </summary>
        private static int GetMaxColumnCount(OdtTable table) => table.Rows.Select(r => r.Cells.Count).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Start is at least 1 and end is at least start: (null, null, 5) gives 1 to 5, and (4, 2)
        /// gives 4 to 4.
        /// </summary>
        private static (int start, int end) ResolvePageRange(int? startPageIndex, int? endPageIndex, int defaultEnd)
        {
            var start = Math.Max(1, startPageIndex ?? 1);
            var end = Math.Max(start, endPageIndex ?? defaultEnd);
            return (start, end);
        }

        private static IEnumerable<OdtTable> EnumerateTablesByPageRange(OdtDocument document, int? startPageIndex, int? endPageIndex)
        {
            var (page, pageEnd) = ResolvePageRange(startPageIndex, endPageIndex, document.Tables.Count);
            return document.Tables.Select((table, index) => new { table, page = index + 1 })
                .Where(x => x.page >= page && x.page <= pageEnd)
                .Select(x => x.table);
        }

        /// <summary>
        /// Does nothing when both bounds are null. Otherwise the default end is the table count, at
        /// least 1: with three tables, bounds (2, null) accept tables 2 and 3 and reject 1.
        /// </summary>
        private static void EnsurePageIncludesTable(int tableIndex, int tableCount, int? startPageIndex, int? endPageIndex)
        {
            if (startPageIndex == null && endPageIndex == null)
                return;

            var (page, pageEnd) = ResolvePageRange(startPageIndex, endPageIndex, Math.Max(1, tableCount));
            if (tableIndex < page || tableIndex > pageEnd)
            {
                throw new InvalidOperationException($"Table index {tableIndex} is out of requested page range {page}-{pageEnd}.");
            }
        }

        /// <summary>
        /// Counts non-overlapping ordinal matches, the same way String.Replace substitutes. A null
        /// or empty token counts 0.
        /// </summary>
        private static int CountOccurrences(string text, string token)
        {
            if (string.IsNullOrEmpty(token)) return 0;
            var count = 0;
            var idx = 0;
            while ((idx = text.IndexOf(token, idx, StringComparison.Ordinal)) >= 0)
            {
                count++;
                idx += token.Length;
            }

            return count;
        }
    }
}
