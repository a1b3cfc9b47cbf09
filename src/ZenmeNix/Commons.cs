/*
 * Plain data holders for requests, responses and open documents passed between processes. They
 * carry values only, with defaults of empty strings, false and zero.
 */
using System;

namespace ZenmeNix
{
    public class DataRequest
    {
        public bool IsError { get; set; } = false;
        public string ErrorMessage { get; set; } = "";

        public string Id { get; set; } = "";
        public string Command { get; set; } = "";

        public string Answer { get; set; } = "";

        public string FileName { get; set; } = "";
        public bool ReadOnly { get; set; } = false;
        public bool Visible { get; set; } = false;
        public string WorksheetName { get; set; } = "";
        public Int32 ProcessId { get; set; } = 0;
    }

    /// <summary>
    /// Adds a result table to the request fields; it stays null until set.
    /// </summary>
    public class DataResponse : DataRequest
    {
        public System.Data.DataTable DataTable { get; set; } = null;

    }

    public class OfficeDocument
    {
        /// <summary>
        /// Shows only the Id, for example "OfficeDocument {abc}".
        /// </summary>
        public override string ToString()
        {
            return "OfficeDocument {" + this.Id + "}";
        }

        public bool IsError { get; set; } = false;
        public string ErrorMessage { get; set; } = "";
        public string Id { get; set; } = "";
        public int ProcessId { get; set; } = 0;

        public string FileName { get; set; } = "";

        /// <summary>
        /// The pipe connection tied to this document; null until assigned.
        /// </summary>
        public NamedPipeWrapper.NamedPipeConnection<string, string> Connection { get; set; } = null;

        public bool IsSendAnswer { get; set; } = false;
        public string Command { get; set; } = "";
        public string Answer { get; set; } = "";
    }
}
