/*
 * Generates JavaScript for a spreadsheet scripting API and converts between DataTable and JSON
 * arrays of rows. GetSheet emits code that defines a sheet variable, and CalculateRange's script
 * reads it, so the sheet code must come first. Text embedded in generated literals is escaped for
 * that literal's quote style. The conversions report failure as an "ERROR: " string or as null
 * instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;


namespace ZenmeNix
{
    public static class R7Helpers
    {
        
        /// <summary>
        /// Returns script that leaves the resolved address in a JS variable named range. "A1:C5" is
        /// kept as given; empty input becomes the whole used range; "B2" and "B2:**" extend to the
        /// used range's last column and row; "B2:*10" takes the last column at row 10; "B2:D*"
        /// takes column D at the last row. For a used range starting at column 2, row 3, four
        /// columns wide and ten rows tall, the end is column 5, row 12, so "B2" becomes "B2:E12".
        /// </summary>
        internal static string CalculateRange(string Range)
        {
            // Backslashes are escaped before single quotes so that the backslashes added for
            // quotes are not doubled; the value sits in a single-quoted JS literal.
            string safeRange = (Range ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // Each doubled quote here emits one double quote in the JavaScript; intToColumnName is
            // 1-based, so 28 yields "AB".
            string r7script = @"
//Start calculate range
function intToColumnName(num) {
    let result = '';
    while (num > 0) {
        num--; 
        const remainder = num % 26;
        result = String.fromCharCode(65 + remainder) + result;
        num = Math.floor(num / 26);
    } 
    return result;
}
let range = '" + safeRange + @"';
let rangeArr = range.split(':');
if(rangeArr.length == 2 && !rangeArr[1].includes('*'))
{}
else
{
    let UsedRange = sheet.GetUsedRange();
    let StartColumn = UsedRange.Col;
    let EndColumn = StartColumn + UsedRange.Cols.Count - 1;
    let StartRow = UsedRange.Row;
    let EndRow = StartRow + UsedRange.Rows.Count - 1;
        
    if(range.length === 0)
    {
        range = intToColumnName(StartColumn) + StartRow.toString();
        range += "":"";
        range += intToColumnName(EndColumn) + EndRow.toString();
    }
    else if(rangeArr.length == 1)
    {
        range += "":"";
        range += intToColumnName(EndColumn) + EndRow.toString();
    }
    else if (rangeArr[1].includes(""*""))
    {
        if (rangeArr[1] == ""**"")
        {
            range = rangeArr[0];
            range += "":"";
            range += intToColumnName(EndColumn) + EndRow.toString();
        }
        else if (rangeArr[1].startsWith(""*""))
        {
            rangeArr[1] = rangeArr[1].substring(1);
            range = rangeArr[0];
            range += "":"";
            range += intToColumnName(EndColumn) + rangeArr[1];   
        }
        else if (rangeArr[1].endsWith(""*""))
        {
            rangeArr[1] = rangeArr[1].substring(0, rangeArr[1].length - 1);
            range = rangeArr[0];
            range += "":"";
            range += rangeArr[1] + EndRow.toString();
        }
    }
}
//End calculate range
            ";
            return r7script;
            
        }

        /// <summary>
        /// Turns an HTML color such as "#FF8000" into "Api.CreateColorFromRGB(255, 128, 0)"; if
        /// foreColor cannot be parsed, defColor is used, and an unparsable defColor throws.
        /// </summary>
        internal static string CreateColorFromRGB(string foreColor, string defColor)
        {
            try
            {
                Color c;
                c = System.Drawing.ColorTranslator.FromHtml(foreColor);
                return string.Format("Api.CreateColorFromRGB({0}, {1}, {2})", c.R, c.G, c.B);
            }
            catch (Exception ex)
            {
                Color c = ColorTranslator.FromHtml(defColor);
                return string.Format("Api.CreateColorFromRGB({0}, {1}, {2})", c.R, c.G, c.B);
            }
          
        }

        /// <summary>
        /// Every value becomes its string form, so numbers are quoted and DBNull becomes an empty
        /// string: columns Name and Age with headers and one row ("Ann", 30) give
        /// [["Name","Age"],["Ann","30"]].
        /// </summary>
        internal static string DataTableToJson(DataTable table, bool insertHeaders)
        {
            try
            {

           
                var jsonArray = new JArray();
                if (insertHeaders)
                {
                    var list = new JArray();
                    foreach (DataColumn col in table.Columns)
                    {
                        list.Add(col.ColumnName??"");
                    }

                    jsonArray.Add(list);
                }
                foreach (DataRow row in table.Rows)
                {
                    var list = new JArray();
                    foreach (var name in row.ItemArray)
                    {
                        list.Add($"{name}");
                    }
                    jsonArray.Add(list);
                }
                return jsonArray.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                return "ERROR: "+ ex.toString();
            }
        }

        /// <summary>
        /// Integer text is a 1-based index shifted to 0-based, so "3" gives Api.GetSheet(2) and an
        /// all-digit name is never looked up by name; other text is escaped for a double-quoted
        /// literal.
        /// </summary>
        internal static string GetSheet(string worksheet)
        {

            if (int.TryParse(worksheet, out int index))
            {
                --index;
                string sheetcode = string.Format("let sheet = Api.GetSheet({0});", index);
                sheetcode += "if (sheet === null) { throw new Error('No Worksheet with this index or name was found.'); }";
                return sheetcode;

            }
            else
            {
                string safeName = (worksheet ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                string sheetcode = "let sheet = Api.GetSheet(\"" + safeName + "\");";
                sheetcode += "if (sheet === null) { throw new Error('No Worksheet with this index or name was found.'); }";
                return sheetcode;
            }

        }

        /// <summary>
        /// Each outer JSON element becomes a row and each of its items a string cell; any exception
        /// returns null.
        /// </summary>
        internal static DataTable JsonToDataTable(string jsonData , bool HasHeaders)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<List<dynamic>>(jsonData);
                DataTable table = new DataTable();

                int ri = 0;
                foreach (IEnumerable list in data)
                {
                    int ci = 0;
                    foreach (dynamic item in list)
                    {
                        // Adds string columns on demand, named Column plus the current count, so a
                        // longer row widens the table and shorter rows leave DBNull cells.
                        while (ci >= table.Columns.Count)
                        {
                            string colname = "Column" + table.Columns.Count;
                            while (table.Columns.Contains(colname))
                            {
                                colname += table.Columns.Count;
                            }
                            table.Columns.Add(colname, typeof(string));
                        }
                        // Adds rows up to index ri, so an empty inner array followed by a
                        // non-empty one becomes a blank row.
                        while (ri >= table.Rows.Count)
                        {
                            DataRow drow = table.NewRow();
                            table.Rows.Add(drow);
                        }
                
                        table.Rows[ri][ci] = $"{item}";
                        ci++;
                    }

                    ri++;
                }
                // The first row's values rename the columns, and then that row is removed; blank
                // values keep the default name, and a clash gets the column count appended:
                // headers "A", "A", "" over three columns give A, A3, Column2.
                if (HasHeaders && table.Rows.Count > 0)
                {
                    DataRow HeaderRow = table.Rows[0];
                    for (int x = 0; x < table.Columns.Count; x++)
                    {

                        object val = HeaderRow[x];
                        string name = $"{val}";
                        if (name.Trim().IsNotEmpty())
                        {
                            if (table.Columns[x].ColumnName != name)
                            {

                                while (table.Columns.Contains(name))
                                {
                                    name += table.Columns.Count;
                                }
                                table.Columns[x].ColumnName = name;

                            }
                        }

                    }
                    table.Rows.RemoveAt(0);
                }

                return table;
            }
            catch
            {
                return null;
            }
        }
    }
}
