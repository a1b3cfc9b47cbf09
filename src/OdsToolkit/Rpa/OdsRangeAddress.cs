using System;

namespace OdsToolkit.Rpa
{
    /// <summary>
    /// Represents a spreadsheet range. Supports simple A1 or ranges with an optional trailing '*' wildcard
    /// that expands down to the end of the sheet.
    /// </summary>
    public sealed class OdsRangeAddress
    {
        public OdsRangeAddress(OdsCellAddress start, OdsCellAddress? end, bool hasWildcard)
        {
            Start = start;
            End = end;
            HasWildcard = hasWildcard;
        }

        public OdsCellAddress Start { get; }

        public OdsCellAddress? End { get; }

        public bool HasWildcard { get; }

        /// <summary>
        /// Parses a range like "A1:B10" or "C5:*".
        /// </summary>
        public static OdsRangeAddress Parse(string range)
        {
            if (string.IsNullOrWhiteSpace(range))
            {
                throw new ArgumentException("Range must not be null or whitespace.", nameof(range));
            }

            string trimmed = range.Trim();
            // Empty pieces are removed, so "A1:" reads as a single cell and "A1::B2" as A1 to B2;
            // pieces after the second are ignored.
            string[] parts = trimmed.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
            {
                throw new FormatException($"Unable to parse range '{range}'.");
            }

            for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();

            OdsCellAddress start = OdsCellAddress.Parse(parts[0]);

            if (parts.Length == 1)
            {
                // Single cell range.
                return new OdsRangeAddress(start, start, false);
            }

            // The wildcard has to be the whole second piece after trimming; "C*" reaches
            // OdsCellAddress.Parse instead.
            if (string.Equals(parts[1], "*", StringComparison.Ordinal))
            {
                // Trailing wildcard, resolves to end of sheet.
                return new OdsRangeAddress(start, null, true);
            }

            OdsCellAddress end = OdsCellAddress.Parse(parts[1]);

            return new OdsRangeAddress(start, end, false);
        }

        /// <summary>
        /// Resolves the range against an actual sheet, expanding wildcards if needed.
        /// </summary>
        public (OdsCellAddress Start, OdsCellAddress End) Resolve(OdsToolkit.IO.OdsSheet sheet)
        {
            // A range with a fixed end is returned without reading the sheet, so sheet may be null
            // in that case.
            if (!HasWildcard && End.HasValue)
            {
                return (Start, End.Value);
            }

            (int lastRow, int lastColumn) = sheet.GetSize();

            // A zero row or column count counts as an empty sheet, and the range shrinks to its
            // start cell.
            if (lastRow == 0 || lastColumn == 0)
            {
                // Empty sheet, degenerate to single cell.
                return (Start, Start);
            }

            // The wildcard end is the sheet's last used row and column, so the column extent also
            // comes from the sheet, not from Start; Start is not checked to lie before it.
            OdsCellAddress resolvedEnd = new OdsCellAddress(lastRow, lastColumn);

            return (Start, resolvedEnd);
        }
    }
}
