/*
 * A WPF window that lists the .log files in one folder, filters them by a name prefix and a search
 * text, sorts them, and shows the lines of the file the user picks. The constructor chooses the
 * folder: a Log folder beside the executable, or a folder under common application data when the
 * executable sits under either Program Files folder. PopulateNameCombobox fills the prefix combo
 * from the files, and PopulateFiles reads that combo's selection to rebuild logFiles and the file
 * list. Each row of the file list holds an index into logFiles, which ButtonLogFile_Click uses to
 * open that file through PopulateLog. Closing hides this window and shows the parent again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

namespace MineVia
{
    /// <summary>
    /// Interaction logic for LogExecutionLogFiles.xaml
    /// Describes the behavior for this application's display object.
    /// </summary>
    ///
    public partial class LogExecutionLogFiles : WindowBase
    {
        /// <summary>
        /// Parent window, passed to RestoreWindowCoordinates and shown again when this window
        /// closes.
        /// </summary>
        private Window inParent;
        /// <summary>
        /// Window_Activated reloads the list only when this is false.
        /// </summary>
        private bool isVisible = true;
        private string myName = "LogExecutionLogFiles";

        public LogExecutionLogFiles(Window parent)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = "LogExecutionLogFiles";
            Title = MMLibW.Variables.executableName;
            inParent = parent;
            searchPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var drivePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var inProgramFiles = false;
            // Exact, case-sensitive prefix test: an executable folder "C:\Program Files\App" is
            // longer than and starts with "C:\Program Files", so it counts as installed there.
            if (searchPath.Length > drivePath.Length && searchPath.Substring(0, drivePath.Length) == drivePath)
            {
                inProgramFiles = true;
            }
            drivePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (searchPath.Length > drivePath.Length && searchPath.Substring(0, drivePath.Length) == drivePath)
            {
                inProgramFiles = true;
            }
            if (inProgramFiles)
            {
                // Installed copies read logs from the common application data folder instead of
                // the executable's folder.
                searchPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DalraDor\\Log";
            }
            else
            {
                searchPath = searchPath + "\\Log";
            }
            buttonFolderName.Content = searchPath;
            // An empty message hides the status label.
            ShowMessage("");
            // The combo must be filled first, because PopulateFiles filters on its selection.
            PopulateNameCombobox();
            PopulateFiles();
            textSearch.Focus();
            started = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (MMLibM.Variables.GoHome)
            {
                Close();
            }
            if (isVisible)
            {
                return;
            }
            isVisible = true;
            PopulateFiles();
            textSearch.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is not cancelled, so the window still closes after the parent is restored
            // and shown.
            Hide();
            MMLibM.Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        private void ButtonHome_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            var instructions = new MMLibM.Instructions(this, "mmdiagnostics-log-file");
            instructions.Show();
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            PopulateNameCombobox();
            PopulateFiles();
        }

        private void ButtonFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = searchPath;
                var result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    searchPath = fbd.SelectedPath;
                    buttonFolderName.Content = searchPath;
                    PopulateNameCombobox();
                    PopulateFiles();
                }
            }
        }

        private void ComboboxFileSelection_Changed(object sender, SelectionChangedEventArgs e)
        {
            PopulateFiles();
            textSearch.Focus();
        }

        private void textSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PopulateFiles();
                textSearch.Focus();
                return;
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateFiles();
            textSearch.Focus();
        }

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateFiles();
            textSearch.Focus();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent applies the XAML, before searchPath and
            // the controls are set up; started blocks that early reload.
            if (!started)
            {
                return;
            }
            PopulateFiles();
            textSearch.Focus();
        }

        private void ButtonLogFile_Click(object sender, RoutedEventArgs e)
        {
            // Ix indexes the sorted logFiles list rather than the row position, so rows still map
            // to the right file when the list is shown in reverse.
            var ix = ((ReportFields)reportLogFiles.SelectedItem).Ix;
            PopulateLog(logFiles[ix].Path);
        }

        private void PopulateNameCombobox()
        {
            comboboxFile.Items.Clear();
            comboboxFile.SelectedIndex = -1;
            var names = new List<string>();
            foreach (var si in Directory.GetFiles(searchPath, "*.log"))
            {
                var name = Path.GetFileName(si).Trim();
                // The prefix is the text before the first hyphen, so "Tool-0915.log" gives "Tool".
                // Files without a hyphen add no entry.
                var ix = name.IndexOf("-");
                if (ix >= 0 && ix < name.Length)
                {
                    name = name.Substring(0, ix);
                    var found = 0;
                    // Linear duplicate check: found ends equal to names.Count only when the prefix
                    // is not yet in the list.
                    for (found = 0; found < names.Count; found++)
                    {
                        if (names[found] == name)
                        {
                            break;
                        }
                    }
                    if (found >= names.Count)
                    {
                        names.Add(name);
                    }
                }
            }
            names.Sort();
            for (int ir = 0; ir < names.Count; ir++)
            {
                comboboxFile.Items.Add(names[ir]);
            }
            return;
        }

        /// <summary>
        /// Row type shared by both lists: the file list uses Ix and LogFile, and the log view uses
        /// only LogLine.
        /// </summary>
        private struct ReportFields
        {
            public int Ix { get; set; }
            public string LogFile { get; set; }
            public string LogLine { get; set; }
        }

        private void PopulateFiles()
        {
            ShowMessage("");
            reportLogFiles.Items.Clear();
            reportLogView.Items.Clear();
            logFiles.Clear();
            textLogFile.Text = "";
            labelLogFile.Visibility = Visibility.Hidden;
            textLogFile.Visibility = Visibility.Hidden;
            reportLogView.Visibility = Visibility.Hidden;
            var selectedName = "";
            if (comboboxFile.SelectedIndex >= 0)
            {
                selectedName = (string)comboboxFile.SelectedItem;
            }
            // The trimmed text is written back to the box, and the search itself is
            // case-insensitive.
            textSearch.Text = textSearch.Text.Trim();
            string searchString = textSearch.Text.ToLower();
            foreach (var si in Directory.GetFiles(searchPath, "*.log"))
            {
                var fileLog = new FileModel();
                fileLog.Path = si;
                fileLog.Name = Path.GetFileName(si).Trim();
                // This removes ".log" wherever it occurs in the name, not just at the end.
                fileLog.Name = fileLog.Name.Replace(".log", "");
                var ix = fileLog.Name.IndexOf("-");
                if (ix < 0 || ix >= fileLog.Name.Length)
                {
                    fileLog.Time = "";
                }
                else
                {
                    ix++;
                    // Time is the text after the first hyphen, so "Tool-0915" gives "0915". A name
                    // without a hyphen gets an empty Time, which sorts first.
                    fileLog.Time = fileLog.Name.Substring(ix);
                }
                // This is a case-sensitive substring test, not a prefix test, so selecting "Tool"
                // also keeps "MyTool-0915".
                if (selectedName != "" && !fileLog.Name.Contains(selectedName))
                {
                    continue;
                }
                if (searchString != "")
                {
                    // The search matches only the file name with ".log" removed, never the file
                    // contents.
                    string fileString = fileLog.Name.ToLower();
                    bool found = fileString.Contains(searchString);
                    if (!found)
                    {
                        continue;
                    }
                }
                logFiles.Add(fileLog);
            }
            if (radioSortTime.IsChecked == true)
            {
                // Time is compared as text, so "0915" sorts before "1000" but "915" would sort
                // after it. The order is numeric only when the suffixes have the same width.
                logFiles = logFiles.OrderBy(x => x.Time).ThenBy(x => x.Name).ToList();
            }
            else
            {
                logFiles = logFiles.OrderBy(x => x.Name).ThenBy(x => x.Time).ToList();
            }
            // Descending only reverses the display loop. logFiles stays in ascending order, and
            // each row keeps its own index.
            if (radioDirDes.IsChecked == true)
            {
                for (int ig = logFiles.Count - 1; ig >= 0; ig--)
                {
                    reportLogFiles.Items.Add(new ReportFields
                    {
                        Ix = ig,
                        LogFile = logFiles[ig].Name
                    }
                    );
                }
            }
            else
            {
                for (int ig = 0; ig < logFiles.Count; ig++)
                {
                    reportLogFiles.Items.Add(new ReportFields
                    {
                        Ix = ig,
                        LogFile = logFiles[ig].Name
                    }
                    );
                }
            }
            // error is false so the count shows with the informational background.
            if (logFiles.Count == 0)
            {
                ShowMessage("There are no log files to view", false);
            }
            else
            {
                ShowMessage("Listing " + logFiles.Count.ToString() + " application execution log files", false);
            }
        }

        /// <summary>
        /// Shows the file name and the view controls first, then adds one row per line of the file.
        /// </summary>
        private void PopulateLog(string logFile)
        {
            ShowMessage("");
            reportLogView.Items.Clear();
            labelLogFile.Visibility = Visibility.Visible;
            textLogFile.Visibility = Visibility.Visible;
            reportLogView.Visibility = Visibility.Visible;
            textLogFile.Text = Path.GetFileName(logFile);
            try
            {
                string line;
                using StreamReader file = new StreamReader(logFile);
                while ((line = file.ReadLine()) != null)
                {
                    reportLogView.Items.Add(new ReportFields
                    {
                        LogLine = line
                    }
                    );
                }
                file.Close();
            }
            catch (IOException io)
            {
                reportLogView.Items.Add(new ReportFields
                {
                    LogLine = io.Message
                }
                );
                reportLogView.Items.Add(new ReportFields
                {
                    LogLine = "Report interrupted by error!"
                }
                );
            }
        }

        /// <summary>
        /// Errors are the default (error true) and use a Firebrick background; pass false for
        /// informational text, which uses CadetBlue.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";
            if (!error)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }
            // A message that is empty or only whitespace hides the label.
            message = message.Trim();
            if (message == "")
            {
                labelStatusMsg.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }
            labelStatusMsg.Content = message;
        }

        /// <summary>
        /// Path is the full path, Name is the file name without ".log", and Time is the suffix
        /// after the first hyphen, used for sorting.
        /// </summary>
        private struct FileModel
        {
            public string Path;
            public string Name;
            public string Time;
        }

        private string searchPath = "";
        /// <summary>
        /// Rebuilt on every PopulateFiles call, so indexes stored in the file-list rows are valid
        /// only until the next rebuild.
        /// </summary>
        private List<FileModel> logFiles = new List<FileModel>();
        /// <summary>
        /// Set as the last step of the constructor and checked by RadioButton_Checked.
        /// </summary>
        private bool started;
    }
}
