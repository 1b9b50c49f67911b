/*
 * Polls a list of web addresses on a timer, requests each address once per poll and logs each site
 * as up or as an error in a grid. ContentRendered reads the list through WebMonitorFunctions,
 * creates a polling timer set to the shared interval and a half-second clock timer, then runs a
 * first poll at once. Each later tick calls DispatcherTimer. It switches the timer off, checks
 * every site, adds entries to the shared webHistory and webLatest lists, and switches the timer
 * back on only if the window is still open and not paused. Pause, interval editing, list editing
 * and export each stop the timers and restart them afterwards, and lastPolled drives the progress
 * bar.
 */
using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MineVia
{
    /// <summary>
    /// Interaction logic for WebMonitor.xaml
    /// </summary>
    public partial class WebMonitor : WindowBase
    {
        /// <summary>
        /// Window shown again, and used for window coordinates, when this window closes.
        /// </summary>
        private Window inParent;
        private const string myClass = "WebMonitor";
        /// <summary>
        /// Set true only at the end of ContentRendered and false in Window_Closing; DispatcherTimer
        /// does nothing while it is false, so neither a tick nor the monitor button can poll before
        /// webFuncs and the list exist or after the window closes.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Start time for the progress bar; reset after each poll and whenever the timers restart
        /// after an interval edit, an export or a resume.
        /// </summary>
        private DateTime lastPolled;
        private WebMonitorFunctions webFuncs;
        /// <summary>
        /// True while the user or the Edit button has stopped polling; the clock timer keeps
        /// running but freezes the progress bar.
        /// </summary>
        private bool isPaused = false;
        /// <summary>
        /// Pause state saved just before Edit pauses the monitor, so returning from the edit window
        /// resumes only a monitor that was running.
        /// </summary>
        private bool wasPaused = false;
        /// <summary>
        /// False only between Edit hiding this window and the next activation, which is how
        /// Window_Activated tells a return from editing from an ordinary focus change.
        /// </summary>
        private bool isVisible = true;
        /// <summary>
        /// Re-entry guards: DoEvents inside the handlers can dispatch another tick or click, and
        /// these flags make that nested call return at once.
        /// </summary>
        private bool clockStarted = false;
        private bool dispatcherStarted = false;
        DispatcherTimer clockTimer;
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Colour given to every row of one poll. It flips between LightGreen and LightBlue only if
        /// the last poll actually showed rows. Starting with both fields empty, the first poll sees
        /// them equal and picks LightGreen, and the second poll picks LightBlue. In exceptions-only
        /// mode a poll that shows nothing leaves lastColor behind, so the next poll keeps the same
        /// colour.
        /// </summary>
        private string rowColor = "";
        private string lastColor = "";
        /// <summary>
        /// Filled by Refresh through ReadList; each entry is handed to WebRequest.Create as it
        /// stands.
        /// </summary>
        private List<string> webList = new List<string>();
        /// <summary>
        /// Resume measures paused time from this value.
        /// </summary>
        private DateTime timePaused = DateTime.Now;

        /// <summary>
        /// Shown when the list is read without error but holds no entries.
        /// </summary>
        private const string noFile = "Web list does not exist; use 'Edit' below to set up the list";

        #region LifeCycle

        /// <summary>
        /// Puts the controls in the waiting state; the timers are created later in ContentRendered,
        /// so nothing polls yet.
        /// </summary>
        public WebMonitor(Window parent)
        {
            InitializeComponent();

            // set locale for error trapping
            MMLibM.Variables.traceLocale = myClass;

            inParent = parent;

            lastPolled = DateTime.Now;

            // Time is formatted by hand as two-digit hours, minutes and seconds.
            labelLastPoll.Content = lastPolled.Hour.ToString("00") + ":" + lastPolled.Minute.ToString("00") + ":" + lastPolled.Second.ToString("00");

            // The interval editor panel stays hidden until the Interval button opens it.
            gridInterval.Visibility = Visibility.Hidden;
            labelStatus.Content = "Active";
            buttonStart.Visibility = Visibility.Hidden;
            labelProgressWaiting.Visibility = Visibility.Visible;
            labelProgressChecking.Visibility = Visibility.Hidden;
            progressPolling.Visibility = Visibility.Visible;
            rectangleChecking.Visibility = Visibility.Hidden;

            // set radio buttons
            if (Variables.webShowCurrentStatus == false)
            {
                // Window_Closing stores Show latest as both false, Show all as true/false and Show
                // exceptions only as both true. Setting IsChecked here raises Checked, which fills
                // the grid.
                radioShowLatest.IsChecked = true;
            }
            else if (Variables.webShowExceptionsOnly == false)
            {
                radioShowAll.IsChecked = true;
            }
            else
            {
                radioShowExceptionsOnly.IsChecked = true;
            }

            // An empty message hides the status label.
            ShowMessage("", true);
        }

        /// <summary>
        /// Runs once the window is drawn. webFuncs must exist before Refresh reads the list, and
        /// the list must be read before the first poll. started is set just before the direct
        /// DispatcherTimer call because that method returns at once while started is false.
        /// </summary>
        private void ContentRendered(object sender, EventArgs e)
        {
            webFuncs = new WebMonitorFunctions();

            Refresh();

            // start dispatcher timer

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            // The interval comes from shared Variables, so a value saved by the OK handler is used
            // again the next time this window is created.
            dispatcherTimer.Interval = Variables.webPollingInterval;
            dispatcherTimer.Start();
            dispatcherTimer.IsEnabled = true;

            // start clock timer

            clockTimer = new DispatcherTimer();
            clockTimer.Tick += new EventHandler(ClockTimer_Tick);
            clockTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            clockTimer.Start();
            clockTimer.IsEnabled = true;

            // set polling interval
            labelInterval.Content = ((dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours).ToString("00") + ":" + dispatcherTimer.Interval.Minutes.ToString("00") + ":" + dispatcherTimer.Interval.Seconds.ToString("00");

            started = true;

            // do dispatch processing

            DispatcherTimer();
        }

        // handle main activated

        private void Window_Activated(object sender, EventArgs e)
        {
            // A set GoHome flag closes this window on activation, which runs Window_Closing and
            // shows the parent.
            if (MMLibM.Variables.GoHome == true)
            {
                Close();
            }

            // Ordinary activations end here; only a return from the edit window, which set
            // isVisible false, goes on.
            if (isVisible == true)
            {
                return;
            }

            isVisible = true;

            // set locale for error trapping
            MMLibM.Variables.traceLocale = myClass;

            // True only when the monitor was running before Edit paused it; a monitor the user had
            // already paused stays paused.
            if ((wasPaused != isPaused) && (wasPaused == false))
            {
                Resume();
            }

            // The list is read again because the edit window is where the list is set up.
            RefreshWithPause();
        }

        // handle main closing

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The radio choice is saved as two flags that the constructor reads back.
            Variables.webShowCurrentStatus = false;
            Variables.webShowExceptionsOnly = false;
            if (radioShowAll.IsChecked == true || radioShowExceptionsOnly.IsChecked == true)
            {
                Variables.webShowCurrentStatus = true;
            }
            if (radioShowExceptionsOnly.IsChecked == true)
            {
                Variables.webShowExceptionsOnly = true;
            }

            // A closed window checks no more; started false also keeps a poll that is running
            // from turning the poll timer on again.
            started = false;
            dispatcherTimer?.Stop();
            clockTimer?.Stop();

            // Closing is not cancelled; the window is hidden and the parent is shown in its place.
            Hide();

            Display.RestoreWindowCoordinates(this, inParent);

            inParent.Show();
        }

        #endregion LifeCycle

        #region ButtonClick

        private void ButtonHome_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage();

            // Opened without blocking, so polling continues while the instructions are shown.
            Instructions instructionsForm = new Instructions(this, "pelvobex-web-monitor");
            instructionsForm.Show();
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
            // Both timers stay off while the interval panel is open, so no poll starts and the bar
            // stays still. An invalid entry returns with the panel still open and the timers still
            // off. Only OK with valid values, or Cancel, reaches ButtonIntervalEditEnd, which
            // resets lastPolled and turns the timers back on (the poll timer only when not paused).
            dispatcherTimer.IsEnabled = false;
            clockTimer.IsEnabled = false;

            // Days are added back as 24 hours so that an interval of exactly 24 hours edits as 24,
            // not 00.
            int hours = (dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours;
            textIntervalHours.Text = hours.ToString("00");
            textIntervalMinutes.Text = dispatcherTimer.Interval.Minutes.ToString("00");
            textIntervalSeconds.Text = dispatcherTimer.Interval.Seconds.ToString("00");
            labelIntervalMessage.Content = "";

            gridInterval.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Blank fields count as zero. The values are then checked in turn and the first failure
        /// leaves its message and keeps the panel open. Allowed range is 30 seconds to 24 hours:
        /// 00:00:29 is refused, 00:00:30 and 00:01:00 pass, 24:00:00 passes and 24:00:01 is
        /// refused.
        /// </summary>
        private void ButtonIntervalOK_Click(object sender, RoutedEventArgs e)
        {
            textIntervalHours.Text = textIntervalHours.Text.Trim();
            textIntervalMinutes.Text = textIntervalMinutes.Text.Trim();
            textIntervalSeconds.Text = textIntervalSeconds.Text.Trim();

            if (textIntervalHours.Text == "")
            {
                textIntervalHours.Text = "00";
            }
            if (textIntervalMinutes.Text == "")
            {
                textIntervalMinutes.Text = "00";
            }
            if (textIntervalSeconds.Text == "")
            {
                textIntervalSeconds.Text = "00";
            }

            int hours;
            // TryParse fails on non-numeric text; hours may be 0 to 24, and 24 is checked further
            // below.
            if (int.TryParse(textIntervalHours.Text, out hours) == false || hours < 0 || hours > 24)
            {
                labelIntervalMessage.Content = "Invalid hours!";
                return;
            }

            int minutes;
            if (int.TryParse(textIntervalMinutes.Text, out minutes) == false || minutes < 0 || minutes > 59)
            {
                labelIntervalMessage.Content = "Invalid minutes!";
                return;
            }

            int seconds;
            if (int.TryParse(textIntervalSeconds.Text, out seconds) == false || seconds < 0 || seconds > 59)
            {
                labelIntervalMessage.Content = "Invalid seconds!";
                return;
            }

            if (hours == 24)
            {
                if (minutes > 0 || seconds > 0)
                {
                    labelIntervalMessage.Content = "Interval is more than 24 hours!";
                    return;
                }
            }
            // The 30-second floor applies only when hours and minutes are both zero, since any
            // non-zero hour or minute already exceeds it.
            if (hours == 0)
            {
                if (minutes == 0)
                {
                    if (seconds < 30)
                    {
                        labelIntervalMessage.Content = "Interval must be at least 30 seconds!";
                        return;
                    }
                }
            }

            // save new interval

            Variables.webPollingInterval = new TimeSpan(0, hours, minutes, seconds, 0);
            // A 24-hour value becomes one day inside the TimeSpan, which is why every display adds
            // Days times 24.
            dispatcherTimer.Interval = Variables.webPollingInterval;

            // set polling interval
            labelInterval.Content = ((dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours).ToString("00") + ":" + dispatcherTimer.Interval.Minutes.ToString("00") + ":" + dispatcherTimer.Interval.Seconds.ToString("00");

            // The new interval takes effect when ButtonIntervalEditEnd turns the poll timer back
            // on, because enabling a DispatcherTimer starts its interval over.
            ButtonIntervalEditEnd();
        }

        private void ButtonIntervalCancel_Click(object sender, RoutedEventArgs e)
        {
            ButtonIntervalEditEnd();
        }

        // escape from config interval editing

        private void ButtonIntervalEditEnd()
        {
            // Shared end of OK and Cancel: hides the panel and restarts the countdown from now.
            gridInterval.Visibility = Visibility.Hidden;

            // restart polling

            lastPolled = DateTime.Now;
            // With lastPolled set to now and the bar at zero, the bar shows progress toward the
            // restarted timer's next tick.
            progressPolling.Value = 0;

            // A paused monitor stays paused.
            dispatcherTimer.IsEnabled = !isPaused;
            clockTimer.IsEnabled = true;
        }

        /// <summary>
        /// Shows the whole shared history in the order the entries were added; Checked fires only
        /// when this button becomes checked.
        /// </summary>
        private void RadioButtonShowAll_Checked(object sender, RoutedEventArgs e)
        {
            // fill display grid

            gridMonitorLog.Items.Clear();

            for (int i = 0; i < Variables.webHistory.Count; i++)
            {
                gridMonitorLog.Items.Add(Variables.webHistory[i]);
            }
        }

        private void RadioButtonShowExceptions_Checked(object sender, RoutedEventArgs e)
        {
            // fill display grid

            gridMonitorLog.Items.Clear();

            for (int i = 0; i < Variables.webHistory.Count; i++)
            {
                // Anything other than this exact text counts as an exception, including "Down
                // (bad)" and request error messages; it must match the text written in
                // DispatcherTimer.
                if (Variables.webHistory[i].LogStatus != "Up (good)")
                {
                    gridMonitorLog.Items.Add(Variables.webHistory[i]);
                }
            }
        }

        /// <summary>
        /// Shows only the entries from the latest poll, since webLatest is cleared at the start of
        /// each poll.
        /// </summary>
        private void RadioButtonShowLatest_Checked(object sender, RoutedEventArgs e)
        {
            // fill display grid

            gridMonitorLog.Items.Clear();

            for (int i = 0; i < Variables.webLatest.Count; i++)
            {
                gridMonitorLog.Items.Add(Variables.webLatest[i]);
            }
        }

        /// <summary>
        /// Hides this window, pauses polling and opens the list editor with this window as its
        /// parent; Window_Activated undoes the pause on return.
        /// </summary>
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage();

            Hide();
            isVisible = false;

            // Saved before pausing, so a pause the user chose before editing is kept afterwards.
            wasPaused = isPaused;
            if (isPaused == false)
            {
                Pause();
            }

            WebMonitorEdit webEdit = new WebMonitorEdit(this);
            Display.CloneWindowCoordinates(this, webEdit);

            webEdit.Show();
        }

        // handle 'Export'

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage();

            // The timers and the whole grid are switched off while the modal dialog and the export
            // run, so no tick can poll and change the grid rows being exported.
            dispatcherTimer.IsEnabled = false;
            clockTimer.IsEnabled = false;
            gridWhole.IsEnabled = false;

            ExportChoices formChoices = new ExportChoices(this);
            Display.CenterDialogCoordinates(this, formChoices);
            formChoices.ShowDialog();
            // An empty selection means the dialog was cancelled. "CSV" goes to ExportToCSV, and
            // every other choice goes to ExportReport, whose switch picks the final action.
            if (formChoices.exportSelection == "")
            {
                ShowMessage("Export cancelled", false);
            }
            else
            {
                if (formChoices.exportSelection == "CSV")
                {
                    ExportToCSV(formChoices.exportSelection);
                }
                else
                {
                    ExportReport(formChoices.exportSelection);
                }
            }

            // restart polling

            lastPolled = DateTime.Now;
            progressPolling.Value = 0;
            gridWhole.IsEnabled = true;
            dispatcherTimer.IsEnabled = !isPaused;
            clockTimer.IsEnabled = true;
        }

        // handle hidden 'monitor' button

        private void ButtonMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Forces a poll now; the started and dispatcherStarted checks stop it from running
            // before rendering, after closing or during another poll.
            DispatcherTimer();
        }

        // handle 'Refresh'

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reads the list again, keeping polling off while it is read.
            RefreshWithPause();
        }

        #endregion ButtonClick

        #region Timers

        // handle clock timer

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            // DoEvents below can dispatch another tick before this one finishes; the flag makes
            // that nested tick return.
            if (clockStarted == true)
            {
                return;
            }
            clockStarted = true;

            DateTime now = DateTime.Now;
            labelClock.Content = now.Hour.ToString("00") + ":" + now.Minute.ToString("00") + ":" + now.Second.ToString("00");

            // update progress status

            if (isPaused == false)
            {
                // Progress is the elapsed share of the interval as a percentage: with a 60-second
                // interval and 15 seconds since lastPolled, the ratio is 25.
                TimeSpan elapsed = now - lastPolled;

                TimeSpan interval = dispatcherTimer.Interval;

                float ratio = ((float)elapsed.Ticks / interval.Ticks) * 100;

                progressPolling.Value = (int)ratio;

                System.Windows.Forms.Application.DoEvents();
            }

            System.Windows.Forms.Application.DoEvents();
            clockStarted = false;
        }

        // handle dispatcher timer

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer();
        }

        // do polling dispatch

        private void DispatcherTimer()
        {
            if (started == false)
            {
                return;
            }
            // DoEvents below can run another tick or the monitor button mid-poll; this flag makes
            // that call return.
            if (dispatcherStarted == true)
            {
                return;
            }

            // set processing flag

            gridWhole.IsEnabled = false;
            // Turned off for the whole poll, so ticks do not pile up while slow requests run.
            dispatcherTimer.IsEnabled = false;

            dispatcherStarted = true;

            // disable polling processing

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);

            labelProgressWaiting.Visibility = Visibility.Hidden;
            labelProgressChecking.Visibility = Visibility.Visible;
            progressPolling.Visibility = Visibility.Hidden;
            rectangleChecking.Visibility = Visibility.Visible;

            // clear log for latest entries

            if (radioShowLatest.IsChecked == true)
            {
                // The Latest view shows only this poll, so its old rows go; the other views keep
                // adding to the bottom.
                gridMonitorLog.Items.Clear();
            }

            // clear webLatest list

            Variables.webLatest.Clear();

            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(500);

            // Flips the colour only if the last poll's rows reached the grid (see lastColor).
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
            // Requests run one after another, each waiting up to webTimeout (WebRequest.Timeout is
            // in milliseconds), so a poll takes longer as the list grows.
            foreach (string website in webList)
            {
                string webStatus = "";
                try
                {
                    // check for existence

                    WebRequest request = WebRequest.Create(website);
                    request.Timeout = Variables.webTimeout;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // A response that is missing or not 200 OK is recorded as "Down (bad)"; HTTP
                    // error statuses usually throw a WebException instead, which lands in the
                    // catch below.
                    if (response == null || response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        webStatus = "Down (bad)";
                    }
                    response?.Close();
                }
                catch (Exception ex)
                {
                    // The exception text becomes the status, so an unreachable site or a bad
                    // address counts as an exception in the filters.
                    webStatus = ex.Message;
                }

                // process log entry

                WebMonitorModel logEntry = new WebMonitorModel();
                logEntry.RowColor = rowColor;
                logEntry.LogTime = DateTime.Now.ToString();
                logEntry.LogWebsite = website;
                // An empty status means no error was recorded for this site.
                if (webStatus == "")
                {
                    logEntry.LogStatus = "Up (good)";
                }
                else
                {
                    logEntry.LogStatus = webStatus;
                }

                // add log to history

                Variables.webHistory.Add(logEntry);

                // add log to latest

                Variables.webLatest.Add(logEntry);

                // add log to grid

                if (radioShowExceptionsOnly.IsChecked == true)
                {
                    if (webStatus != "")
                    {
                        // add if exception and 'show exceptions only'

                        gridMonitorLog.Items.Add(logEntry);
                        lastColor = rowColor;

                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(500);
                    }
                }
                else
                {
                    // add all if 'show all'

                    gridMonitorLog.Items.Add(logEntry);
                    lastColor = rowColor;

                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(500);
                }
            }

            // scroll to last row

            if (radioShowLatest.IsChecked == false && gridMonitorLog.Items.Count > 0)
            {
                gridMonitorLog.ScrollIntoView(gridMonitorLog.Items[gridMonitorLog.Items.Count - 1]);
            }

            // interval update

            lastPolled = DateTime.Now;

            labelLastPoll.Content = lastPolled.Hour.ToString("00") + ":" + lastPolled.Minute.ToString("00") + ":" + lastPolled.Second.ToString("00");

            // enable polling processing

            progressPolling.Value = 0;
            labelProgressWaiting.Visibility = Visibility.Visible;
            labelProgressChecking.Visibility = Visibility.Hidden;
            progressPolling.Visibility = Visibility.Visible;
            rectangleChecking.Visibility = Visibility.Hidden;

            dispatcherStarted = false;
            Mouse.OverrideCursor = null;

            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(500);

            // restart dispatcher timer, unless the window was closed during the poll

            dispatcherTimer.IsEnabled = started && !isPaused;

            // clear processing flag

            gridWhole.IsEnabled = true;
        }

        // pause dispatcher timer

        private void Pause()
        {
            // Stops only the poll timer; the clock timer keeps the time running while the progress
            // bar stops.
            dispatcherTimer.IsEnabled = false;
            isPaused = true;

            labelStatus.Content = "Paused";
            labelStatus.Foreground = Brushes.DarkRed;
            buttonPause.Visibility = Visibility.Hidden;
            buttonStart.Visibility = Visibility.Visible;
        }

        // resume dispatcher timer

        private void Resume()
        {
            // lastPolled ends up as the current time, so the bar starts from zero; enabling the
            // timer starts a full interval before the next poll.
            TimeSpan pausedTime = DateTime.Now - timePaused;
            lastPolled = lastPolled.Add(pausedTime);
            isPaused = false;
            dispatcherTimer.IsEnabled = true;

            labelStatus.Content = "Active";
            lastPolled = DateTime.Now;
            labelStatus.Foreground = Brushes.Green;
            buttonPause.Visibility = Visibility.Visible;
            buttonStart.Visibility = Visibility.Hidden;
        }

        // refresh with pause

        private void RefreshWithPause()
        {
            // disable polling if active

            bool wasActive = false;
            // Uses the status label text to tell whether polling was on; Pause shows "Paused"
            // there instead.
            if ((string)labelStatus.Content == "Active")
            {
                wasActive = true;
                dispatcherTimer.IsEnabled = false;
            }

            // disable polling processing

            gridWhole.IsEnabled = false;

            // refresh files

            Refresh();

            // restart polling if was active

            if (wasActive == true)
            {
                dispatcherTimer.IsEnabled = true;
            }
            gridWhole.IsEnabled = true;
        }

        #endregion Timers

        #region Display

        // refresh list of web sites

        private void Refresh()
        {
            ShowMessage();

            string error;
            // ReadList fills webList by reference. A failure shows its error text, and an empty
            // list shows the noFile hint. The count label is updated in every case.
            if (webFuncs.ReadList(ref webList, out error) == false)
            {
                ShowMessage(error);
            }
            else if (webList.Count == 0)
            {
                ShowMessage(noFile);
            }

            labelNumWebs.Content = webList.Count.ToString();
        }

        // generate export report

        private void ExportReport(string func)
        {
            // Each ExportFunctions call returns false on failure and leaves text in outMessage.
            // Every false is turned into an exception, so the one catch shows the message and logs
            // it.
            try
            {
                string[] columns = new string[] { "Date/Time", "Website", "Status" };

                // fill worksheet

                int cols = columns.Length;
                string autoFitRange = "A:C";

                ExportFunctions ef = new ExportFunctions();

                // Start reports through its return value and through ok; either being false stops
                // the export.
                if (ef.Start(func, out bool ok, true) == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }
                if (ok == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }

                if (ef.Title("Web Monitor Log", 30, 14) == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }
                // The title on row 1 is merged across all three columns.
                if (ef.Merge(1, cols) == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }
                if (ef.DataRow(cols, columns) == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }
                if (ef.HeadingFont() == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }

                // Rows come from the grid, so the export holds only what the current view shows,
                // not the whole history.
                foreach (WebMonitorModel webRow in gridMonitorLog.Items)
                {
                    string[] items = new string[] { "", "", "" };
                    // Pre-increment fills positions 0, 1 and 2 in column order.
                    int index = -1;
                    items[++index] = webRow.LogTime.ToString();
                    items[++index] = webRow.LogWebsite;
                    items[++index] = webRow.LogStatus;

                    if (ef.DataRow(cols, items) == false)
                    {
                        throw new ArgumentException(ef.outMessage);
                    }
                }

                // fill remainder of worksheet

                if (ef.AutoFit(autoFitRange) == false)
                {
                    throw new ArgumentException(ef.outMessage);
                }
                // The selection decides the final step; a selection not listed ends the export
                // without saving.
                switch (func)
                {
                    case "Worksheet":
                        if (ef.Workbook() == false)
                        {
                            throw new ArgumentException(ef.outMessage);
                        }
                        break;
                    case "Excel":
                        if (ef.SaveAs() == false)
                        {
                            throw new ArgumentException(ef.outMessage);
                        }
                        break;
                    case "CSV":
                        if (ef.SaveAs() == false)
                        {
                            throw new ArgumentException(ef.outMessage);
                        }
                        break;
                    case "Print":
                        if (ef.Print() == false)
                        {
                            throw new ArgumentException(ef.outMessage);
                        }
                        break;
                    default:
                        if (ef.End(false) == false)
                        {
                            throw new ArgumentException(ef.outMessage);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                LogMessage.Log(new LogMessageModel
                {
                    Location = myClass,
                    Message = ex.Message
                });
            }
        }

        // export messages to CSV location

        private void ExportToCSV(string func)
        {
            try
            {
                string[] columns = new string[] { "Date/Time", "Website", "Status" };

                // fill content of CSV

                int cols = columns.Length;

                // Writes the same header and grid rows as ExportReport, one CSV row per grid item,
                // with no title, merge or fit steps.
                MMLibM.ExportToCSV ec = new MMLibM.ExportToCSV();

                if (ec.Start(func, true) == false)
                {
                    throw new ArgumentException(ec.outMessage);
                }

                // write header row

                if (ec.DataRow(cols, columns) == false)
                {
                    throw new ArgumentException(ec.outMessage);
                }

                // write message data rows

                foreach (WebMonitorModel webRow in gridMonitorLog.Items)
                {
                    string[] items = new string[] { "", "", "" };
                    int index = -1;
                    items[++index] = webRow.LogTime.ToString();
                    items[++index] = webRow.LogWebsite;
                    items[++index] = webRow.LogStatus;

                    if (ec.DataRow(cols, items) == false)
                    {
                        throw new ArgumentException(ec.outMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                LogMessage.Log(new LogMessageModel
                {
                    Location = myClass,
                    Message = ex.Message
                });
            }
        }

        // display status message

        private void ShowMessage(string message = "", bool error = true)
        {
            // Defaults show an empty error message, which clears the status line. Errors get a
            // Firebrick background and notices a CadetBlue one. Text that is empty after trimming
            // hides the label.
            labelStatusMsg.Content = "";
            if (error == false)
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

        #endregion Display
    }
}
