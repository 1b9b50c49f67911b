/*
 * Shows a filterable list of exception log records for the current company, and exports that list
 * to a spreadsheet, a CSV file or a printer. Every filter control and button ends by calling
 * PopulateScreen. It turns the current control values into a criteria object, reads the matching
 * records through SysLogMessagesReadWrite and refills reportResult with ReportFields rows. The
 * application combobox is filled once at construction from a database query, and its item
 * positions line up with the applicationId and executableId lists that PopulateScreen indexes. The
 * started flag keeps change handlers quiet while code sets controls itself, and both export
 * methods read rows back from reportResult, so an export matches what is on screen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MMLibM;
using MMLibD;
using MMLibW;

namespace MineVia
{
    public partial class LogSystemErrors : WindowBase
    {
        // Local variables.
        private Window inParent;
        /// <summary>
        /// Starts as true; Window_Activated requeries the grid only when this has been false, then
        /// sets it back to true.
        /// </summary>
        private Boolean isVisible = true;
        private string myName = "LogSystemErrors";
        /// <summary>
        /// Stays false while the constructor or ButtonClear_Click sets controls in code, so the
        /// selection and check handlers return at once instead of running one query per changed
        /// control; each of those callers runs PopulateScreen itself when done.
        /// </summary>
        private Boolean started = false;
        /// <summary>
        /// Runs parallel to comboBoxApplication.Items and executableId: entry i holds the ids for
        /// combobox item i, with -1 at index 0 for "All Applications". Changing the combobox items
        /// without changing these lists the same way would make PopulateScreen filter by the wrong
        /// ids.
        /// </summary>
        private List<int> applicationId = new List<int>();
        private List<int> executableId = new List<int>();
        /// <summary>
        /// One row of the on-screen report; every value is already formatted text, so the export
        /// methods copy strings instead of reformatting dates or flags.
        /// </summary>
        private struct ReportFields
        {
            public string LogTime { get; set; }
            public string RunSession { get; set; }
            public string ApplicationName { get; set; }
            public string ExecutableName { get; set; }
            public string Version { get; set; }
            public string Location { get; set; }
            public string SubLocation { get; set; }
            public string ExceptionInd { get; set; }
            public string SystemOnlyInd { get; set; }
            public string Message { get; set; }
        }

        public LogSystemErrors(Window parent)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;
            Title = MMLibW.Variables.executableName;
            inParent = parent;
            PopulateApplicationCombobox();
            // The combobox must be filled before an index is chosen; the change event this raises
            // returns early because started is still false.
            comboBoxApplication.SelectedIndex = 0;
            ShowMessage("", true);
            PopulateScreen();
            // Set only after the single initial PopulateScreen, so the SelectedIndex change above
            // did not trigger a second query.
            started = true;
        }

        //**********************************************************************************
        //
        // From this window to others
        //
        //**********************************************************************************

        // Close this window, return to ancestor window.
        private void Window_Activated(object sender, EventArgs e)
        {
            // When the shared GoHome flag is set, this window closes as soon as it is activated,
            // and Window_Closing then shows the parent.
            if (MMLibM.Variables.GoHome)
            {
                this.Close();
            }
            // The grid is requeried only when isVisible was false beforehand; setting it to true
            // first stops later activations from requerying again.
            if (isVisible) return;
            isVisible = true;
            PopulateScreen();
        }

        // Close this window, return to ancestor window.
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is not cancelled: the window hides first, and both windows are passed to
            // RestoreWindowCoordinates before the parent is shown again.
            this.Hide();
            MMLibM.Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        // Close this window and return to ancestor window.
        private void ButtonHome_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }




        //**********************************************************************************
        //
        // Windows button processing
        //
        //**********************************************************************************

        // Print the current screen instructions onto a dialog window.
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            Instructions instructionsWindow = new Instructions(this, "mmdiagnostics-system-log");
            // Shown modelessly, so this window stays usable while the instructions are open.
            instructionsWindow.Show();
        }

        // Clear the screen fields.
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            // Resetting these controls fires their change handlers. started stays false until all
            // of them are reset, so those handlers return, and the single PopulateScreen at the
            // end queries with the cleared filters.
            started = false;
            textSearch.Text = "";
            comboBoxApplication.SelectedIndex = 0;
            datePickerLogFrom.SelectedDate = null;
            datePickerLogTo.SelectedDate = null;
            radioSortDescending.IsChecked = true;
            started = true;
            PopulateScreen();
        }

        // Export the current screen to a spreadsheet.
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // The whole grid is disabled while the modal choice dialog and the export run. It is
            // re-enabled afterwards whether the export worked or not, because both export methods
            // catch their own exceptions.
            gridWhole.IsEnabled = false;

            // Ask client what export destination to use?
            ExportChoices exportChoices = new ExportChoices(this);
            Display.CenterDialogCoordinates(this, exportChoices);
            exportChoices.ShowDialog();

            // Export report to excel, CSV or printer.
            if (exportChoices.exportSelection == "")
            {
                // An empty selection is treated as a cancelled dialog and is reported with the
                // non-error colour. "CSV" goes to the plain row writer, and every other value goes
                // to ExportReport, whose switch picks how the sheet is delivered.
                ShowMessage("Export cancelled", false);
            }
            else if (exportChoices.exportSelection == "CSV")
            {
                ExportToCSV(exportChoices.exportSelection);
            }
            else
            {
                ExportReport(exportChoices.exportSelection);
            }

            gridWhole.IsEnabled = true;
        }






        //**********************************************************************************
        // 
        // Filter button processing
        //
        //**********************************************************************************

        // Search button was clicked.
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateScreen();
        }

        // Enter in the search text box.
        private void TextSearch_Click(object sender, KeyEventArgs e)
        {
            // Only the Return key runs the search, so typing in the box does not requery on every
            // keystroke.
            if (e.Key != Key.Return)
            {
                return;
            }
            PopulateScreen();
        }

        // Clear button was clicked.
        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateScreen();
        }

        // Chose and active date filter object.
        private void datePickerLogDate_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while started is false, so clearing both pickers in ButtonClear_Click does
            // not run two extra queries.
            if (!started)
            {
                return;
            }
            PopulateScreen();
        }

        // Select of an application combobox.
        private void ComboBoxApplication_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!started)
            {
                return;
            }
            PopulateScreen();
        }

        // Select one of the sorting radio buttons.
        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            // Checking a sort radio fires this for that button; the started check covers
            // ButtonClear_Click setting the descending radio in code.
            if (!started)
            {
                return;
            }
            PopulateScreen();
        }

        //*****************************************
        //
        // Populating the screen
        //
        //*****************************************

        // Populate items in screen based on client filters.
        private void PopulateScreen()
        {
            // Clear any previous message.
            ShowMessage("", true);

            // Populate the report with processing failures.
            reportResult.Items.Clear();

            // Browse log messages.
            textSearch.Text = textSearch.Text.Trim();
            // The search text was trimmed and written back to the box above, so the user sees
            // exactly what was searched. Dates that were not picked, and the "All Applications"
            // entry, leave their criteria fields at the model's defaults instead of sending a
            // value.
            SysLogMessagesCriteriaModel sysLogMessagesCriteria = new SysLogMessagesCriteriaModel();
            sysLogMessagesCriteria.DatabaseName = Variables.databaseName;
            sysLogMessagesCriteria.ConnectionString = Variables.connectionString;
            sysLogMessagesCriteria.SearchText = textSearch.Text;
            if (datePickerLogFrom.SelectedDate != null)
            {
                sysLogMessagesCriteria.CreateFromDate = (DateTime)datePickerLogFrom.SelectedDate;
            }
            if (datePickerLogTo.SelectedDate != null)
            {
                sysLogMessagesCriteria.CreateToDate = (DateTime)datePickerLogTo.SelectedDate;
            }
            // Index 0 is "All Applications" with placeholder ids of -1, so the test is greater
            // than zero and -1 is never sent. For index i above 0, both ids come from the same
            // position as the chosen combobox item.
            if (comboBoxApplication.SelectedIndex > 0)
            {
                int i = comboBoxApplication.SelectedIndex;
                sysLogMessagesCriteria.ApplicationId = applicationId[i];
                sysLogMessagesCriteria.ExecutableId = executableId[i];
            }
            // Always true here, so the screen asks only for exception records, whatever the other
            // filters are.
            sysLogMessagesCriteria.ExceptionOnlyInd = true;
            // IsChecked is a nullable bool, hence the comparison with true; when descending is
            // chosen, SortAscendingInd is left unset.
            if (radioSortAscending.IsChecked == true)
            {
                sysLogMessagesCriteria.SortAscendingInd = true;
            }
            List<SysLogMessagesReportModel> resultSet = new List<SysLogMessagesReportModel>();
            // A failed read only shows its message; the loop below still runs over whatever
            // resultSet holds afterwards.
            if (!new MMLibM.SysLogMessagesReadWrite().Read(sysLogMessagesCriteria, ref resultSet, out string message))
            {
                ShowMessage(message, true);
            }
            foreach (SysLogMessagesReportModel rec in resultSet)
            {
                // Boolean flags become "Yes" or an empty cell, so a record with ExceptionInd true
                // and SystemOnlyInd false shows "Yes" and a blank.
                string systemOnlyInd = "";
                if (rec.SystemOnlyInd)
                {
                    systemOnlyInd = "Yes";
                }
                string exceptionInd = "";
                if (rec.ExceptionInd)
                {
                    exceptionInd = "Yes";
                }
                // Both timestamps use a sortable 24-hour format, so a time of 2:05:09 in the
                // afternoon shows as 14:05:09 and text order matches time order.
                reportResult.Items.Add(new ReportFields()
                {
                    LogTime = rec.CreateDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    RunSession = rec.RunSession.ToString("yyyy-MM-dd HH:mm:ss"),
                    ApplicationName = rec.ApplicationName,
                    ExecutableName = rec.ExecutableName,
                    Version = rec.Version,
                    Location = rec.Location,
                    SubLocation = rec.SubLocation,
                    ExceptionInd = exceptionInd,
                    SystemOnlyInd = systemOnlyInd,
                    Message = rec.Message
                });
            }
        }

        // Populate application combobox.
        private void PopulateApplicationCombobox()
        {
            // The items and both id lists are cleared together, then "All Applications" is
            // re-added with -1 ids, so all three collections keep the same length and order.
            comboBoxApplication.Items.Clear();
            applicationId.Clear();
            executableId.Clear();
            applicationId.Add(-1);
            executableId.Add(-1);
            comboBoxApplication.Items.Add("All Applications");

            using (SqlConnection conn = new SqlConnection(Variables.connectionString))
            {
                try
                {
                    conn.Open();

                    SqlCommand sqlCmd = conn.CreateCommand();
                    sqlCmd.Connection = conn;
                    // DISTINCT returns each application and executable pair that has at least one
                    // log row for the company, sorted by application name and then executable
                    // name. The company id is passed as a parameter rather than joined into the
                    // text.
                    sqlCmd.CommandText = "SELECT DISTINCT A.[ApplicationId], A.[ApplicationName], E.[ExecutableId], E.[ExecutableName] " +
                        "FROM [dbo].[SysLogMessages] L " +
                        "INNER JOIN [dbo].[RefApplication] A ON A.[ApplicationId] = L.[ApplicationId] " +
                        "INNER JOIN [dbo].[RefApplicationExecutable] E ON E.[ApplicationId] = L.[ApplicationId] " +
                        "                                              AND E.[ExecutableId] = L.[ExecutableId] " +
                        "WHERE L.[CompanyId] = @CompanyId " +
                        "ORDER BY A.[ApplicationName], E.[ExecutableName]; ";
                    sqlCmd.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    SqlDataReader dataRecords = sqlCmd.ExecuteReader();
                    while (dataRecords.Read())
                    {
                        // Each row appends to both id lists and to the combobox in one pass, so
                        // index i stays aligned across all three; the ids are read with GetInt16
                        // and widened to int.
                        applicationId.Add(dataRecords.GetInt16(dataRecords.GetOrdinal("ApplicationId")));
                        executableId.Add(dataRecords.GetInt16(dataRecords.GetOrdinal("ExecutableId")));
                        string applicationName = dataRecords.GetString(dataRecords.GetOrdinal("ApplicationName"));
                        string executableName = dataRecords.GetString(dataRecords.GetOrdinal("ExecutableName"));
                        // Only the executable name is shown in the list, and the Application
                        // column of both exports uses the same name.
                        comboBoxApplication.Items.Add(executableName);
                    }
                    dataRecords.Close();
                    conn.Close();
                }
                catch (Exception err)
                {
                    // On any failure, the combobox keeps "All Applications" plus whatever rows
                    // were added before the error. The error is shown on screen and also logged
                    // with this window's name as the location.
                    conn.Close();
                    ShowMessage("A fatal error was encountered: " + err.Message, true);
                    MMLibM.LogMessage.Log(new LogMessageModel { Location = myName, Message = err.Message });
                }
            }
        }




        //**********************************************************************************
        //
        // Import, export, print functions
        //
        //**********************************************************************************

        // Export to spreadsheet.
        private void ExportReport(string func)
        {
            try
            {
                // Six headings. Each data row below must fill six values in the same order, and
                // autoFitRange A:F spans exactly these six spreadsheet columns.
                string[] columns = { "Log Time", "Run Session", "Application", "Version", "Location", "Message" };
                int columnMax = columns.Length;
                string autoFitRange = "A:F";

                // Each xL call returns false on failure and puts the reason in outMessage. Every
                // failure is thrown as an ArgumentException, so the single catch at the end shows
                // and logs it, and no later step runs.
                ExportFunctions xL = new ExportFunctions();

                // Start spreadsheet.
                if (!xL.Start(func, out bool exportStarted, true) || !exportStarted)
                {
                    // Start must both succeed and report exportStarted; if either is false, the
                    // export stops before any title is written.
                    throw new ArgumentException(xL.outMessage);
                }

                // Center report title.
                if (!xL.Title("System Error Log", 30.00, 14))
                {
                    throw new ArgumentException(xL.outMessage);
                }
                // The title row is merged across columns 1 to columnMax, here 1 to 6, so it spans
                // the whole table.
                if (!xL.Merge(1, columnMax))
                {
                    throw new ArgumentException(xL.outMessage);
                }

                // Output column names (as row 3).
                if (!xL.DataRow(columnMax, columns))
                {
                    throw new ArgumentException(xL.outMessage);
                }

                // Highlight heading
                if (!xL.HeadingFont())
                {
                    throw new ArgumentException(xL.outMessage);
                }

                // Values
                foreach (ReportFields row in reportResult.Items)
                {
                    // Values come from the rows now in reportResult, so the export repeats the
                    // active filter and sort order. j starts at -1 and is pre-incremented, filling
                    // indices 0 to 5 in heading order; sublocation and both Yes flags are not
                    // exported.
                    string[] outValues = { "", "", "", "","", "" };
                    int j = -1;
                    outValues[++j] = row.LogTime.ToString();
                    outValues[++j] = row.RunSession.ToString();
                    outValues[++j] = row.ExecutableName;
                    outValues[++j] = row.Version;
                    outValues[++j] = row.Location;
                    outValues[++j] = row.Message;
                    if (!xL.DataRow(columnMax, outValues))
                    {
                        throw new ArgumentException(xL.outMessage);
                    }
                }

                // Autofit all columns.
                if (!xL.AutoFit(autoFitRange))
                {
                    throw new ArgumentException(xL.outMessage);
                }

                // Export data.
                switch (func)
                {
                    // The selection from ExportChoices decides how the finished sheet is
                    // delivered; any value not listed ends the export through End(false).
                    case "Worksheet":
                        if (!xL.Workbook())
                        {
                            throw new ArgumentException(xL.outMessage);
                        }
                        break;
                    case "Excel":
                        if (!xL.SaveAs())
                        {
                            throw new ArgumentException(xL.outMessage);
                        }
                        break;
                    case "CSV":
                        if (!xL.SaveAs())
                        {
                            throw new ArgumentException(xL.outMessage);
                        }
                        break;
                    case "Print":
                        if (!xL.Print())
                        {
                            throw new ArgumentException(xL.outMessage);
                        }
                        break;
                    default:
                        if (!xL.End(false))
                        {
                            throw new ArgumentException(xL.outMessage);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                ShowMessage(e.Message, true);
                MMLibM.LogMessage.Log(new MMLibD.LogMessageModel { Location = myName, Message = e.Message });
            }
        }

        // Export to CSV.
        private void ExportToCSV(string func)
        {
            try
            {
                // Same six headings and value order as ExportReport, but without the title, merge,
                // heading font and autofit steps.
                string[] columns = { "Log Time", "Run Session", "Application", "Version", "Location", "Message" };
                int columnMax = columns.Length;

                // Failures follow the same pattern as ExportReport: a false return is thrown with
                // outMessage and caught below, so the remaining rows are skipped.
                MMLibM.ExportToCSV xC = new MMLibM.ExportToCSV();

                // Start CSV file.
                if (!xC.Start(func, true))
                {
                    throw new ArgumentException(xC.outMessage);
                }

                // Output column names.
                if (!xC.DataRow(columnMax, columns))
                {
                    throw new ArgumentException(xC.outMessage);
                }

                // Values
                foreach (ReportFields row in reportResult.Items)
                {
                    string[] outValues = { "", "", "", "", "", "" };
                    int j = -1;
                    outValues[++j] = row.LogTime.ToString();
                    outValues[++j] = row.RunSession.ToString();
                    outValues[++j] = row.ExecutableName;
                    outValues[++j] = row.Version;
                    outValues[++j] = row.Location;
                    outValues[++j] = row.Message;
                    if (!xC.DataRow(columnMax, outValues))
                    {
                        throw new ArgumentException(xC.outMessage);
                    }
                }
            }
            catch (Exception e)
            {
                ShowMessage(e.Message, true);
                // The error is both shown and logged under this window's name, as for spreadsheet
                // exports.
                MMLibM.LogMessage.Log(new MMLibD.LogMessageModel { Location = myName, Message = e.Message });
            }
        }

        // Show label message in color.
        private void ShowMessage(string message, Boolean error = true)
        {
            // Called with an empty string to clear the status: a message that is blank after
            // trimming hides the label. error defaults to true, so the red background is used
            // unless false is passed, as for the export-cancelled notice.
            labelStatusMsg.Content = "";
            if (!error)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }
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
    }
}
