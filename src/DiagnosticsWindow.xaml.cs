/*
 * Main diagnostics window: it starts the application's services, restores saved window placement
 * and polling settings, and then acts as a hub that opens database and web monitoring windows, log
 * viewers and modal check dialogs. The constructor reads user run-config keys into shared
 * Variables, and Window_Closing writes the same keys back, so the two must stay in step.
 * ContentRendered runs a blocking database probe after the window first paints and disables the
 * error-log button when it fails. Child windows hide this window and clear isVisible, and
 * Window_Activated uses that flag to show a returning message once when focus comes back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Forms;

using MMLibD;
using MMLibL;
using MMLibM;
using MMLibW;

namespace MineVia
{
  /// <summary>
  /// Interaction logic for DiagnosticsWindow.xaml
  /// </summary>
  public partial class DiagnosticsWindow : WindowBase
  {
    /// <summary>
    /// Written to the shared trace locale each time this window is activated, so tracing is tagged
    /// with this window again after a child window closes.
    /// </summary>
    private string myName = "DiagnosticsWindow";
    /// <summary>
    /// Cleared whenever this window hides itself to show a child window; Window_Activated checks it
    /// to tell a return from a child apart from an ordinary focus change.
    /// </summary>
    private bool isVisible = true;

    public DiagnosticsWindow()
    {
      // These handlers are registered before InitializeComponent, so failures during startup are
      // also logged and shown.
      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
      System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(
          Application_ThreadException);
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(
          CurrentDomain_UnhandledException);

      InitializeComponent();
      MMLibM.Variables.traceLocale = "DiagnosticsWindow";
      MMLibD.Variables.clientIsWindowsApp = true;

      labelLegal1.Content = Constants.copyright + "  -  All Rights Reserved";
      labelLegal2.Content = "'DalraDor', 'DalraDor Diagnostics' and 'MMDiagnostics' are trademarks of DalraDor LLC";

      //--------------------------------------------------------------------
      // Start up services and client.
      //--------------------------------------------------------------------
      StartupAppReturn startupReturn = new StartupApplicationSimpleDriver().
          LetsGo(this, "MMSupport", "MMDiagnostics", Constants.applicationName, Constants.executableName, false);

      // On failure the window closes and the constructor returns at once, so no saved placement or
      // polling settings are read.
      if (!startupReturn.ReturnStatus)
      {
        string failedLocation;

        // An empty failure location is replaced by a fixed marker, so the message always ends with
        // some location text.
        if (startupReturn.FailedLocation == "")
        {
          failedLocation = "(####)";
        }
        else
        {
          failedLocation = startupReturn.FailedLocation;
        }

        MMLibM.MessageBox.Show(this, "Application startup failed! Contact your administrator.  " +
            failedLocation);
        this.Close();
        return;
      }

      // Restore previous window size and position
      if (new UserRunConfig().Restore(this) == false)
      {
        // Centering is used only when no earlier size and position could be restored.
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }

      // Each part starts at zero and stays zero when its key is missing, empty or not a valid
      // integer, because TryParse writes 0 on failure.
      int hours = 0, minutes = 0, seconds = 0;
      int hoursWeb = 0, minutesWeb = 0, secondsWeb = 0;

      foreach (RunConfigModel q in RunConfig.otherUserConfig)
      {
        // Keys not named here are ignored. The show flags become true only for a case-insensitive
        // "true", and any other text sets them to false.
        switch (q.Keyword)
        {
          case "DbPollingHours":
            if (q.Value == "")
            {
              // Inside the switch, continue moves on to the next config entry and leaves the part
              // at its current value.
              continue;
            }

            Int32.TryParse(q.Value, out hours);
            break;

          case "DbPollingMinutes":
            if (q.Value == "")
            {
              continue;
            }

            Int32.TryParse(q.Value, out minutes);
            break;

          case "DbPollingSeconds":
            if (q.Value == "")
            {
              continue;
            }

            Int32.TryParse(q.Value, out seconds);
            break;

          case "DbShowCurrentStatus":
            if (q.Value.ToLower() == "true")
            {
              Variables.dbShowCurrentStatus = true;
            }
            else
            {
              Variables.dbShowCurrentStatus = false;
            }
            break;

          case "DbShowExceptionsOnly":
            if (q.Value.ToLower() == "true")
            {
              Variables.dbShowExceptionsOnly = true;
            }
            else
            {
              Variables.dbShowExceptionsOnly = false;
            }
            break;

          case "WebPollingHours":
            if (q.Value == "")
            {
              continue;
            }

            Int32.TryParse(q.Value, out hoursWeb);
            break;

          case "WebPollingMinutes":
            if (q.Value == "")
            {
              continue;
            }

            Int32.TryParse(q.Value, out minutesWeb);
            break;

          case "WebPollingSeconds":
            if (q.Value == "")
            {
              continue;
            }

            Int32.TryParse(q.Value, out secondsWeb);
            break;

          case "WebShowCurrentStatus":
            if (q.Value.ToLower() == "true")
            {
              Variables.webShowCurrentStatus = true;
            }
            else
            {
              Variables.webShowCurrentStatus = false;
            }
            break;

          case "WebShowExceptionsOnly":
            if (q.Value.ToLower() == "true")
            {
              Variables.webShowExceptionsOnly = true;
            }
            else
            {
              Variables.webShowExceptionsOnly = false;
            }
            break;

        }
      }

      // Hours above 23 are accepted, so a stored 26 hours gives an interval of 1 day and 2 hours.
      TimeSpan ts = new TimeSpan(hours, minutes, seconds);

      // An interval outside the allowed range, including the all-zero one from missing keys, is
      // discarded and the existing database polling interval is kept.
      if (ts >= Constants.minInterval && ts <= Constants.maxInterval)
      {
        Variables.dbPollingInterval = ts;
      }

      TimeSpan tsWeb = new TimeSpan(hoursWeb, minutesWeb, secondsWeb);

      // Same range check as the database interval; an out-of-range web interval leaves the current
      // web value in place.
      if (tsWeb >= Constants.minInterval && tsWeb <= Constants.maxInterval)
      {
        Variables.webPollingInterval = tsWeb;
      }

      ShowMessage("");
    }

    /// <summary>
    /// Trap thread exceptions.
    /// </summary>
    private static void Application_ThreadException(object sender,
        System.Threading.ThreadExceptionEventArgs e)
    {
      // Shared pattern of both handlers: the message goes to the console, a message box and the
      // activity log, followed by two fixed log lines.
      string msg = e.Exception.Message +
          " Please see application log and contact support.";

      Console.WriteLine(msg);

      System.Windows.Forms.MessageBox.Show(msg, "Unhandled Thread Exception");

      MMLibL.LogToFile.LogActivity(msg);
      MMLibL.LogToFile.LogActivity("An error was encountered; please contact support");
      MMLibL.LogToFile.LogActivity("*** Fatal Error ***");
    }

    /// <summary>
    /// Trap UI exceptions.
    /// </summary>
    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      string msg = (e.ExceptionObject as Exception).Message +
          " Please see application log and contact support.";

      Console.WriteLine(msg);

      System.Windows.Forms.MessageBox.Show(msg, "Unhandled UI Exception");

      MMLibL.LogToFile.LogActivity(msg);
      MMLibL.LogToFile.LogActivity("An error was encountered; please contact support");
      MMLibL.LogToFile.LogActivity("*** Fatal Error ***");
    }

    private void ContentRendered(object sender, EventArgs e)
    {
      // The whole grid is disabled and a wait cursor is set, because the database probe below
      // blocks the UI thread.
      gridWhole.IsEnabled = false;

      ShowMessage("Please wait while we prepare the application...");

      System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

      // DoEvents and the short sleep let the wait message and cursor paint before the blocking
      // probe starts.
      System.Windows.Forms.Application.DoEvents();
      System.Threading.Thread.Sleep(300);

      // The company id is fixed at 1 before the database check runs.
      MMLibM.Variables.companyId = 1;

      CheckDatabase();

      // Only the error-log button and its label depend on the database here; all other buttons
      // stay enabled after a failed probe.
      if (Variables.databaseAvailable == false)
      {
        buttonErrorLogs.IsEnabled = false;
        labelErrorLogs.IsEnabled = false;
      }

      gridWhole.IsEnabled = true;

      ShowMessage("");

      System.Windows.Input.Mouse.OverrideCursor = null;

      // Pumps messages again so the cleared status line and the normal cursor show right away.
      System.Windows.Forms.Application.DoEvents();
      System.Threading.Thread.Sleep(300);
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // save polling defaults
      UserRunConfig urcDefault = new UserRunConfig();
      // The whole hours (Days*24+Hours, so 24:00:00 stores 24), minutes and seconds are stored.
      // The constructor rebuilds the interval from these three keys on the next start.
      urcDefault.StoreOther("DbPollingHours", ((Variables.dbPollingInterval.Days * 24) + Variables.dbPollingInterval.Hours).ToString());
      // Minutes and seconds are the TimeSpan components (0 to 59), not totals, so together with
      // the hours key they rebuild the exact interval.
      urcDefault.StoreOther("DbPollingMinutes", Variables.dbPollingInterval.Minutes.ToString());
      urcDefault.StoreOther("DbPollingSeconds", Variables.dbPollingInterval.Seconds.ToString());
      // bool.ToString writes "True" or "False", which the constructor reads back through its
      // lower-cased comparison with "true".
      urcDefault.StoreOther("DbShowCurrentStatus", Variables.dbShowCurrentStatus.ToString());
      urcDefault.StoreOther("DbShowExceptionsOnly", Variables.dbShowExceptionsOnly.ToString());

      urcDefault.StoreOther("WebPollingHours", ((Variables.webPollingInterval.Days * 24) + Variables.webPollingInterval.Hours).ToString());
      urcDefault.StoreOther("WebPollingMinutes", Variables.webPollingInterval.Minutes.ToString());
      urcDefault.StoreOther("WebPollingSeconds", Variables.webPollingInterval.Seconds.ToString());
      urcDefault.StoreOther("WebShowCurrentStatus", Variables.webShowCurrentStatus.ToString());
      urcDefault.StoreOther("WebShowExceptionsOnly", Variables.webShowExceptionsOnly.ToString());

      // Saving happens before the exit call, so the settings are stored on every close, including
      // Exit from the menu.
      Shutdown.ExitApplication(this, 0);
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      // Window takes focus
      MMLibM.Variables.traceLocale = myName;
      // GoHome is reset each time this window gains focus.
      MMLibM.Variables.GoHome = false;

      if (isVisible == true)
      {
        // Ordinary focus changes while the window is already visible leave the status line
        // untouched.
        return; // nothing extra to do
      }

      isVisible = true;
      ShowMessage(MMLibM.Variables.homeReturningMessage);
      // Cleared after showing, so a returning message appears only once.
      MMLibM.Variables.homeReturningMessage = "";
    }

    // Local events
    private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      // The instructions window is modeless, so this window stays usable while it is open.
      Instructions wi = new Instructions(this, "mmdiagnostics-home");
      wi.Show();
    }

    // Menus
    private void ButtonMenuAbout_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.About(this);
    }

    private void ButtonMenuContactDalraDor_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.ContactDalraDor(this);
    }

    private void ButtonMenuExit_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void ButtonMenuHelp_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.Help(this);
    }

    private void ButtonMenuInstructions_Click(object sender, RoutedEventArgs e)
    {
      // The menu entry reuses the button handler, so both open the same instructions page.
      ButtonInstructions_Click(sender, e);
    }

    private void ButtonMenuOverview_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.Overview(this);
    }

    private void ButtonMenuLegal_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
    }

    private void ButtonMenuLicenseAgreement_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.LicenseAgreement(this);
    }

    private void ButtonMenuDalraDorWebsite_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.DalraDorWebsite(this);
    }

    private void ButtonMenuMessages_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.Messages(this);
    }

    private void ButtonMenuMessagePrefer_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.MessagePrefer(this);
    }

    private void ButtonMenuNews_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.News(this);
    }

    private void ButtonMenuPrivacy_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.Privacy(this);
    }

    private void ButtonMenuSystem_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.System(this);
    }

    private void ButtonMenuUpdates_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.Updates(this);
    }

    private void ButtonMenuUserGuide_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      Menu.UserGuide(this);
    }

    // Your account
    private void ButtonCompany_Click(object sender, RoutedEventArgs e)
    {
    }

    private void ButtonContacts_Click(object sender, RoutedEventArgs e)
    {
    }

    private void ButtonLicenses_Click(object sender, RoutedEventArgs e)
    {
    }

    private void ButtonAccountEdit_Click(object sender, RoutedEventArgs e)
    {
    }

    // Run stats
    private void ButtonRunHistory_Click(object sender, RoutedEventArgs e)
    {
    }

    private void ButtonRunLogs_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      // Pattern shared by the monitor and log buttons: hide this window, mark it hidden, hand this
      // window to the child, copy this window's position and size to it, and show it without
      // blocking.
      this.Hide();
      isVisible = false;
      LogExecutionLogFiles wleff = new LogExecutionLogFiles(this);
      Display.CloneWindowCoordinates(this, wleff);
      wleff.Show();
    }

    private void ButtonErrorLogs_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      this.Hide();
      isVisible = false;
      LogSystemErrors wlse = new LogSystemErrors(this);
      Display.CloneWindowCoordinates(this, wlse);
      wlse.Show();
    }

    // Databases
    private void ButtonSQLServer_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      // Pattern shared by the dialog buttons: the grid is disabled while the modal dialog is open
      // and enabled again once ShowDialog returns.
      gridWhole.IsEnabled = false;
      DbLookupDialog d = new DbLookupDialog(this);
      Display.CenterDialogCoordinates(this, d);
      d.ShowDialog();
      gridWhole.IsEnabled = true;
    }

    private void ButtonDataProtection_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      gridWhole.IsEnabled = false;
      DbProtectionDialog d = new DbProtectionDialog(this);
      Display.CenterDialogCoordinates(this, d);
      d.ShowDialog();
      gridWhole.IsEnabled = true;
    }

    private void ButtonMonitorDatabase_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      this.Hide();
      isVisible = false;
      DbMonitor mdbm = new DbMonitor(this);
      Display.CloneWindowCoordinates(this, mdbm);
      mdbm.Show();
    }

    // Web connections
    private void ButtonInternetStatus_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      gridWhole.IsEnabled = false;
      WebCheckServiceDialog d = new WebCheckServiceDialog(this);
      Display.CenterDialogCoordinates(this, d);
      d.ShowDialog();
      gridWhole.IsEnabled = true;
    }

    private void ButtonMonitorWebsite_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("");
      this.Hide();
      isVisible = false;
      WebMonitor mweb = new WebMonitor(this);
      Display.CloneWindowCoordinates(this, mweb);
      mweb.Show();
    }

    // Utilities -----------------------------------------------------
    private void CheckDatabase()
    {
      // The database counts as available only if the connection opens and a trivial query can be
      // read through; any exception marks it unavailable.
      using (SqlConnection sqlConnection1 = new SqlConnection(
          Variables.connectionString))
      {
        try
        {
          sqlConnection1.Open();

          SqlCommand cmd = sqlConnection1.CreateCommand();
          cmd.Connection = sqlConnection1;
          cmd.CommandText =
              "SELECT CURRENT_TIMESTAMP; ";

          using (SqlDataReader reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              // The returned value is not used; reading it only proves the query ran and gave back
              // a date-time value.
              reader.GetDateTime(0);
            }

            reader.Close();
          }

          sqlConnection1.Close();

          Variables.databaseAvailable = true;
        }
        catch (Exception)
        {
          Variables.databaseAvailable = false;
        }
      }

      // Figure out database name
      int ix = Variables.connectionString.ToLower().IndexOf("initial catalog=");

      // With no catalog key in the connection string, databaseName keeps its previous value.
      if (ix < 0)
      {
        return; // nothing to do
      }

      // Skips the 16 characters of the key. For "Data Source=x;Initial Catalog=Mine;User ID=u" the
      // remainder starts "Mine;User ID=u", and cutting at the first semicolon gives "Mine" in its
      // original casing.
      ix += 16;
      string s = Variables.connectionString.Substring(ix);
      ix = s.IndexOf(";");

      // If the catalog is the last setting and has no trailing semicolon, the whole remainder is
      // taken as the name.
      Variables.databaseName = ix < 0 ? s : s.Substring(0, ix);
    }

    /// <summary>
    /// Every call in this window leaves error at its default of true, so any shown message gets the
    /// red background.
    /// </summary>
    private void ShowMessage(string message, bool error = true)
    {
      labelStatusMsg.Content = "";

      if (error)
      {
        labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
      }
      else
      {
        labelStatusMsg.Background = System.Windows.Media.Brushes.CadetBlue;
      }

      // The text is trimmed, so a message of only spaces hides the status label just as an empty
      // one does.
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
