/*
 * Collects the project's shared values in one static class: legal and branding text, keywords for
 * entries in the database and website monitor files, the allowed polling interval range and two
 * status labels. Most members are constants, and a few static fields are computed once when the
 * class is first used. Static field initializers run in the order written, so appDateTime must
 * stay above applicationDate and versionRelease, which both read it.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;

using MMLibM;

namespace MineVia
{
    /// <summary>
    /// Constants for this project
    /// </summary>
    public static class Constants
    {
        public const string rights                  = "All Rights Reserved";
        public const string trademark               = "'DalraDor', 'DalraDor Diagnostics' and 'PelvoBex' are trademarks of DalraDor LLC";
        public const string trademark2              = "Displayed products are trademarks of their respective companies";

        // Debug/Release variables MUST be changed before final release version build
        public const string applicationKeyword      = "LorbeVia";
        public const string executableKeyword       = "PelvoBex";
        public const string debugOrRelease          = "Release";
        public const string debugDisplay            = "";

        /// <summary>
        /// Unlike the constants above, these static fields can be reassigned at run time by any
        /// code.
        /// </summary>
        public static    string copyright           = "Copyright © DalraDor LLC";
        public static    string applicationName     = "DalraDor Support";
        public static    string executableName      = "MM Diagnostics";
        /// <summary>
        /// Uses the last write time of the running assembly's file, not the current clock.
        /// </summary>
        public static    DateTime appDateTime       = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
        public static    string applicationDate     = appDateTime.ToString();
        public static    decimal version            = 1.0m;
        public static    decimal release            = 1.0m;
        /// <summary>
        /// The library call overwrites version and release through its out parameters, so their 1.0
        /// values last only until this line runs.
        /// </summary>
        public static    string versionRelease      = Functions.VersionReleaseString(appDateTime, out version, out release);

        public const     string dbManagementMsSql   = "mssql";
        public const     string dbManagementMsSqlDesc = "Ms SQL Server";
        public const     string dbManagementMySql   = "mysql";
        public const     string dbManagementMySqlDesc= "My SQL";

        /// <summary>
        /// Config/ini file elements
        /// </summary>
        public const string dbMonitorFile                = "RalleZaDb.txt";
        public const string webMonitorFile                = "RalleZaWeb.txt";
        /// <summary>
        /// The Db and Web keyword groups mirror each other: hours, minutes and seconds for the
        /// polling interval, plus two show options.
        /// </summary>
        public const string configDbPollingHoursKeyword  = "DbPollingHours";
        public const string configDbPollingMinutesKeyword= "DbPollingMinutes";
        public const string configDbPollingSecondsKeyword= "DbPollingSeconds";
        public const string configDbShowCurrentStatusKeyword   = "DbShowCurrentStatus";
        public const string configDbShowExceptionsOnlyKeyword   = "DbShowExceptionsOnly";

        public const string configWebPollingHoursKeyword  = "WebPollingHours";
        public const string configWebPollingMinutesKeyword= "WebPollingMinutes";
        public const string configWebPollingSecondsKeyword= "WebPollingSeconds";
        public const string configWebShowCurrentStatusKeyword   = "WebShowCurrentStatus";
        public const string configWebShowExceptionsOnlyKeyword   = "WebShowExceptionsOnly";
        /// <summary>
        /// TimeSpan cannot be a const, so these bounds are static fields.
        /// </summary>
        public static TimeSpan minInterval           = TimeSpan.FromSeconds(30);
        public static TimeSpan maxInterval           = TimeSpan.FromHours(24);

        public const string statusBad                = "Down (bad)";
        public const string statusGood                = "Up (good)";
    }
}
