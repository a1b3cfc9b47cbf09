/*
 * Locates a fragment by page index and by start and end character index.
 */
namespace OdsToolkit.Odt.Core;

public readonly record struct OdtRangeRef(
	int PageIndex,
	int StartCharIndex,
	int EndCharIndex,
	string Fragment
);
