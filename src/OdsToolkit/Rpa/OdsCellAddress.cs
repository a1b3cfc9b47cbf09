/*
 * Converts between A1-style cell references and one-based row and column numbers. Parse splits a
 * reference into its letters and digits, turns the letters into a column number with
 * ColumnNameToIndex, and reads the digits as the row. ToA1 goes the other way through
 * IndexToColumnName. The struct is immutable and keeps no shared state.
 */
using System;
using System.Text;

namespace OdsToolkit.Rpa
{
    /// <summary>
    /// Represents a one-based spreadsheet cell address.
    /// </summary>
    public readonly struct OdsCellAddress
    {
        public OdsCellAddress(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }

        public int Column { get; }

        /// <summary>
        /// Parses cell references such as A1 or BD24.
        /// </summary>
        public static OdsCellAddress Parse(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentException("Address must not be null or whitespace.", nameof(address));
            }

            string trimmed = address.Trim();
            StringBuilder columnBuilder = new StringBuilder();
            StringBuilder rowBuilder = new StringBuilder();

            // Letters and digits are gathered wherever they appear and any other character is
            // dropped, so "A1" and "1A" both give row 1, column 1.
            foreach (char c in trimmed)
            {
                if (char.IsLetter(c))
                {
                    columnBuilder.Append(c);
                }
                else if (char.IsDigit(c))
                {
                    rowBuilder.Append(c);
                }
            }

            if (columnBuilder.Length == 0 || rowBuilder.Length == 0)
            {
                throw new FormatException($"Unable to parse cell address '{address}'.");
            }

            int column = ColumnNameToIndex(columnBuilder.ToString());
            // A digit run too large for an int makes int.Parse throw an OverflowException.
            int row = int.Parse(rowBuilder.ToString());

            return new OdsCellAddress(row, column);
        }

        /// <summary>
        /// Throws if Column is zero or less, which includes a default-constructed address.
        /// </summary>
        public string ToA1() => $"{IndexToColumnName(Column)}{Row}";

        public static int ColumnNameToIndex(string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException("Column name must not be null or whitespace.", nameof(columnName));
            }

            int result = 0;
            string value = columnName.Trim().ToUpperInvariant();

            foreach (char c in value)
            {
                // Characters outside A to Z are skipped rather than rejected.
                if (c < 'A' || c > 'Z')
                {
                    continue;
                }

                // Each letter is a digit from 1 to 26 in base 26. For "BD", B gives 2, then D
                // gives 2*26+4 = 56.
                result = result * 26 + (c - 'A' + 1);
            }

            return result;
        }

        public static string IndexToColumnName(int index)
        {
            if (index <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Column index must be greater than zero.");
            }

            StringBuilder builder = new StringBuilder();
            int current = index;

            while (current > 0)
            {
                // Subtracting one first is needed because these digits have no zero. For 56: 55%26
                // = 3 gives 'D' and 55/26 = 2; then 1%26 = 1 gives 'B', which yields "BD".
                current -= 1;
                builder.Insert(0, (char)('A' + current % 26));
                current /= 26;
            }

            return builder.ToString();
        }
    }
}
