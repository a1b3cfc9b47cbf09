/*
 * Drives the spreadsheet and text-document automation classes end to end and prints what each call
 * returned. Main checks for exactly one argument and makes the output folder. It then builds a
 * spreadsheet with two sheets and a styled header row, saves it, reopens it read-only, reads its
 * cells and a cell's colours back, and tries a write on that read-only copy. Next it builds a text
 * document with paragraphs and a table, saves it, writes a copy with a word replaced, and reads
 * that copy's text and tables. Last it writes a log file into the same folder and prints it.
 */
using System;
using System.Data;
using System.IO;
using MegaLogger;
using OdsToolkit.Odt.Rpa;
using OdsToolkit.Rpa;

namespace Example
{
    /// <summary>
    /// Calls the library the way an automation caller does and prints what each call gave back.
    /// The only argument is the folder the files go into.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe <output folder>");
                // Exit code 2 marks a wrong argument count; a run that reaches the end returns 0.
                return 2;
            }

            // GetFullPath resolves a relative argument against the current directory, so every
            // printed path is absolute; CreateDirectory leaves an existing folder as it is.
            var folder = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(folder);

            // Spreadsheet: a few cells, a second sheet and a font style, saved and opened again.
            var ods = new OdsAutomation((message, level) => Console.WriteLine($"  logger {level}: {message}"));
            var sheetDocument = ods.CreateOdsDocument("Prices");
            Print("SetOdsCellValue A1", ods.SetOdsCellValue(sheetDocument, cellName: "A1", value: "Item", valueType: "Text"));
            Print("SetOdsCellValue B1", ods.SetOdsCellValue(sheetDocument, cellName: "B1", value: "Price", valueType: "Text"));
            // Cells can be addressed by name or by row and column; the labels pair row 2, column 1
            // with A2, so both numbers count from 1.
            Print("SetOdsCellValue A2", ods.SetOdsCellValue(sheetDocument, row: 2, column: 1, value: "Apple", valueType: "Text"));
            Print("SetOdsCellValue B2", ods.SetOdsCellValue(sheetDocument, row: 2, column: 2, value: 2.5, valueType: "Number"));
            Print("SetOdsCellValue A3", ods.SetOdsCellValue(sheetDocument, row: 3, column: 1, value: "Pear", valueType: "Text"));
            Print("SetOdsCellValue B3", ods.SetOdsCellValue(sheetDocument, row: 3, column: 2, value: 3.456, valueType: "Money"));
            Print("AddWorksheet Notes", ods.AddWorksheet(sheetDocument, "Notes"));
            // The sheet name passed as the second argument sends this write to the "Notes" sheet
            // added just before; unlike the other writes, it passes no value type.
            Print("SetOdsCellValue Notes A1", ods.SetOdsCellValue(sheetDocument, "Notes", cellName: "A1", value: "Prices in EUR"));
            Print("SetRangeFontStyle A1:B1", ods.SetRangeFontStyle(sheetDocument, "A1:B1", fontColor: "#C00000", bold: true));
            var odsPath = Path.Combine(folder, "example.ods");
            Print("SaveOdsDocument " + odsPath, ods.SaveOdsDocument(sheetDocument, odsPath));

            // OpenOdsDocument gives null when it cannot open the file, and the reason is then read
            // from ErrorMessage.
            var reopened = ods.OpenOdsDocument(odsPath, isReadOnly: true);
            Console.WriteLine("OpenOdsDocument: " + (reopened == null ? "failed: " + ods.ErrorMessage : "sheets " + string.Join(", ", ods.GetWorksheetList(reopened).WorksheetNames)));
            var range = ods.GetRangeToDataTable(reopened, "");
            Print("GetRangeToDataTable \"\"", range.Result);
            // Each DataRow is printed on one line, with its values joined by " | ".
            foreach (DataRow row in range.Table.Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }

            var color = ods.GetCellColor(reopened, cellName: "A1");
            Print("GetCellColor A1", color.Result);
            // BackgroundColor can be null, and it is then printed as "none".
            Console.WriteLine($"  font colour {color.FontColor}, background {color.BackgroundColor ?? "none"}");
            // The copy was opened with isReadOnly: true, so this line prints what a write on a
            // read-only document returns.
            Print("SetOdsCellValue on the read-only copy", ods.SetOdsCellValue(reopened, cellName: "C1", value: "x"));

            // Text document: paragraphs and one table, saved, then a replacement in the file.
            var odt = new OdtAutomation();
            var textDocument = odt.CreateOdtDocument();
            Print("AddParagraphOdtDocument", odt.AddParagraphOdtDocument(textDocument, "Delivery note for ACME"));
            Print("AddParagraphOdtDocument", odt.AddParagraphOdtDocument(textDocument, "ACME receives two items.", fontStyle: "bold"));
            // Columns.Add with only a name makes string columns, so both "Item" and "Count" hold
            // text, and the counts are given as strings.
            var items = new DataTable();
            items.Columns.Add("Item");
            items.Columns.Add("Count");
            items.Rows.Add("Apple", "3");
            items.Rows.Add("Pear", "5");
            Print("InsertOdtDataTable", odt.InsertOdtDataTable(textDocument, items, 1));
            var odtPath = Path.Combine(folder, "example.odt");
            Print("SaveOdtDocument " + odtPath, odt.SaveOdtDocument(textDocument, odtPath));

            var replacedPath = Path.Combine(folder, "example-replaced.odt");
            // Works from file to file: it reads the saved odtPath, writes replacedPath, and
            // reports how many matches it found in ReplacementsCount.
            var replaced = odt.ReplaceTextInOdtFile(odtPath, replacedPath, "ACME", "Contoso");
            Print("ReplaceTextInOdtFile", replaced.Result);
            Console.WriteLine($"  replacements: {replaced.ReplacementsCount}");
            var replacedDocument = odt.OpenOdtDocument(replacedPath, readOnly: true);
            var text = odt.GetTextOdtDocument(replacedDocument);
            Print("GetTextOdtDocument", text.Result);
            // Every line break in the extracted text is followed by two spaces, so each line of
            // the text lines up under the two-space indent used elsewhere in the output.
            Console.WriteLine("  " + text.Text.Replace(Environment.NewLine, Environment.NewLine + "  "));
            var tables = odt.GetTablesOdtDocument(replacedDocument);
            // Reads the first row of the first table in the replaced copy, which here is the table
            // built from items above.
            Console.WriteLine($"  tables: {tables.Tables.Count}, first row: {string.Join(" | ", tables.Tables[0].Rows[0].ItemArray)}");

            // Log file in the same folder.
            var logger = Logger.InitializeFiles(folder, "example");
            logger.Information("Example finished: " + odsPath);
            // The path is built from the folder and the name "example" given to InitializeFiles,
            // plus ".log".
            var logPath = Path.Combine(folder, "example.log");
            Console.WriteLine("Logger.InitializeFiles: " + logPath);
            // Trim drops the trailing line break, so the log text prints as one indented block.
            Console.WriteLine("  " + File.ReadAllText(logPath).Trim());
            return 0;
        }

        /// <summary>
        /// There are two overloads because the spreadsheet and text results are separate types;
        /// both print "Ok" or the error text.
        /// </summary>
        private static void Print(string call, OdsAutomationResult result)
            => Console.WriteLine($"{call}: {(result.Success ? "Ok" : "failed: " + result.ErrorText)}");

        private static void Print(string call, OdtAutomationResult result)
            => Console.WriteLine($"{call}: {(result.Success ? "Ok" : "failed: " + result.ErrorText)}");
    }
}
