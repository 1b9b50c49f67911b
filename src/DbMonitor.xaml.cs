/*
 * A WPF window that checks, at a set interval, whether each database in a stored list can be
 * reached, and logs the results in a grid. Two DispatcherTimers drive it. clockTimer ticks every
 * 500 ms to update the clock and the progress bar. dispatcherTimer fires at the polling interval
 * and runs DispatcherTimer(), which checks each entry, appends result rows to Variables.dbHistory
 * and Variables.dbLatest, and shows them according to the selected radio button. The flags
 * started, isPaused and dispatcherStarted decide whether a check may run. Every action that opens
 * a dialog or the edit window turns the timers off first and turns them back on afterwards,
 * leaving a paused monitor paused. The display choice and the interval are kept in Variables, so
 * the next instance of the window starts with them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MMLibD;
using MMLibM;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridCellInfo = System.Windows.Controls.DataGridCellInfo;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DataGridRowEventArgs = System.Windows.Controls.DataGridRowEventArgs;
using DataGridRowHeader = System.Windows.Controls.Primitives.DataGridRowHeader;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace MineVia
{
    public partial class DbMonitor : WindowBase
    {
        /// <summary>
        /// This is the window that opened this one. Closing restores its position from this window
        /// and shows it again.
        /// </summary>
        Window inParent;

        const string myClass = "DbMonitor";

        /// <summary>
        /// This is false only while the Edit window is open, so Window_Activated does its return
        /// work once and ignores ordinary focus changes.
        /// </summary>
        bool isVisible = true;

        /// <summary>
        /// This becomes true only after both timers exist in ContentRendered and turns false on
        /// closing. DispatcherTimer() does nothing while it is false.
        /// </summary>
        bool started;
        /// <summary>
        /// Each poll's rows share one colour, and the colour alternates between LightGreen and
        /// LightBlue. Both fields start as "", so the first poll sees them equal and picks
        /// LightGreen. lastColor changes only when a row reaches the grid, so the colour switches
        /// only after a poll that showed rows.
        /// </summary>
        string rowColor = "";
        string lastColor = "";
        /// <summary>
        /// This marks the start of the current wait. The clock tick measures progress toward the
        /// next check from this time.
        /// </summary>
        DateTime lastPolled;
        DateTime timePaused = DateTime.Now;

        private List<DatabaseModel> dbList = new List<DatabaseModel>();
        DbMonitorFunctions dbFuncs;
        const string noFile = "Database list does not exist; use 'Edit' below to set up the list";
        const string mssql = "mssql";
        const string mysql = "mysql";

        //stop start control
        bool isPaused;
        /// <summary>
        /// This holds isPaused as it was when Edit was clicked, so the return from Edit resumes
        /// only if Edit itself paused the monitor.
        /// </summary>
        bool wasPaused;

        //clock
        bool clockStarted;
        DispatcherTimer clockTimer;

        //dispatcher
        bool dispatcherStarted = false;
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// The constructor only prepares the controls. The database list, the timers and the first
        /// check wait for ContentRendered.
        /// </summary>
        public DbMonitor(Window parent)
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;

            inParent = parent;

            lastPolled = DateTime.Now;
            labelLastPoll.Content = (lastPolled.Hour.ToString("00") + ':' + lastPolled.Minute.ToString("00") + ':' + lastPolled.Second.ToString("00"));

            gridInterval.Visibility = Visibility.Hidden;
            labelStatus.Content = "Active";
            buttonStart.Visibility = Visibility.Hidden;
            labelProgressWaiting.Visibility = Visibility.Visible;
            labelProgressChecking.Visibility = Visibility.Hidden;
            progressPolling.Visibility = Visibility.Visible;
            rectangleChecking.Visibility = Visibility.Hidden;

            // This restores the saved display choice. dbShowCurrentStatus false gives Latest. True
            // with dbShowExceptionsOnly false gives All. Both true gives Exceptions only. The
            // mapping matches what Window_Closing saves.
            if (!Variables.dbShowCurrentStatus)
                radioShowLatest.IsChecked = true;
            else if (!Variables.dbShowExceptionsOnly)
                radioShowAll.IsChecked = true;
            else
                radioShowExceptionsOnly.IsChecked = true;

            ShowMessage();
        }

        private void ContentRendered(object sender, EventArgs e)
        {
            // dbFuncs is created here, so Refresh and ReadList cannot run before the window has
            // rendered.
            dbFuncs = new DbMonitorFunctions();
            Refresh();

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Interval = Variables.dbPollingInterval;
            dispatcherTimer.Start();
            dispatcherTimer.IsEnabled = true;

            clockTimer = new DispatcherTimer();
            clockTimer.Tick += ClockTimer_Tick;
            clockTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            clockTimer.Start();
            clockTimer.IsEnabled = true;

            // Days are folded into the hours so that intervals of 24 hours display correctly. For
            // example, a 24 h interval has Days 1 and Hours 0 and shows as "24:00:00".
            labelInterval.Content = (((dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours).ToString("00") + ':' + dispatcherTimer.Interval.Minutes.ToString("00") + ':' + dispatcherTimer.Interval.Seconds.ToString("00"));
            // started is set before the direct call, so the first check runs at once instead of
            // one interval later.
            started = true;
            DispatcherTimer();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (MMLibM.Variables.GoHome)
                Close();
            // Activated also fires on every ordinary focus change. The work below is needed only
            // when coming back from the Edit window, which cleared isVisible.
            if (isVisible)
                return;

            isVisible = true;

            MMLibM.Variables.traceLocale = myClass;

            // The condition holds only when wasPaused is false and isPaused is true, meaning Edit
            // paused a running monitor. A monitor the user had paused before Edit stays paused.
            if (wasPaused != isPaused && !wasPaused) //resumed when coming back from form
                Resume();

            // The list is reloaded because the Edit window may have changed it. RefreshWithPause
            // also re-enables the grid that ButtonEdit_Click disabled.
            RefreshWithPause();
            clockTimer.IsEnabled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //keep last setting for next time

            Variables.dbShowCurrentStatus = false;
            // Saving works like this: All gives true and false, Exceptions only gives true and
            // true, and Latest gives false and false. This is the reverse of the constructor's
            // mapping.
            Variables.dbShowExceptionsOnly = false;
            if (radioShowAll.IsChecked == true || radioShowExceptionsOnly.IsChecked == true)
                Variables.dbShowCurrentStatus = true;
            if (radioShowExceptionsOnly.IsChecked == true)
                Variables.dbShowExceptionsOnly = true;
            // A closed window checks no more; started false also keeps a check that is running
            // from turning the poll timer on again.
            started = false;
            dispatcherTimer?.Stop();
            clockTimer?.Stop();
            Hide();
            Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        private void ButtonHome_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(); //clear
            Instructions instructionsWindow = new(this, "mmdiagnostics-db-monitor");
            instructionsWindow.Show();
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            Resume();
        }

        private void ButtonInterval_Click(object sender, RoutedEventArgs e)
        {
            // Both timers stop while the interval editor is open, so no check or progress update
            // runs during editing.
            dispatcherTimer.IsEnabled = false;

            clockTimer.IsEnabled = false;

            // Days are added in as hours, as in the interval label, so a 24 h interval shows 24
            // rather than 00.
            int i = (dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours;
            textIntervalHours.Text = (i.ToString("00"));
            textIntervalMinutes.Text = (dispatcherTimer.Interval.Minutes.ToString("00"));
            textIntervalSeconds.Text = (dispatcherTimer.Interval.Seconds.ToString("00"));
            labelIntervalMessage.Content = "";

            gridInterval.Visibility = Visibility.Visible;
        }

        private void ButtonIntervalOK_Click(object sender, RoutedEventArgs e)
        {
            textIntervalHours.Text = textIntervalHours.Text.Trim();
            textIntervalMinutes.Text = textIntervalMinutes.Text.Trim();
            textIntervalSeconds.Text = textIntervalSeconds.Text.Trim();
            // A blank field counts as zero, so entering only minutes is enough.
            if (textIntervalHours.Text == "")
                textIntervalHours.Text = "00";
            if (textIntervalMinutes.Text == "")
                textIntervalMinutes.Text = "00";
            if (textIntervalSeconds.Text == "")
                textIntervalSeconds.Text = "00";

            // Each failed check shows its message and returns, leaving the editor open and the
            // timers still off until OK succeeds or Cancel is pressed.
            if (!int.TryParse(textIntervalHours.Text, out int intervalHours) || intervalHours < 0 || intervalHours > 24)
            {
                labelIntervalMessage.Content = ("Invalid hours!");
                return;
            }
            if (!int.TryParse(textIntervalMinutes.Text, out int intervalMinutes) || intervalMinutes < 0 || intervalMinutes > 59)
            {
                labelIntervalMessage.Content = ("Invalid minutes!");
                return;
            }
            if (!int.TryParse(textIntervalSeconds.Text, out int intervalSeconds) || intervalSeconds < 0 || intervalSeconds > 59)
            {
                labelIntervalMessage.Content = ("Invalid seconds!");
                return;
            }
            // 24 hours is allowed only as exactly 24:00:00. For example, 24:00:01 is rejected.
            if (intervalHours == 24)
                if (intervalMinutes > 0 || intervalSeconds > 0)
                {
                    labelIntervalMessage.Content = ("Interval is more than 24 hours!");
                    return;
                }
            // The shortest interval is 30 seconds. For example, 00:00:29 is rejected and 00:00:30
            // is accepted.
            if (intervalHours == 0 && intervalMinutes == 0 && intervalSeconds < 30)
            {
                labelIntervalMessage.Content = ("Interval must be at least 30 seconds!");
                return;
            }
            // The value is stored in Variables, so a later instance of this window uses it when
            // ContentRendered sets its timer.
            Variables.dbPollingInterval = new TimeSpan(0, intervalHours, intervalMinutes, intervalSeconds, 0);
            dispatcherTimer.Interval = Variables.dbPollingInterval;

            labelInterval.Content = (((dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours).ToString("00") + ':' + dispatcherTimer.Interval.Minutes.ToString("00") + ':' + dispatcherTimer.Interval.Seconds.ToString("00"));
            ButtonIntervalEditEnd();
        }

        private void ButtonIntervalCancel_Click(object sender, RoutedEventArgs e)
        {
            ButtonIntervalEditEnd();
        }

        void ButtonIntervalEditEnd()
        {
            gridInterval.Visibility = Visibility.Hidden;

            //must make the time look like the total timer duration up to now
            lastPolled = DateTime.Now;
            // The progress bar restarts from zero because the timer restarts below.
            progressPolling.Value = 0;

            // Re-enabling a DispatcherTimer starts a fresh interval, so the next check is one full
            // interval from now, matching the zeroed progress bar. A paused monitor stays paused.
            dispatcherTimer.IsEnabled = !isPaused;

            clockTimer.IsEnabled = true;
        }

        private void RadioButtonShowAll_Checked(object sender, RoutedEventArgs e)
        {
            // The grid is rebuilt from the whole history, so rows logged under any earlier display
            // choice appear.
            gridMonitorLog.Items.Clear();
            for (int i = 0; i < Variables.dbHistory.Count; i++)
                gridMonitorLog.Items.Add(Variables.dbHistory[i]);
        }

        private void RadioButtonShowExceptions_Checked(object sender, RoutedEventArgs e)
        {
            gridMonitorLog.Items.Clear();
            for (int i = 0; i < Variables.dbHistory.Count; i++)
            {
                // The checks write only "Up (good)" or "Down (bad)", so this keeps the rows whose
                // database was down.
                if (Variables.dbHistory[i].LogStatus != "Up (good)")
                    gridMonitorLog.Items.Add(Variables.dbHistory[i]);
            }
        }

        private void RadioButtonShowLatest_Checked(object sender, RoutedEventArgs e)
        {
            gridMonitorLog.Items.Clear();
            // dbLatest holds only the rows of the most recent check.
            for (int i = 0; i < Variables.dbLatest.Count; i++)
                gridMonitorLog.Items.Add(Variables.dbLatest[i]);
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(); //clear

            // Everything stops before the window hides. The select window takes this window as its
            // parent.
            dispatcherTimer.IsEnabled = false;

            // The clock and the grid are turned on again when Window_Activated runs on return.
            clockTimer.IsEnabled = false;
            gridWhole.IsEnabled = false;

            Hide();
            isVisible = false;

            // wasPaused is recorded before Pause changes isPaused, so Window_Activated can tell
            // whether Edit caused the pause.
            wasPaused = isPaused;

            if (!isPaused)
                Pause();

            DbMonitorSelect selectWindow = new(this);
            Display.CloneWindowCoordinates(this, selectWindow);
            selectWindow.Show();
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(); //clear

            dispatcherTimer.IsEnabled = false;

            clockTimer.IsEnabled = false;

            gridWhole.IsEnabled = false;

            ExportChoices exportChoices = new(this);
            Display.CenterDialogCoordinates(this, exportChoices);
            // ShowDialog blocks until the user chooses. An empty selection means the dialog was
            // cancelled.
            exportChoices.ShowDialog();

            if (exportChoices.exportSelection == "")
                ShowMessage("Export cancelled", false);
            else if (exportChoices.exportSelection == "CSV")
                ExportToCSV(exportChoices.exportSelection);
            else
                ExportReport(exportChoices.exportSelection);

            // The wait restarts after the export, because re-enabling the timer below begins a
            // fresh interval.
            lastPolled = DateTime.Now;
            progressPolling.Value = 0;

            gridWhole.IsEnabled = true;

            dispatcherTimer.IsEnabled = !isPaused;
            clockTimer.IsEnabled = true;
        }

        private void ButtonMonitor_Click(object sender, RoutedEventArgs e)
        {
            // This is a manual check. It does nothing while another check is running or after
            // closing has begun.
            DispatcherTimer();
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshWithPause();
        }

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            // DoEvents below can let another tick run inside this handler. The flag makes such a
            // nested tick return at once.
            if (clockStarted)
                return;
            clockStarted = true;
            DateTime dtNow = DateTime.Now;
            labelClock.Content = (dtNow.Hour.ToString("00") + ':' + dtNow.Minute.ToString("00") + ':' + dtNow.Second.ToString("00"));

            if (!isPaused)
            {
                TimeSpan elapsed = dtNow - lastPolled;
                TimeSpan interval = dispatcherTimer.Interval;
                // The bar shows elapsed time as a percentage of the interval. For example, 45 s of
                // a 90 s interval gives 50. While paused, the bar stays where it stopped.
                float ratio = (float)(elapsed.Ticks) / interval.Ticks * 100;
                progressPolling.Value = (int)ratio;


                System.Windows.Forms.Application.DoEvents();
            }

            System.Windows.Forms.Application.DoEvents();
            clockStarted = false;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer();
        }

        private void DispatcherTimer()
        {
            if (!started)
                return;

            // The DoEvents and Sleep calls inside this method let button clicks and ticks run in
            // the middle of a check. This flag makes those nested calls return without starting a
            // second check.
            if (dispatcherStarted)
                return;

            // Controls and the poll timer are off for the whole check. They are turned back on at
            // the end.
            gridWhole.IsEnabled = false;
            dispatcherTimer.IsEnabled = false;
            dispatcherStarted = true;

            Mouse.OverrideCursor = Cursors.Wait;
            // DoEvents lets the wait cursor and the label changes below appear before the blocking
            // checks begin.
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);

            labelProgressWaiting.Visibility = Visibility.Hidden;
            labelProgressChecking.Visibility = Visibility.Visible;
            progressPolling.Visibility = Visibility.Hidden;
            rectangleChecking.Visibility = Visibility.Visible;

            // Only the Latest view is cleared. All and Exceptions only keep appending rows below
            // earlier checks.
            if (radioShowLatest.IsChecked == true)
            {
                //remove the display at intervals, so the old poll is cleared off the display
                gridMonitorLog.Items.Clear();
            }
            // dbLatest is emptied each time, so after the check it holds only this check's rows.
            Variables.dbLatest.Clear();
            System.Windows.Forms.Application.DoEvents(); Thread.Sleep(500);

            if (lastColor == rowColor)
            {
                if (rowColor == "LightGreen")
                {
                    rowColor = "LightBlue";
                }
                else
                {
                    rowColor = "LightGreen";
                }
            }


            foreach (var db in dbList)
            {
                // An empty status means the connection check succeeded. It becomes "Up (good)"
                // below.
                string status = "";
                // Only mssql and mysql entries are checked; any other access method is
                // skipped and not logged at all.
                if (db.AccessMethod == mssql)
                {
                    if (!DBFunctions.CheckDatabase(db.ConnectionString, false))
                        status = "Down (bad)";
                }
                else if(db.AccessMethod == mysql)
                {
                    if (!DBFunctions.CheckMySQLDatabase(db.ConnectionString, false))
                        status = "Down (bad)";
                }
                else
                    continue;

                DbMonitorModel r = new DbMonitorModel();
                r.RowColor = rowColor;
                r.LogTime = DateTime.Now.ToString();
                r.LogServer = db.DatabaseServer;
                r.LogDatabase = db.DatabaseName;
                if (status == "")
                    r.LogStatus = "Up (good)";
                else
                    r.LogStatus = status;

                // Every checked entry goes into the history and the latest list whatever the
                // display choice, so switching views later shows it.
                Variables.dbHistory.Add(r);

                Variables.dbLatest.Add(r);

                // The row is added to the grid unless Exceptions only is selected and the database
                // is up.
                if (!(radioShowExceptionsOnly.IsChecked == true && status == ""))
                { //list all or list exceptions-only and this is an exception
                    gridMonitorLog.Items.Add(r);
                    lastColor = rowColor;

                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(500);
                }
            }

            // In the All and Exceptions only views, the grid scrolls to the newest row.
            if (radioShowLatest.IsChecked == false)
            {
                if (gridMonitorLog.Items.Count > 0)
                    gridMonitorLog.ScrollIntoView(gridMonitorLog.Items[gridMonitorLog.Items.Count - 1]);
            }

            // lastPolled is reset to the end of the check, so the progress bar measures the next
            // wait from zero.
            lastPolled = DateTime.Now;
            labelLastPoll.Content = (lastPolled.Hour.ToString("00") + ':' + lastPolled.Minute.ToString("00") + ':' + lastPolled.Second.ToString("00"));

            progressPolling.Value = 0;
            labelProgressWaiting.Visibility = Visibility.Visible;
            labelProgressChecking.Visibility = Visibility.Hidden;
            progressPolling.Visibility = Visibility.Visible;
            rectangleChecking.Visibility = Visibility.Hidden;

            // This is cleared before the final DoEvents, so a manual check clicked then can start.
            dispatcherStarted = false;

            Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents(); Thread.Sleep(500);
            // Re-enabling restarts the interval, so the next check comes one full interval after
            // this one finished. A paused or closed monitor stays off.
            dispatcherTimer.IsEnabled = started && !isPaused;
            gridWhole.IsEnabled = true;
        }

        private void Pause()
        {
            // timePaused records when the pause began. The Start button takes the place of Pause.
            dispatcherTimer.IsEnabled = false;
            timePaused = DateTime.Now;
            isPaused = true;
            labelStatus.Content = ("Paused");
            labelStatus.Foreground = Brushes.DarkRed;

            buttonPause.Visibility = Visibility.Hidden;
            buttonStart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// lastPolled ends at the current time, and re-enabling the timer begins a full interval.
        /// The progress bar therefore restarts from zero on resume.
        /// </summary>
        private void Resume()
        {
            TimeSpan ts = DateTime.Now - timePaused;
            lastPolled += ts;

            isPaused = false;
            dispatcherTimer.IsEnabled = true;
            labelStatus.Content = ("Active");
            lastPolled = DateTime.Now;
            labelStatus.Foreground = Brushes.Green;

            buttonPause.Visibility = Visibility.Visible;
            buttonStart.Visibility = Visibility.Hidden;
        }

        private void RefreshWithPause()
        {
            // The status label's text stands for the running state. It reads "Active" exactly when
            // Pause and Resume have left isPaused false.
            if ((string)labelStatus.Content == "Active")
                dispatcherTimer.IsEnabled = false;
            gridWhole.IsEnabled = false;

            Refresh();

            if ((string)labelStatus.Content == "Active")
                dispatcherTimer.IsEnabled = true;
            gridWhole.IsEnabled = true;
        }

        private void Refresh()
        {
            ShowMessage(); //clear

            // ReadList fills dbList by reference. A read failure shows its message. An empty list
            // shows the set-up hint. The count label is updated in every case.
            if (!dbFuncs.ReadList(ref dbList, out string message))
            {
                ShowMessage(message);
            }
            else if (dbList.Count == 0)
            {
                ShowMessage(noFile);
            }

            labelNumDbs.Content = dbList.Count.ToString();
        }

        //allow override of message color (not error)
        private void ShowMessage(string message = "", bool error = true)
        {
            // Called with no arguments, this hides the label. A message that is only whitespace is
            // also hidden.
            labelStatusMsg.Content = "";

            if (!error)
                labelStatusMsg.Background = Brushes.CadetBlue;
            else
                labelStatusMsg.Background = Brushes.Firebrick;

            message = message.Trim();
            if (message == "")
                labelStatusMsg.Visibility = Visibility.Hidden;
            else
                labelStatusMsg.Visibility = Visibility.Visible;
            labelStatusMsg.Content = message;
        }
    }
}
