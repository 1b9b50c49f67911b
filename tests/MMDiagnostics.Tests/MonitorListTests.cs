/*
 * Round-trip tests for the database and web monitor lists, which are stored as files in a shared
 * Data folder. Each test calls WriteList or ReadList, or writes the file directly, then reads it
 * back through a new instance so the result comes from disk. Fields flattens each DatabaseModel
 * into a tuple so whole lists compare by value.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MineVia;
using MMLibD;
using Xunit;

namespace MMDiagnostics.Tests
{
    // Both lists live in the same Data folder, so their tests share one class and run one at a time.
    public class MonitorListTests
    {
        /// <summary>
        /// Tuples compare by value, so a mismatch in any of the six fields fails the assertion even
        /// though DatabaseModel itself may not define equality.
        /// </summary>
        private static List<(string, string, string, string, string, string)> Fields(List<DatabaseModel> list)
        {
            return list.Select(d => (d.AccessMethod, d.DatabaseServer, d.DatabaseName, d.Security, d.UserId, d.Password)).ToList();
        }

        [Fact]
        public void DatabaseListWrittenComesBackFieldForField()
        {
            List<DatabaseModel> written = new List<DatabaseModel>
            {
                new DatabaseModel { AccessMethod = "mssql", DatabaseServer = @"HOST\SQLEXPRESS", DatabaseName = "Sales", Security = "False", UserId = "sa", Password = "secret" },
                new DatabaseModel { AccessMethod = "mysql", DatabaseServer = "db.local", DatabaseName = "shop", Security = "No", UserId = "root", Password = "pw" },
            };
            DbMonitorFunctions funcs = new DbMonitorFunctions();
            List<DatabaseModel> read = new List<DatabaseModel>();
            // Reading first sets up the data path; without it WriteList fails, as the
            // write-before-setup test checks.
            Assert.True(funcs.ReadList(ref read, out string message), message);

            Assert.True(funcs.WriteList(written, out message), message);
            // A fresh instance shares no state with the writer, so the values must come from the
            // file.
            Assert.True(new DbMonitorFunctions().ReadList(ref read, out message), message);

            Assert.Equal(Fields(written), Fields(read));
        }

        [Fact]
        public void DatabaseListReadSkipsCommentsUnknownPrefixesAndEntriesWithoutDatabase()
        {
            DbMonitorFunctions funcs = new DbMonitorFunctions();
            Assert.True(funcs.SetDataPath(out string message), message);
            // Line by line, these are a comment, a line with no usable entry, an entry with no
            // prefix, an unknown prefix, an entry lacking a database name, and a MySQL entry in
            // mixed case with spaces.
            File.WriteAllLines(funcs.dataPath, new[]
            {
                "-- comment",
                "x",
                "Data Source=srv1;Initial Catalog=db1;Integrated Security=SSPI;",
                "(oracle)Data Source=srv2;Initial Catalog=db2;",
                "(mssql)Data Source=srv3;Integrated Security=SSPI;",
                "(MySQL) Server = h ; Database = d ;Uid=u;Pwd=p",
            });

            List<DatabaseModel> read = new List<DatabaseModel>();
            Assert.True(funcs.ReadList(ref read, out message), message);

            // The unprefixed entry is read as mssql, and the MySQL entry has its spaces trimmed
            // and its prefix lowercased; its Security and Password come back empty.
            Assert.Equal(new[] { ("mssql", "srv1", "db1", "SSPI", "", ""), ("mysql", "h", "d", "", "u", "") }, Fields(read));
        }

        [Fact]
        public void DatabaseListWriteBeforeItsPathIsSetFails()
        {
            Assert.False(new DbMonitorFunctions().WriteList(new List<DatabaseModel>(), out string message));
            Assert.StartsWith("Error writing database list: ", message);
        }

        [Fact]
        public void DatabaseListReadAfterAFailedSetupSetsUpAgain()
        {
            DbMonitorFunctions setup = new DbMonitorFunctions();
            Assert.True(setup.SetDataPath(out string message), message);
            // The folder is found by cutting at the last backslash, so this assumes Windows path
            // separators.
            string dataFolder = setup.dataPath.Substring(0, setup.dataPath.LastIndexOf('\\'));
            Directory.Delete(dataFolder, true);
            // A file where the Data folder belongs makes creating the folder fail.
            File.WriteAllText(dataFolder, "");
            DbMonitorFunctions funcs = new DbMonitorFunctions();
            List<DatabaseModel> read = new List<DatabaseModel>();
            try
            {
                // Here setup fails, so reading must fail.
                Assert.False(funcs.ReadList(ref read, out message));
            }
            finally
            {
                // Deleting the file in finally keeps a failed assertion from leaving the folder
                // blocked for other tests.
                File.Delete(dataFolder);
            }

            // The same instance succeeds once the blocker is gone, so a failed setup is retried on
            // the next read.
            Assert.True(funcs.ReadList(ref read, out message), message);
        }

        [Fact]
        public void WebListWrittenComesBackWithoutCommentLines()
        {
            List<string> written = new List<string> { "https://example.com", "http://intranet.local/status" };
            WebMonitorFunctions funcs = new WebMonitorFunctions();
            Assert.True(funcs.WriteList(written, out string message), message);

            // Preloading shows that ReadList replaces the list's contents rather than adding to
            // them.
            List<string> read = new List<string> { "left over" };
            Assert.True(new WebMonitorFunctions().ReadList(ref read, out message), message);

            Assert.Equal(written, read);
        }
    }
}
