/*
 * Finds and replaces text in OdsCell values. OdsSearchOptions holds the settings, OdsCellMatch
 * records where a hit was found, and OdsSearchHelper does the work. CellMatches renders a cell's
 * value as one or more strings and tests each, then optionally tests the formula.
 * TryReplaceCellValue rewrites string cells as text and, when allowed, number, boolean and date
 * cells by parsing the replacement. Matches normalizes only the candidate and compares the query
 * exactly as passed, so queries must already be normalized the same way, as NormalizeForComparison
 * does.
 */
namespace OdsToolkit.IO;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Controls how ODS cell searches behave.
/// </summary>
public sealed class OdsSearchOptions
{
    /// <summary>
    /// Gets or sets the string comparison used for case-insensitive matches.
    /// </summary>
    public StringComparison StringComparison { get; set; } = StringComparison.OrdinalIgnoreCase;

    /// <summary>
    /// When <see langword="true"/>, only cells whose displayed value exactly matches the search text are returned.
    /// </summary>
    public bool MatchWholeCell { get; set; }

    /// <summary>
    /// When <see langword="true"/>, normalized formula text is also searched.
    /// </summary>
    public bool IncludeFormulas { get; set; }

    /// <summary>
    /// When <see langword="true"/>, comparisons normalize line endings to LF before matching.
    /// </summary>
    public bool NormalizeLineEndings { get; set; } = true;

    /// <summary>
    /// When <see langword="true"/>, leading and trailing whitespace is ignored for matching.
    /// </summary>
    public bool TrimWhitespace { get; set; }

    /// <summary>
    /// Culture used for numeric and date formatting/parsing. Defaults to invariant.
    /// </summary>
    public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;

    /// <summary>
    /// When <see langword="true"/>, searches also use <see cref="CultureInfo.InvariantCulture"/> as a fallback for numeric and date values.
    /// </summary>
    public bool IncludeInvariantFallback { get; set; } = true;

    /// <summary>
    /// Format string used to render date cells for matching. Defaults to ODS-style <c>yyyy-MM-dd</c>.
    /// </summary>
    public string DateFormat { get; set; } = "yyyy-MM-dd";

    /// <summary>
    /// When <see langword="true"/>, matching non-string cells can be updated with typed writes.
    /// </summary>
    public bool ReplaceNonStringCells { get; set; }
}

/// <summary>
/// Represents a cell found during a search operation.
/// </summary>
public sealed class OdsCellMatch
{
    /// <summary>
    /// Stores the values as given, with no checks on the name or the indexes.
    /// </summary>
    public OdsCellMatch(string sheetName, int rowIndex, int columnIndex, OdsCell cell)
    {
        SheetName = sheetName;
        RowIndex = rowIndex;
        ColumnIndex = columnIndex;
        Cell = cell;
    }

    public string SheetName { get; }

    public int RowIndex { get; }

    public int ColumnIndex { get; }

    public OdsCell Cell { get; }
}

internal static class OdsSearchHelper
{
    /// <summary>
    /// Returns true on the first rendering that matches, so a float cell matches when either its
    /// culture text or its invariant text does. The formula is tried only after every value
    /// rendering fails, and only with IncludeFormulas set; types with no renderings can match
    /// through the formula alone.
    /// </summary>
    public static bool CellMatches(OdsCell cell, string normalizedQuery, OdsSearchOptions options)
    {
        foreach (var value in GetSearchableValues(cell, options))
        {
            if (Matches(value, normalizedQuery, options))
            {
                return true;
            }
        }

        if (options.IncludeFormulas && !string.IsNullOrEmpty(cell.Formula)
            && Matches(cell.Formula!, normalizedQuery, options))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the value was actually changed. String cells are replaced whatever
    /// ReplaceNonStringCells says. Other types need that flag, a match on their rendered value and
    /// a replacement that parses to their type; cell types not listed here are never changed.
    /// </summary>
    public static bool TryReplaceCellValue(OdsCell cell, string normalizedQuery, string normalizedReplacement, OdsSearchOptions options)
    {
        var changed = false;

        switch (cell.Type)
        {
            case OdsCellType.String:
                if (cell.TextValue is null)
                {
                    return false;
                }

                var replacedText = ReplaceInText(cell.TextValue, normalizedQuery, normalizedReplacement, options);
                // Ordinal comparison: a change in case alone counts as a change, but a replacement
                // that leaves the text identical does not.
                if (!string.Equals(replacedText, cell.TextValue, StringComparison.Ordinal))
                {
                    cell.TextValue = replacedText;
                    changed = true;
                }
                break;

            case OdsCellType.Float:
                // Matching tries both the culture and the invariant rendering even when
                // IncludeInvariantFallback is off, while parsing the replacement honours that flag
                // through TryParseNumber.
                if (cell.NumberValue is { } number && options.ReplaceNonStringCells
                    && (Matches(number.ToString(options.Culture), normalizedQuery, options)
                        || Matches(number.ToString(CultureInfo.InvariantCulture), normalizedQuery, options)))
                {
                    if (TryParseNumber(normalizedReplacement, options, out var parsed))
                    {
                        cell.NumberValue = parsed;
                        changed = true;
                    }
                }
                break;

            case OdsCellType.Boolean:
                if (cell.BooleanValue is { } boolValue && options.ReplaceNonStringCells)
                {
                    // bool.ToString gives "True" or "False", so under the default case-insensitive
                    // comparison a query "true" matches; bool.TryParse also accepts either case.
                    var stringified = boolValue.ToString();
                    if (Matches(stringified, normalizedQuery, options)
                        && Boolean.TryParse(normalizedReplacement, out var parsedBool))
                    {
                        cell.BooleanValue = parsedBool;
                        changed = true;
                    }
                }
                break;

            case OdsCellType.Date:
                if (cell.DateValue is { } dateValue && options.ReplaceNonStringCells)
                {
                    // Only the DateFormat rendering in options.Culture is tried here, not the
                    // invariant or round-trip forms that CellMatches also tests, so a date found
                    // by a search may not be replaced.
                    var formatted = dateValue.ToString(options.DateFormat, options.Culture);
                    if (Matches(formatted, normalizedQuery, options)
                        && TryParseDate(normalizedReplacement, options, out var parsedDate))
                    {
                        cell.DateValue = parsedDate;
                        changed = true;
                    }
                }
                break;
        }

        return changed;
    }

    /// <summary>
    /// Returns the original text when nothing matches. Otherwise the result is built from the
    /// line-ending-normalized source, so unmatched parts lose their CR characters too. Example with
    /// default options: "a\r\nb", query "b", replacement "c" gives "a\nc". With MatchWholeCell set,
    /// the whole text, including whitespace that TrimWhitespace ignored, becomes the replacement.
    /// </summary>
    public static string ReplaceInText(string text, string normalizedQuery, string normalizedReplacement, OdsSearchOptions options)
    {
        var normalizedSource = NormalizeForReplacement(text, options);
        if (!Matches(normalizedSource, normalizedQuery, options))
        {
            return text;
        }

        if (options.MatchWholeCell)
        {
            return normalizedReplacement;
        }

        return ReplaceAll(normalizedSource, normalizedQuery, normalizedReplacement, options.StringComparison);
    }

    /// <summary>
    /// Normalizes line endings first and then trims if TrimWhitespace is set, matching how
    /// candidates are prepared in Matches.
    /// </summary>
    public static string NormalizeForComparison(string value, OdsSearchOptions options)
    {
        var normalized = NormalizeLineEndings(value, options);
        return options.TrimWhitespace ? normalized.Trim() : normalized;
    }

    /// <summary>
    /// Does not trim, so the replacement keeps the source's leading and trailing whitespace.
    /// </summary>
    public static string NormalizeForReplacement(string value, OdsSearchOptions options)
        => NormalizeLineEndings(value, options);

    /// <summary>
    /// Replaces each non-overlapping occurrence from left to right under the given comparison.
    /// Example: "aaa" with query "aa" and replacement "b" gives "ba". An empty query returns the
    /// source, because IndexOf would find it at start on every pass and the loop would never
    /// advance.
    /// </summary>
    private static string ReplaceAll(string source, string query, string replacement, StringComparison comparison)
    {
        if (query.Length == 0)
        {
            return source;
        }

        var builder = new StringBuilder();
        var start = 0;
        int index;
        while ((index = source.IndexOf(query, start, comparison)) >= 0)
        {
            builder.Append(source, start, index - start).Append(replacement);
            start = index + query.Length;
        }

        return builder.Append(source, start, source.Length - start).ToString();
    }

    /// <summary>
    /// CRLF is replaced before a lone CR; the other order would turn each CRLF into two line feeds.
    /// </summary>
    private static string NormalizeLineEndings(string value, OdsSearchOptions options)
        => options.NormalizeLineEndings
            ? value.Replace("\r\n", "\n").Replace("\r", "\n")
            : value;

    /// <summary>
    /// In contains mode an empty query matches every candidate, because IndexOf finds an empty
    /// string at position 0.
    /// </summary>
    private static bool Matches(string candidate, string normalizedQuery, OdsSearchOptions options)
    {
        var comparand = NormalizeForComparison(candidate, options);
        return options.MatchWholeCell
            ? string.Equals(comparand, normalizedQuery, options.StringComparison)
            : comparand.IndexOf(normalizedQuery, options.StringComparison) >= 0;
    }

    /// <summary>
    /// Lazily yields the strings a cell is matched against: the text of a string cell, or an empty
    /// string when it is null; number text in the culture and optionally in invariant form; "True"
    /// or "False"; and for dates, DateFormat text in the culture, optionally in invariant form,
    /// plus the ISO 8601 round-trip "O" form. Other types and null values yield nothing.
    /// </summary>
    private static IEnumerable<string> GetSearchableValues(OdsCell cell, OdsSearchOptions options)
    {
        switch (cell.Type)
        {
            case OdsCellType.String:
                yield return cell.TextValue ?? string.Empty;
                break;

            case OdsCellType.Float:
                if (cell.NumberValue is { } number)
                {
                    yield return number.ToString(options.Culture);
                    // Skipped when the culture already is invariant, so the same string is not
                    // tested twice.
                    if (options.IncludeInvariantFallback && !Equals(options.Culture, CultureInfo.InvariantCulture))
                    {
                        yield return number.ToString(CultureInfo.InvariantCulture);
                    }
                }
                break;

            case OdsCellType.Boolean:
                if (cell.BooleanValue is { } boolean)
                {
                    yield return boolean.ToString();
                }
                break;

            case OdsCellType.Date:
                if (cell.DateValue is { } dateValue)
                {
                    yield return dateValue.ToString(options.DateFormat, options.Culture);
                    if (options.IncludeInvariantFallback && !Equals(options.Culture, CultureInfo.InvariantCulture))
                    {
                        yield return dateValue.ToString(options.DateFormat, CultureInfo.InvariantCulture);
                    }
                    yield return dateValue.ToString("O", CultureInfo.InvariantCulture);
                }
                break;
        }
    }

    /// <summary>
    /// NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding whitespace,
    /// but no group separators. Example: "1,5" parses to 1.5 in a culture whose decimal separator
    /// is a comma, and fails under the invariant culture.
    /// </summary>
    private static bool TryParseNumber(string text, OdsSearchOptions options, out double value)
    {
        if (double.TryParse(text, System.Globalization.NumberStyles.Float, options.Culture, out value))
        {
            return true;
        }

        return options.IncludeInvariantFallback
            && double.TryParse(text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Tries options.Culture first and falls back to the invariant culture only when
    /// IncludeInvariantFallback is set; false leaves value at its default.
    /// </summary>
    private static bool TryParseDate(string text, OdsSearchOptions options, out DateTime value)
    {
        if (DateTime.TryParse(text, options.Culture, DateTimeStyles.None, out value))
        {
            return true;
        }

        return options.IncludeInvariantFallback
            && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
    }
}
