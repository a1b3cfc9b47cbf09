namespace OdsToolkit.IO;

/// <summary>
/// Value type of a cell. Empty is 0, so a cell made with new OdsCell() is an empty cell.
/// </summary>
public enum OdsCellType
{
    Empty = 0,
    String,
    Float,
    Boolean,
    Date
}
