// Stand-in for the maker's MMLibM library (windows, settings, database, export), which no
// registry serves. It holds only the members this project calls.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using Microsoft.Win32;
using MMLibD;
using MMLibL;
using MySql.Data.MySqlClient;

namespace MMLibM
{
    public static class Variables
    {
        public static string traceLocale = "";
        public static string dialogMessage = "";
        public static string homeReturningMessage = "";
        public static bool GoHome = false;
        public static bool dialogReturn = false;
        public static int companyId = 0;
    }

    public static class Preferences
    {
        /// <summary>
        /// Pause, in milliseconds, that lets the screen paint before blocking work.
        /// </summary>
        public const int EventDelay = 300;
    }

    public static class Display
    {
        public static void CenterDialogCoordinates(Window inParent, Window inDialog)
        {
            inDialog.Owner = inParent;
            inDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static void CloneWindowCoordinates(Window parent, Window child)
        {
            CopyPlacement(parent, child);
        }

        public static void RestoreWindowCoordinates(Window child, Window parent)
        {
            CopyPlacement(child, parent);
        }

        private static void CopyPlacement(Window from, Window to)
        {
            to.WindowStartupLocation = WindowStartupLocation.Manual;
            to.Left = from.Left;
            to.Top = from.Top;
            to.Width = from.Width;
            to.Height = from.Height;
            to.WindowState = from.WindowState;
        }
    }

    public static class MessageBox
    {
        public static bool Show(Window parent, string message)
        {
            System.Windows.MessageBox.Show(parent, message, parent.Title, MessageBoxButton.OK);
            return true;
        }

        public static bool Show(Window parent, string title, string message, bool warning = false)
        {
            MessageBoxImage image = warning ? MessageBoxImage.Warning : MessageBoxImage.Question;
            return System.Windows.MessageBox.Show(parent, message, title, MessageBoxButton.YesNo, image) == MessageBoxResult.Yes;
        }
    }

    public static class Browser
    {
        public static void Start(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Stand-in for the publisher's instruction pages: names the topic it was opened for.
    /// </summary>
    public class Instructions : Window
    {
        public Instructions(Window parent, string topic)
        {
            Owner = parent;
            Title = "Instructions";
            Width = 420;
            Height = 200;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock { Text = "Instructions for: " + topic, Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap };
        }
    }

    public class AboutBoxModel
    {
        public string VersionRelease { get; set; } = "";
        public string Trademark1Prefix { get; set; } = "'DalraDor'";
    }

    public static class Menu
    {
        public static void About(Window parent, AboutBoxModel model)
        {
            System.Windows.MessageBox.Show(parent, model.Trademark1Prefix + Environment.NewLine + model.VersionRelease, "About");
        }

        /// <summary>
        /// Stand-in box: the publisher's licence text is not part of this project.
        /// </summary>
        public static void LicenseAgreement(Window parent)
        {
            System.Windows.MessageBox.Show(parent, "The publisher's license agreement is not part of this build.", "License Agreement");
        }
    }

    public static class Functions
    {
        /// <summary>
        /// Version is year.month and release the day of the build date.
        /// </summary>
        public static string VersionReleaseString(DateTime built, out decimal version, out decimal release)
        {
            version = built.Year + built.Month / 100m;
            release = built.Day;
            return "Version " + version.ToString("0.00", CultureInfo.InvariantCulture) + " Release " + release;
        }
    }

    public static class DBFunctions
    {
        public static bool CheckDatabase(string cnxString, bool showSuccess)
        {
            return Check(() => new SqlConnection(cnxString), showSuccess, "CheckDatabase");
        }

        public static bool CheckMySQLDatabase(string cnxString, bool showSuccess)
        {
            return Check(() => new MySqlConnection(cnxString), showSuccess, "CheckMySQLDatabase");
        }

        /// <summary>
        /// Opens the connection and runs SELECT 1; failures are logged and give false.
        /// </summary>
        private static bool Check(Func<DbConnection> connect, bool showSuccess, string location)
        {
            try
            {
                using (DbConnection connection = connect())
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT 1";
                    connection.Open();
                    command.ExecuteScalar();
                }
                if (showSuccess)
                {
                    LogToFile.LogActivity(location + ": connection succeeded");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogToFile.LogActivity(location + ": " + ex.Message);
                return false;
            }
        }
    }

    public static class LogMessage
    {
        public static void Log(LogMessageModel model)
        {
            LogToFile.LogActivity(model.Location + ": " + model.Message);
        }
    }

    public class SysLogMessagesReadWrite
    {
        /// <summary>
        /// Fills resultSet with the company's log messages that meet each criterion that is set.
        /// </summary>
        public bool Read(SysLogMessagesCriteriaModel criteria, ref List<SysLogMessagesReportModel> resultSet, out string message)
        {
            resultSet.Clear();
            message = "";
            try
            {
                using (SqlConnection connection = new SqlConnection(criteria.ConnectionString))
                using (SqlCommand command = connection.CreateCommand())
                {
                    string sql = "SELECT L.[CreateDate], L.[RunSession], A.[ApplicationName], E.[ExecutableName], L.[Version], " +
                        "L.[Location], L.[SubLocation], L.[Message], L.[ExceptionInd], L.[SystemOnlyInd] " +
                        "FROM [dbo].[SysLogMessages] L " +
                        "INNER JOIN [dbo].[RefApplication] A ON A.[ApplicationId] = L.[ApplicationId] " +
                        "INNER JOIN [dbo].[RefApplicationExecutable] E ON E.[ApplicationId] = L.[ApplicationId] " +
                        "AND E.[ExecutableId] = L.[ExecutableId] " +
                        "WHERE L.[CompanyId] = @CompanyId ";
                    command.Parameters.AddWithValue("@CompanyId", Variables.companyId);
                    if (criteria.SearchText != "")
                    {
                        sql += "AND (L.[Message] LIKE @SearchText OR L.[Location] LIKE @SearchText) ";
                        command.Parameters.AddWithValue("@SearchText", "%" + criteria.SearchText + "%");
                    }
                    if (criteria.CreateFromDate != DateTime.MinValue)
                    {
                        sql += "AND L.[CreateDate] >= @CreateFromDate ";
                        command.Parameters.AddWithValue("@CreateFromDate", criteria.CreateFromDate.Date);
                    }
                    if (criteria.CreateToDate != DateTime.MinValue)
                    {
                        sql += "AND L.[CreateDate] < @CreateToDate ";
                        command.Parameters.AddWithValue("@CreateToDate", criteria.CreateToDate.Date.AddDays(1));
                    }
                    if (criteria.ApplicationId != -1)
                    {
                        sql += "AND L.[ApplicationId] = @ApplicationId ";
                        command.Parameters.AddWithValue("@ApplicationId", criteria.ApplicationId);
                    }
                    if (criteria.ExecutableId != -1)
                    {
                        sql += "AND L.[ExecutableId] = @ExecutableId ";
                        command.Parameters.AddWithValue("@ExecutableId", criteria.ExecutableId);
                    }
                    if (criteria.ExceptionOnlyInd)
                    {
                        sql += "AND L.[ExceptionInd] = 1 ";
                    }
                    sql += criteria.SortAscendingInd ? "ORDER BY L.[CreateDate] ASC;" : "ORDER BY L.[CreateDate] DESC;";
                    command.CommandText = sql;
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultSet.Add(new SysLogMessagesReportModel
                            {
                                CreateDate = reader.GetDateTime(0),
                                RunSession = reader.GetDateTime(1),
                                ApplicationName = reader.GetString(2),
                                ExecutableName = reader.GetString(3),
                                Version = reader.GetString(4),
                                Location = reader.GetString(5),
                                SubLocation = reader.GetString(6),
                                Message = reader.GetString(7),
                                ExceptionInd = reader.GetBoolean(8),
                                SystemOnlyInd = reader.GetBoolean(9)
                            });
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                message = "Error reading the system log: " + ex.Message;
                return false;
            }
        }
    }

    public class StartupAppReturn
    {
        public bool ReturnStatus { get; set; }
        public string FailedLocation { get; set; } = "";
    }

    public class StartupApplicationSimpleDriver
    {
        /// <summary>
        /// Starts the run: names the executable, loads the user settings and logs the start.
        /// showErrors also shows a failed step in a message box.
        /// </summary>
        public StartupAppReturn LetsGo(Window window, string applicationKeyword, string executableKeyword, string applicationName, string executableName, bool showErrors)
        {
            StartupAppReturn startupReturn = new StartupAppReturn();
            string step = "ExecutableName";
            try
            {
                MMLibW.Variables.executableName = executableName;
                step = "UserRunConfig";
                RunConfig.otherUserConfig = UserRunConfig.ReadFile();
                step = "LogStart";
                LogToFile.LogActivity("Start " + applicationName + " - " + executableName + " (" + applicationKeyword + "/" + executableKeyword + ")");
                startupReturn.ReturnStatus = true;
            }
            catch (Exception ex)
            {
                startupReturn.FailedLocation = step;
                LogToFile.LogActivity("Startup failed at " + step + ": " + ex.Message);
                if (showErrors)
                {
                    System.Windows.MessageBox.Show(window, ex.Message, step);
                }
            }
            return startupReturn;
        }
    }

    public static class RunConfig
    {
        public static List<RunConfigModel> otherUserConfig = new List<RunConfigModel>();
    }

    /// <summary>
    /// The user settings file: one Keyword=Value a line.
    /// </summary>
    public class UserRunConfig
    {
        private static string FilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalraDor",
                Assembly.GetEntryAssembly().GetName().Name + ".config");
        }

        internal static List<RunConfigModel> ReadFile()
        {
            List<RunConfigModel> pairs = new List<RunConfigModel>();
            if (File.Exists(FilePath()))
            {
                foreach (string line in File.ReadAllLines(FilePath()))
                {
                    int ix = line.IndexOf('=');
                    if (ix > 0)
                    {
                        pairs.Add(new RunConfigModel { Keyword = line.Substring(0, ix), Value = line.Substring(ix + 1) });
                    }
                }
            }
            return pairs;
        }

        public void StoreOther(string keyword, string value)
        {
            List<RunConfigModel> pairs = ReadFile();
            pairs.RemoveAll(p => p.Keyword == keyword);
            pairs.Add(new RunConfigModel { Keyword = keyword, Value = value });
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath()));
            File.WriteAllLines(FilePath(), pairs.Select(p => p.Keyword + "=" + p.Value));
        }

        /// <summary>
        /// Applies the saved window placement; false when none was saved.
        /// </summary>
        public bool Restore(Window window)
        {
            Dictionary<string, double> placement = new Dictionary<string, double>();
            foreach (RunConfigModel pair in ReadFile())
            {
                if (pair.Keyword.StartsWith("Window") && double.TryParse(pair.Value, out double number))
                {
                    placement[pair.Keyword] = number;
                }
            }
            if (!placement.ContainsKey("WindowLeft") || !placement.ContainsKey("WindowTop")
                || !placement.ContainsKey("WindowWidth") || !placement.ContainsKey("WindowHeight"))
            {
                return false;
            }
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = placement["WindowLeft"];
            window.Top = placement["WindowTop"];
            window.Width = placement["WindowWidth"];
            window.Height = placement["WindowHeight"];
            return true;
        }
    }

    public static class Shutdown
    {
        public static void ExitApplication(Window window, int exitCode)
        {
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            UserRunConfig config = new UserRunConfig();
            config.StoreOther("WindowLeft", bounds.Left.ToString());
            config.StoreOther("WindowTop", bounds.Top.ToString());
            config.StoreOther("WindowWidth", bounds.Width.ToString());
            config.StoreOther("WindowHeight", bounds.Height.ToString());
            LogToFile.LogActivity("End, exit code " + exitCode);
            Application.Current.Shutdown(exitCode);
        }
    }

    /// <summary>
    /// Asks where an export goes; exportSelection is "" when cancelled or closed.
    /// </summary>
    public class ExportChoices : Window
    {
        public string exportSelection = "";

        public ExportChoices(Window parent)
        {
            Owner = parent;
            Title = "Export";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
            foreach (string choice in new[] { "Worksheet", "Excel", "CSV", "Print", "Cancel" })
            {
                Button button = new Button { Content = choice, Margin = new Thickness(5), Padding = new Thickness(10, 4, 10, 4) };
                button.Click += (sender, e) =>
                {
                    exportSelection = choice == "Cancel" ? "" : choice;
                    Close();
                };
                panel.Children.Add(button);
            }
            Content = panel;
        }
    }

    public class ExportToCSV
    {
        public string outMessage = "";
        private string fileName = "";

        /// <summary>
        /// Asks for the .csv file and empties it; false when cancelled.
        /// </summary>
        public bool Start(string func, bool overwritePrompt)
        {
            outMessage = "";
            try
            {
                SaveFileDialog dialog = new SaveFileDialog { Title = func + " export", Filter = "CSV|*.csv", DefaultExt = ".csv", OverwritePrompt = overwritePrompt };
                if (dialog.ShowDialog() != true)
                {
                    outMessage = "Export cancelled";
                    return false;
                }
                fileName = dialog.FileName;
                File.WriteAllText(fileName, "");
                return true;
            }
            catch (Exception ex)
            {
                outMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends one line of the first columns values, quoted where a value needs it.
        /// </summary>
        public bool DataRow(int columns, string[] values)
        {
            try
            {
                IEnumerable<string> fields = values.Take(columns).Select(v => v ?? "").Select(v =>
                    v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v);
                File.AppendAllText(fileName, string.Join(",", fields) + "\r\n");
                return true;
            }
            catch (Exception ex)
            {
                outMessage = ex.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// Builds a one-sheet spreadsheet and sends it to a worksheet, a file or the printer.
    /// </summary>
    public class ExportFunctions
    {
        public string outMessage = "";
        private XLWorkbook workbook;
        private IXLWorksheet sheet;
        private int row;

        public bool Start(string func, out bool isReady, bool showGridLines)
        {
            isReady = Step(() =>
            {
                workbook = new XLWorkbook();
                sheet = workbook.Worksheets.Add(func);
                sheet.ShowGridLines = showGridLines;
                row = 0;
            });
            return isReady;
        }

        public bool Title(string text, double rowHeight, int fontSize)
        {
            return Step(() =>
            {
                sheet.Cell(1, 1).Value = text;
                sheet.Row(1).Height = rowHeight;
                sheet.Row(1).Style.Font.FontSize = fontSize;
                sheet.Row(1).Style.Font.Bold = true;
                sheet.Row(1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                row = 2;
            });
        }

        public bool Merge(int row, int columns)
        {
            return Step(() => sheet.Range(row, 1, row, columns).Merge());
        }

        public bool DataRow(int columns, string[] values)
        {
            return Step(() =>
            {
                row++;
                for (int c = 0; c < columns && c < values.Length; c++)
                {
                    sheet.Cell(row, c + 1).Value = values[c];
                }
            });
        }

        public bool HeadingFont()
        {
            return Step(() => sheet.Row(row).Style.Font.Bold = true);
        }

        public bool AutoFit(string columns)
        {
            return Step(() => sheet.Columns(columns).AdjustToContents());
        }

        public bool Workbook()
        {
            return Step(() => OpenWithShell(SaveTemporary(), "open")) && End(false);
        }

        public bool SaveAs()
        {
            return Step(() =>
            {
                SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel|*.xlsx", DefaultExt = ".xlsx" };
                if (dialog.ShowDialog() != true)
                {
                    throw new OperationCanceledException("Export cancelled");
                }
                workbook.SaveAs(dialog.FileName);
            }) && End(false);
        }

        public bool Print()
        {
            return Step(() => OpenWithShell(SaveTemporary(), "print")) && End(false);
        }

        public bool End(bool save)
        {
            if (save && !SaveAs())
            {
                return false;
            }
            return Step(() =>
            {
                workbook?.Dispose();
                workbook = null;
                sheet = null;
            });
        }

        private string SaveTemporary()
        {
            string file = Path.Combine(Path.GetTempPath(), "Export-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xlsx");
            workbook.SaveAs(file);
            return file;
        }

        private static void OpenWithShell(string file, string verb)
        {
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true, Verb = verb });
        }

        private bool Step(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                outMessage = ex.Message;
                return false;
            }
        }
    }
}
