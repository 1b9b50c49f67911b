// Stand-in for the maker's MMLibD library (data models), which no registry serves.
// It holds only the members this project calls.
using System;

namespace MMLibD
{
    public class DatabaseModel : ICloneable
    {
        public string AccessMethod { get; set; } = "";
        public string ConnectionString { get; set; } = "";
        public string DatabaseServer { get; set; } = "";
        public string DatabaseName { get; set; } = "";
        public string Security { get; set; } = "";
        public string UserId { get; set; } = "";
        public string Password { get; set; } = "";

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The line the database list file holds for this entry, built from the fields.
        /// </summary>
        public override string ToString()
        {
            if (AccessMethod == "mysql")
            {
                return "(mysql)Server=" + DatabaseServer + ";Database=" + DatabaseName + ";Integrated Security=" + Security +
                    ";Uid=" + UserId + ";Pwd=" + Password + ";";
            }
            return "(mssql)Data Source=" + DatabaseServer + ";Initial Catalog=" + DatabaseName + ";Integrated Security=" + Security +
                ";User ID=" + UserId + ";Password=" + Password + ";";
        }
    }

    public class LogMessageModel
    {
        public string Location { get; set; } = "";
        public string Message { get; set; } = "";
    }

    public class RunConfigModel
    {
        public string Keyword { get; set; } = "";
        public string Value { get; set; } = "";
    }

    public static class Variables
    {
        public static bool clientIsWindowsApp = false;
    }

    /// <summary>
    /// Filters for reading the system log; a date left at MinValue and an id left at -1 do not filter.
    /// </summary>
    public class SysLogMessagesCriteriaModel
    {
        public string DatabaseName { get; set; } = "";
        public string ConnectionString { get; set; } = "";
        public string SearchText { get; set; } = "";
        public DateTime CreateFromDate { get; set; } = DateTime.MinValue;
        public DateTime CreateToDate { get; set; } = DateTime.MinValue;
        public int ApplicationId { get; set; } = -1;
        public int ExecutableId { get; set; } = -1;
        public bool ExceptionOnlyInd { get; set; }
        public bool SortAscendingInd { get; set; }
    }

    public class SysLogMessagesReportModel
    {
        public DateTime CreateDate { get; set; }
        public DateTime RunSession { get; set; }
        public string ApplicationName { get; set; } = "";
        public string ExecutableName { get; set; } = "";
        public string Version { get; set; } = "";
        public string Location { get; set; } = "";
        public string SubLocation { get; set; } = "";
        public string Message { get; set; } = "";
        public bool ExceptionInd { get; set; }
        public bool SystemOnlyInd { get; set; }
    }
}
