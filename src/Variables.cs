/*
 * Static fields hold settings and monitoring state shared across the whole process, with separate
 * polling intervals, display flags and result lists for database and web checks. Every caller
 * reads and writes the same instances directly.
 */
using System;
using System.Collections.Generic;

namespace MineVia
{
    public static class Variables
    {
        public static bool returnSaved = false;
        /// <summary>
        /// TimeSpan(hours, minutes, seconds), so this is one minute.
        /// </summary>
        public static TimeSpan dbPollingInterval = new TimeSpan(0, 1, 0);
        public static bool dbShowCurrentStatus = true;
        public static bool dbShowExceptionsOnly = true;
        public static TimeSpan webPollingInterval = new TimeSpan(0, 1, 0);
        public static bool webShowCurrentStatus = true;
        public static bool webShowExceptionsOnly = true;
        public static int webTimeout = 10000;
        /// <summary>
        /// The four result lists are created when the type initializes and start empty, so callers
        /// can add to them without null checks.
        /// </summary>
        public static List<DbMonitorModel> dbHistory = new List<DbMonitorModel>();
        public static List<DbMonitorModel> dbLatest = new List<DbMonitorModel>();
        public static List<WebMonitorModel> webHistory = new List<WebMonitorModel>();
        public static List<WebMonitorModel> webLatest = new List<WebMonitorModel>();
        public static bool databaseAvailable = false;
        public static string databaseName = "";
        /// <summary>
        /// SSPI integrated security signs in with the process's Windows account rather than a user
        /// name and password.
        /// </summary>
        public static string connectionString = "Data Source=localhost\\SQLEXPRESSMM; Initial Catalog=MMMaster; Integrated Security=SSPI;";
    }
}
