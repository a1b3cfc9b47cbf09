/*
 * Result shapes returned by the automation methods. OdtAutomationResult carries success, error
 * text and an optional value, and each wrapper pairs one of them with the data a call produces.
 */
using System.Collections.Generic;
using System.Data;

namespace OdsToolkit.Odt.Rpa
{
    public sealed class OdtAutomationResult
    {
        public OdtAutomationResult(bool Success, string ErrorText = "")
        {
            this.Success = Success;
            this.ErrorText = ErrorText;
            Result = null;
        }

        public bool Success { get; }
        public string ErrorText { get; }
        public static OdtAutomationResult Ok() => new OdtAutomationResult(true, "");
        /// <summary>
        /// Only this overload sets Result; InsertOdtDataTable uses it to report which table
        /// received the rows.
        /// </summary>
        public static OdtAutomationResult Ok(object result) => new OdtAutomationResult(true, "") { Result = result };
        public static OdtAutomationResult Fail(string errorText) => new OdtAutomationResult(false, errorText);
        public object? Result { get; set; }
    }

    public sealed class OdtTextResult
    {
        /// <summary>
        /// Wrappers start as Ok, so a failure shows only after the catch path replaces Result with
        /// Fail.
        /// </summary>
        public OdtAutomationResult Result { get; set; } = OdtAutomationResult.Ok();
        public string Text { get; set; } = string.Empty;
    }

    public sealed class OdtTablesResult
    {
        public OdtAutomationResult Result { get; set; } = OdtAutomationResult.Ok();
        public List<DataTable> Tables { get; set; } = new List<DataTable>();
    }

    public sealed class OdtTableResult
    {
        public OdtAutomationResult Result { get; set; } = OdtAutomationResult.Ok();
        /// <summary>
        /// Left null when the call failed.
        /// </summary>
        public DataTable? Table { get; set; }
    }

    public sealed class OdtReplaceInFileResult
    {
        public OdtAutomationResult Result { get; set; } = OdtAutomationResult.Ok();

        /// <summary> Кол-во замен </summary>
        public int ReplacementsCount { get; set; }
    }
}
