/*
 * Declares the callback that receives failure messages from the spreadsheet calls and the option
 * enums those calls take.
 */
namespace OdsToolkit.Rpa;

/// <summary>
/// Receives the messages of OdsAutomation calls that failed.
/// </summary>
public delegate void OdsAutomationLogger(string message, OdsMessageLevel level);

public enum OdsMessageLevel
{
    /// <summary>
    /// Error is the only level a message can carry.
    /// </summary>
    Error
}

public enum OdsValueType
{
    Default,
    Text,
    Number,
    Money,
    Url
}

public enum OdsCopyType
{
    All,
    Values,
    Formulas
}

public enum OdsSearchOrder
{
    ByRows,
    ByColumns
}

public enum OdsInsertMode
{
    Row,
    Column,
    CellDown,
    CellRight
}

public enum OdsDeleteMode
{
    Row,
    Column,
    CellUp,
    CellLeft
}
