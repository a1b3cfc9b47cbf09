/*
 * Holds an in-memory spreadsheet: a document owns an ordered list of sheets, and each sheet is a
 * list of rows of cells plus column widths, row heights and hidden flags stored only for indexes
 * that were set. Every sheet lookup by name uses an ordinal, case-insensitive comparison, and
 * InsertSheet and RenameSheet refuse a name that another sheet already has. Find and Replace visit
 * every sheet, row and cell in list order. They normalize the query once through OdsSearchHelper
 * and leave per-cell matching and rewriting to it. Each cell factory method sets one typed value,
 * or an embedded image or chart, on a new cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OdsToolkit.Styles;

namespace OdsToolkit.IO;

public sealed class OdsDocument
{	
	/// <summary>
	/// List order is the sheet order; sheets added to this list directly skip the name check that
	/// InsertSheet makes.
	/// </summary>
	public List<OdsSheet> Sheets { get; } = new();
	public List<OdsStyleDefinition> Styles { get; } = new();

	/// <summary>
	/// First throws InvalidOperationException when no name matches; if names repeat, the earliest
	/// sheet wins.
	/// </summary>
	public OdsSheet GetSheet( string name ) => Sheets.First( sheet => string.Equals( sheet.Name, name, StringComparison.OrdinalIgnoreCase ) );

	public void RenameSheet( string currentName, string newName )
	{
		if( string.IsNullOrWhiteSpace( currentName ) )
		{
			throw new ArgumentException( "Sheet name must not be null or whitespace.", nameof( currentName ) );
		}

		if( string.IsNullOrWhiteSpace( newName ) )
		{
			throw new ArgumentException( "New sheet name must not be null or whitespace.", nameof( newName ) );
		}

		var sheet = Sheets.FirstOrDefault( item => string.Equals( item.Name, currentName, StringComparison.OrdinalIgnoreCase ) );
		if( sheet is null )
		{
			throw new InvalidOperationException( $"Sheet '{currentName}' was not found." );
		}

		// The sheet being renamed is excluded, so changing only the case, as from "Data" to
		// "DATA", passes this check.
		if( Sheets.Any( item => !ReferenceEquals( item, sheet ) && string.Equals( item.Name, newName, StringComparison.OrdinalIgnoreCase ) ) )
		{
			throw new InvalidOperationException( $"Sheet '{newName}' already exists." );
		}

		// Rename changes the sheet object itself, so any reference already held to it sees the new
		// name.
		sheet.Rename( newName );
	}

	public void InsertSheet( int index, OdsSheet sheet )
	{
		if( sheet is null )
		{
			throw new ArgumentNullException( nameof( sheet ) );
		}

		// index may equal Count, which appends: with three sheets, index 3 puts the new sheet
		// last.
		if( index < 0 || index > Sheets.Count )
		{
			throw new ArgumentOutOfRangeException( nameof( index ), "Index must be within the sheet list bounds." );
		}

		// The name is checked before insertion, so a duplicate leaves the list unchanged.
		EnsureUniqueSheetName( sheet.Name );
		Sheets.Insert( index, sheet );
	}

	/// <summary>
	/// Returns false instead of throwing when no sheet matches; only the first match is removed.
	/// </summary>
	public bool RemoveSheet( string name )
	{
		if( string.IsNullOrWhiteSpace( name ) )
		{
			throw new ArgumentException( "Sheet name must not be null or whitespace.", nameof( name ) );
		}

		var index = GetSheetIndex( name );
		if( index < 0 )
		{
			return false;
		}

		Sheets.RemoveAt( index );
		return true;
	}

	public void MoveSheet( string name, int newIndex )
	{
		if( string.IsNullOrWhiteSpace( name ) )
		{
			throw new ArgumentException( "Sheet name must not be null or whitespace.", nameof( name ) );
		}

		// Unlike InsertSheet, newIndex must be below Count because it is the sheet's final
		// position after removal; with no sheets every index fails here, before the name is looked
		// up.
		if( newIndex < 0 || newIndex >= Sheets.Count )
		{
			throw new ArgumentOutOfRangeException( nameof( newIndex ), "Index must be within the sheet list bounds." );
		}

		var currentIndex = GetSheetIndex( name );
		if( currentIndex < 0 )
		{
			throw new InvalidOperationException( $"Sheet '{name}' was not found." );
		}

		if( currentIndex == newIndex )
		{
			return;
		}

		// Removing and then inserting makes newIndex the final position: moving A to 2 in A,B,C
		// gives B,C,A.
		var sheet = Sheets[ currentIndex ];
		Sheets.RemoveAt( currentIndex );
		Sheets.Insert( newIndex, sheet );
	}

	private int GetSheetIndex( string name ) => Sheets.FindIndex( sheet => string.Equals( sheet.Name, name, StringComparison.OrdinalIgnoreCase ) );

	private void EnsureUniqueSheetName( string name )
	{
		if( Sheets.Any( sheet => string.Equals( sheet.Name, name, StringComparison.OrdinalIgnoreCase ) ) )
		{
			throw new InvalidOperationException( $"Sheet '{name}' already exists." );
		}
	}

	/// <summary>
	/// Returns matches in sheet, row and cell order, with row and column indexes counted from zero
	/// in Rows and Cells; the list is empty when nothing matches.
	/// </summary>
	public IReadOnlyList<OdsCellMatch> Find( string query, OdsSearchOptions? options = null )
	{
		if( string.IsNullOrWhiteSpace( query ) )
		{
			throw new ArgumentException( "Search query must not be null or whitespace.", nameof( query ) );
		}
		options ??= new OdsSearchOptions();

		// The query is normalized once here and reused for every cell.
		var comparisonQuery = OdsSearchHelper.NormalizeForComparison( query, options );
		var matches = new List<OdsCellMatch>();

		foreach( var sheet in Sheets )
		{
			for( var rowIndex = 0; rowIndex < sheet.Rows.Count; rowIndex++ )
			{
				var row = sheet.Rows[ rowIndex ];
				for( var columnIndex = 0; columnIndex < row.Cells.Count; columnIndex++ )
				{
					var cell = row.Cells[ columnIndex ];
					if( OdsSearchHelper.CellMatches( cell, comparisonQuery, options ) )
					{
						matches.Add( new OdsCellMatch( sheet.Name, rowIndex, columnIndex, cell ) );
					}
				}
			}
		}

		return matches;
	}

	/// <summary>
	/// Returns the number of cells changed, not the number of occurrences: a cell whose value and
	/// formula both change counts once.
	/// </summary>
	public int Replace( string query, string replacement, OdsSearchOptions? options = null )
	{
		if( string.IsNullOrWhiteSpace( query ) )
		{
			throw new ArgumentException( "Search query must not be null or whitespace.", nameof( query ) );
		}
		options ??= new OdsSearchOptions();

		var comparisonQuery = OdsSearchHelper.NormalizeForComparison( query, options );
		var replacementValue = OdsSearchHelper.NormalizeForReplacement( replacement, options );
		var replacements = 0;

		foreach( var sheet in Sheets )
		{
			foreach( var row in sheet.Rows )
			{
				foreach( var cell in row.Cells )
				{
					var replaced = OdsSearchHelper.TryReplaceCellValue( cell, comparisonQuery, replacementValue, options );
					// Formulas are rewritten only when IncludeFormulas is set, and a change is
					// detected by an ordinal comparison of the old and new text.
					if( options.IncludeFormulas && !string.IsNullOrEmpty( cell.Formula ) )
					{
						var updatedFormula = OdsSearchHelper.ReplaceInText( cell.Formula!, comparisonQuery, replacementValue, options );
						if( !string.Equals( updatedFormula, cell.Formula, StringComparison.Ordinal ) )
						{
							cell.Formula = updatedFormula;
							replaced = true;
						}
					}

					if( replaced )
					{
						replacements++;
					}
				}
			}
		}

		return replacements;
	}
}

public sealed class OdsSheet
{
	/// <summary>
	/// Widths and heights are strings keyed by index; the getters return null for any index never
	/// set.
	/// </summary>
	private readonly Dictionary<int, string> _columnWidths = new();
	private readonly Dictionary<int, string> _rowHeights = new();
	private readonly HashSet<int> _hiddenColumns = new();
	private readonly HashSet<int> _hiddenRows = new();

	public string Name { get; private set; } = string.Empty;
	public List<OdsRow> Rows { get; } = new();
	internal IReadOnlyDictionary<int, string> ColumnWidths => _columnWidths;
	internal IReadOnlyDictionary<int, string> RowHeights => _rowHeights;
	public bool IsHidden { get; set; }
	/// <summary>
	/// These are mutable sets, so callers can add indexes without the negative-index check in
	/// SetRowHidden and SetColumnHidden.
	/// </summary>
	public ISet<int> HiddenRows => _hiddenRows;
	public ISet<int> HiddenColumns => _hiddenColumns;
	public int StartColumn => 0;
	/// <summary>
	/// Uses the first row only, while GetSize takes the widest row: rows of 3 and 5 cells give
	/// EndColumn 2 but 5 columns from GetSize. An empty sheet gives EndColumn 0 and EndRow -1.
	/// </summary>
	public int EndColumn => Rows.Count > 0 ? Rows[ 0 ].Cells.Count - 1 : 0;
	public int StartRow => 0;
	public int EndRow => Rows.Count - 1;

	/// <summary>
	/// Goes through Rename, so a null or whitespace name throws here as well.
	/// </summary>
	public OdsSheet( string name )
	{
		Rename( name );
	}

	public (int Rows, int Columns) GetSize()
	{
		var maxColumns = Rows.Count == 0 ? 0 : Rows.Max( row => row.Cells.Count );
		return ( Rows.Count, maxColumns );
	}

	/// <summary>
	/// Drops rows past the new count, pads or cuts kept rows to the column count, and fills new
	/// rows through cellFactory with each row and column index. For 2 rows of 3 cells, SetSize(3,
	/// 2) cuts both rows to 2 cells and adds a third row of 2 new cells. Widths, heights and hidden
	/// indexes beyond the new size stay as they are.
	/// </summary>
	public void SetSize( int rows, int columns, Func<int, int, OdsCell>? cellFactory = null )
	{
		if( rows < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( rows ), "Row count must be zero or greater." );
		}
		if( columns < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( columns ), "Column count must be zero or greater." );
		}
		// Without a factory, added cells are empty cells.
		cellFactory ??= ( _, _ ) => OdsCell.Empty();

		if( Rows.Count > rows )
		{
			Rows.RemoveRange( rows, Rows.Count - rows );
		}

		for( var rowIndex = 0; rowIndex < rows; rowIndex++ )
		{
			if( rowIndex >= Rows.Count )
			{
				var row = new OdsRow();
				for( var columnIndex = 0; columnIndex < columns; columnIndex++ )
				{
					row.Cells.Add( cellFactory( rowIndex, columnIndex ) );
				}

				Rows.Add( row );
				continue;
			}

			EnsureRowSize( Rows[ rowIndex ], rowIndex, columns, cellFactory );
		}
	}

	public void SetColumnWidth( int columnIndex, string width )
	{
		if( columnIndex < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( columnIndex ), "Column index must be zero or greater." );
		}

		if( string.IsNullOrWhiteSpace( width ) )
		{
			throw new ArgumentException( "Column width must not be null or whitespace.", nameof( width ) );
		}

		// Setting an index again replaces its width.
		_columnWidths[ columnIndex ] = width;
	}

	public void SetColumnHidden( int columnIndex, bool isHidden )
	{
		if( columnIndex < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( columnIndex ), "Column index must be zero or greater." );
		}

		// Because these are sets, hiding or showing the same index twice has no further effect.
		if( isHidden )
		{
			_hiddenColumns.Add( columnIndex );
		} else
		{
			_hiddenColumns.Remove( columnIndex );
		}
	}

	public string? GetColumnWidth( int columnIndex )
	{
		if( columnIndex < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( columnIndex ), "Column index must be zero or greater." );
		}

		return _columnWidths.TryGetValue( columnIndex, out var width ) ? width : null;
	}

	public void SetRowHeight( int rowIndex, string height )
	{
		if( rowIndex < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( rowIndex ), "Row index must be zero or greater." );
		}

		if( string.IsNullOrWhiteSpace( height ) )
		{
			throw new ArgumentException( "Row height must not be null or whitespace.", nameof( height ) );
		}

		_rowHeights[ rowIndex ] = height;
	}

	public void SetRowHidden( int rowIndex, bool isHidden )
	{
		if( rowIndex < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( rowIndex ), "Row index must be zero or greater." );
		}

		if( isHidden )
		{
			_hiddenRows.Add( rowIndex );
		} else
		{
			_hiddenRows.Remove( rowIndex );
		}
	}

	public string? GetRowHeight( int rowIndex )
	{
		if( rowIndex < 0 )
		{
			throw new ArgumentOutOfRangeException( nameof( rowIndex ), "Row index must be zero or greater." );
		}

		return _rowHeights.TryGetValue( rowIndex, out var height ) ? height : null;
	}
	public void Rename( string name )
	{
		if( string.IsNullOrWhiteSpace( name ) )
		{
			throw new ArgumentException( "Sheet name must not be null or whitespace.", nameof( name ) );
		}
		Name = name;
	}

	/// <summary>
	/// Either cuts the surplus cells and returns, or appends cells from the current count up to
	/// columns; a row already at that size is left untouched.
	/// </summary>
	private static void EnsureRowSize( OdsRow row, int rowIndex, int columns, Func<int, int, OdsCell> cellFactory )
	{
		if( row.Cells.Count > columns )
		{
			row.Cells.RemoveRange( columns, row.Cells.Count - columns );
			return;
		}
		for( var columnIndex = row.Cells.Count; columnIndex < columns; columnIndex++ )
		{
			row.Cells.Add( cellFactory( rowIndex, columnIndex ) );
		}
	}
}

public sealed class OdsRow
{
	public List<OdsCell> Cells { get; } = new();
}

public sealed class OdsCell
{
	/// <summary>
	/// Type tells which value property holds the content, and each factory sets only that property;
	/// image and chart cells keep Type Empty and hold their object in EmbeddedObject.
	/// </summary>
	public OdsCellType Type { get; set; }
	public string? TextValue { get; set; }
	public double? NumberValue { get; set; }
	public bool? BooleanValue { get; set; }
	public DateTime? DateValue { get; set; }
	public string? Formula { get; set; }
	public string? StyleName { get; set; }
	public string? Hyperlink { get; set; }
	public OdsEmbeddedObject? EmbeddedObject { get; set; }

	public static OdsCell Empty() => new()
	{
		Type = OdsCellType.Empty
	};

	public static OdsCell FromString( string value, string? style = null ) => new()
	{
		Type = OdsCellType.String,
		TextValue = value,
		StyleName = style
	};

	/// <summary>
	/// Numbers use Type Float, and a formula passed here is stored beside the value.
	/// </summary>
	public static OdsCell FromNumber( double value, string? style = null, string? formula = null ) => new()
	{
		Type = OdsCellType.Float,
		NumberValue = value,
		Formula = formula,
		StyleName = style
	};

	public static OdsCell FromBoolean( bool value, string? style = null ) => new()
	{
		Type = OdsCellType.Boolean,
		BooleanValue = value,
		StyleName = style
	};

	public static OdsCell FromDate( DateTime value, string? style = null ) => new()
	{
		Type = OdsCellType.Date,
		DateValue = value,
		StyleName = style
	};

	public static OdsCell FromImage( OdsImageDefinition image, string? style = null ) => new()
	{
		Type = OdsCellType.Empty,
		StyleName = style,
		EmbeddedObject = image
	};

	public static OdsCell FromChart( OdsChartDefinition chart, string? style = null ) => new()
	{
		Type = OdsCellType.Empty,
		StyleName = style,
		EmbeddedObject = chart
	};
}

/// <summary>
/// Base for objects that a cell holds in place of a value; Name is set once and cannot change.
/// </summary>
public abstract class OdsEmbeddedObject
{
	protected OdsEmbeddedObject( string name )
	{
		Name = name;
	}

	public string Name { get; }
}

public sealed class OdsImageDefinition : OdsEmbeddedObject
{
	public OdsImageDefinition( string name, string fileName, string mimeType, string content ) : base( name )
	{
		FileName = fileName;
		MimeType = mimeType;
		Content = content;
	}

	public string FileName { get; }
	public string MimeType { get; }
	/// <summary>
	/// Content is kept as the string it was given; nothing here reads or checks it.
	/// </summary>
	public string Content { get; }
}

public sealed class OdsChartDefinition : OdsEmbeddedObject
{
	public OdsChartDefinition( string name, string title, string rangeAddress ) : base( name )
	{
		Title = title;
		RangeAddress = rangeAddress;
	}

	public string Title { get; }
	public string RangeAddress { get; }
}
