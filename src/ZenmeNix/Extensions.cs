/*
 * Lenient converters and small helpers: number and boolean parsing that returns 0 or -1 instead of
 * throwing, spreadsheet column letter conversion, exception text flattening, and a per-process
 * session number. ToColumnIndex is 1-based while ToColumnName is 0-based, and GetCellName bridges
 * the two by subtracting one. On Linux the session number comes from the process owner's name,
 * which is read from ps output.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenmeNix
{
    public static class Extensions
    {

         /// <summary>
         /// Commas become dots, so "1,5" parses as 1.5 in the invariant culture; null, empty or
         /// unparsable text gives 0.
         /// </summary>
         public static double ToDouble( string value)
        {
            if (value is null) value = "";
            value=value.Replace(',','.');
            return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }
        public static bool IsNotEmpty(this string  str) => !String.IsNullOrEmpty(str);

        public static bool IsEmpty(this string  str) => String.IsNullOrEmpty(str);


        public static int ToInt32(object value)
        {
            if(value == null) return -1;
            return ToInt32(value.ToString());
        }
        /// <summary>
        /// Maps "true" and "false" in any case to 1 and 0, and converts 0x hex through HexToDec;
        /// null or unparsable text gives -1, the same result as a literal "-1".
        /// </summary>
        public static   int ToInt32(this string value)
        {
            if(value==null) return -1;
            if (value.ToLower() == "false") value = "0";
            if (value.ToLower() == "true") value = "1";
            value = HexToDec(value);
            return int.TryParse(value.ToString(), out int i) ? i : -1;
        }

        /// <summary>
        /// Converts only a 0X prefix whose rest parses as int hex, so "0xff" gives "255" and
        /// "0xFFFFFFFF" gives "-1"; any other input comes back trimmed and uppercased.
        /// </summary>
        public static string HexToDec(string value)
        {
            value = value.ToUpper().Trim();
            if (!value.StartsWith("0X")) return value;
            return int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int result) ? result.ToString() : value;
        }

        private static char[] chars = new char[] {'A', 'B' , 'C' ,  'D' , 'E' ,  'F', 'G', 'H', 'I','J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q','R', 'S', 'T','U', 'V', 'W', 'X', 'Y', 'Z' };


        /// <summary>
        /// Reads the letters as base 26 with A=1, starting from the last letter: "AB" gives 2 +
        /// 1*26 = 28; letters are measured from 'A', so uppercase input is expected.
        /// </summary>
        public static  int ToColumnIndex(this string nameCol)
        {
            int pow = 1, index = 0;
            for (int i = nameCol.Length - 1; i >= 0; i--)
            {
                
                index += (nameCol[i] - 'A' + 1) * pow;
                pow *= 26;
            }
            return index;
        }
        public static string ToColumnName(this int index)
        {
            return ColumnName(index);
        }
        /// <summary>
        /// Takes a 0-based index and recurses on index/26 - 1 for the leading letters, so 25 gives
        /// "Z", 26 gives "AA" and 27 gives "AB".
        /// </summary>
        private static string ColumnName (int index)
        {
            int level = index / 26;
            if(level > 0)   return ColumnName(level - 1) + chars[index % 26];
                return chars[index % 26].ToString();
        }
        /// <summary>
        /// Fills in cell only when it is empty and col and row are both at least 1: row "5" with
        /// col "3" gives "C5".
        /// </summary>
        internal static  String GetCellName(string row , string col, string cell)
        {
            int irow = ToInt32(row);
            int icol = ToInt32(col)-1;
            if (IsEmpty(cell) && icol >= 0 && irow >=1)
            {

                cell = ToColumnName(icol) + irow;
            } 
            return cell;
        }
        public static string toString(this Exception ex)
        {

            string msg = ex.Message;
            if (ex.InnerException != null)
                msg += " : " + ex.InnerException.Message;
            if (ex.StackTrace != null)
                msg += " : " + ex.StackTrace;
            return msg;
        }

        /// <summary>
        /// On Windows returns the OS session id, on Linux the character-code sum of the owner's
        /// name, and 0 on any other platform.
        /// </summary>
        public static int GetProcSID(this Process proc)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return proc.SessionId;
            }else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                string proccreater = GetProcessOwner(proc.Id);
                int porcUId = GetProcSessionId(proccreater);
                return porcUId;
            }
            return 0;
        }

        /// <summary>
        /// Sums the low byte of each character: "ab" gives 97 + 98 = 195.
        /// </summary>
        private static int GetProcSessionId(string username)
        {
            string str = username;
            //to get the total ascii of the parameter
            int sum = 0;
            foreach (char chr in str)
            {
                sum = sum + (byte)chr;/*Converting Character to byte(Ascii code)*/
            }
            return sum;
        }

        /// <summary>
        /// Scans ps rows of pid, user and command for the matching pid and returns that row's user;
        /// on any exception or when no row matches, it falls back to the current user's name.
        /// </summary>
        private static string GetProcessOwner(int processId)
        {
            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "ps",
                    Arguments = $"-eo pid,user,comm",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(processStartInfo))
                {
                    if (process is null) return null;
                    // Reading all output before WaitForExit keeps ps from stalling on a full pipe.
                    string result = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    var lines = result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var line = lines?.Skip(1) // Skip the header row
                                  .FirstOrDefault(l =>
                                  {
                                      var fields = l.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                      return fields.Length >= 2 && int.TryParse(fields[0], out var pid) && pid == processId;
                                  });

                    if (line != null)
                    {
                        var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length >= 2)
                        {
                            return parts[1];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Environment.UserName; // Default to returning the username if we couldn't determine the owner
        }

    }
}
