/*
 * Drives a SQL Server lookup dialog: the user finds a server, enters credentials, lists the
 * server's user databases, verifies a connection and passes the results to a save/print dialog.
 * Server search merges names from a network enumerator, SMO and the local registry, removes
 * duplicates and shows them in a list box; picking an entry fills the server text box.
 * databaseServer, dbServers and dbNames are shared by the handlers and passed to the save/print
 * dialog, while userId, password and integratedSecurity are filled only by Validate for the verify
 * step. All work runs on the UI thread, so long steps disable the screen, show a wait cursor and
 * pump pending messages first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sql;
using System.Data.SqlClient;
using System.Threading;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using MMLibD;
using MMLibM;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MineVia
{
    public partial class DbLookupDialog : WindowBase
    {
        // All Event handling: window load
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps this dialog from adding its own taskbar button.
            ShowInTaskbar = false;
        }

        //Go back to main page
        private void ButtonGoBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //Instructions button
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(message: "");
            Instructions dialog = new Instructions(this, "mmdiagnostics-sql-lookup");
            Display.CenterDialogCoordinates(inParent: this, inDialog: dialog);
            // Show rather than ShowDialog keeps this window usable while the instructions are
            // open.
            dialog.Show();
        }

        //Clear opration
        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Resets everything: credentials, both result lists, the server box and the database
            // grid.
            ShowMessage(message: string.Empty);
            ClearCredentials();

            dbServers.Clear();
            dbNames.Clear();

            labelServerInstance.Visibility = Visibility.Visible;
            labelSelectServer.Visibility = Visibility.Hidden;
            // Emptying the list box makes the next server search click run a fresh search rather
            // than reopen the old list, because that handler branches on the item count.
            listBoxDatabaseServer.Items.Clear();

            textDatabaseServer.Text = databaseServer = "";

            gridDatabases.Items.Clear();
        }

        //Save and print button
        private void ButtonSavePrint_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(message: "");

            // The report counts as empty only when no server is typed and no search has found
            // servers; a found server list alone is enough to open the dialog.
            if (textDatabaseServer.Text == "" && dbServers.Count == 0)
            {
                ShowMessage(message: "There's no report to be saved or printed");
                return;
            }

            // The whole window is disabled while the modal dialog runs and enabled again once it
            // closes.
            gridWhole.IsEnabled = false;

            // Topmost is turned off so this window does not stay above the save/print dialog, and
            // it is set back to true afterward whatever its earlier value.
            Topmost = false;
            DbSavePrintDialog dbpdialog = new DbSavePrintDialog(this, databaseServer, dbServers, dbNames);
            Display.CenterDialogCoordinates(inParent: this, inDialog: dbpdialog);
            dbpdialog.ShowDialog();
            Topmost = true;

            gridWhole.IsEnabled = true;
        }

        //Clear inut fields only
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCredentials();
        }

        //Clear input fields and results
        private void ClearCredentials()
        {
            ShowMessage(message: string.Empty);

            // Both the text boxes and the fields that Validate copies them into are blanked.
            textUserId.Text = userId = "";
            textPassword.Text = password = "";

            integratedSecurity = "";
            // Setting the index to -1 raises the combo's SelectionChanged when a selection
            // existed, and that handler re-enables the user id and password boxes.
            comboBoxIntegratedSecurity.SelectedIndex = -1;
        }

        //Click on one text field
        private void Text_Focus(object sender, RoutedEventArgs e)
        {
            ShowMessage(message: "");
        }

        //Select integrated security
        private void ComboBoxIntegratedSecurity_Changed(object sender, SelectionChangedEventArgs e)
        {
            ShowMessage(message: "");

            // Index 0 is "SSPI", the first item the constructor adds. Windows authentication needs
            // no user id or password, so those boxes are emptied and locked; any other index,
            // including -1 after a clear, unlocks them.
            if (comboBoxIntegratedSecurity.SelectedIndex == 0)
            {
                textUserId.Text = "";
                textPassword.Text = "";
                textUserId.IsEnabled = false;
                textPassword.IsEnabled = false;
            }
            else
            {
                textUserId.IsEnabled = true;
                textPassword.IsEnabled = true;
            }
        }

        //Event handling: search database server
        private void ButtonSearchServer_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(message: "");

            //Choose other database server
            if (listBoxDatabaseServer.Items.Count > 0)
            {
                // The server list and its label sit outside gridTop and gridBottom, so they stay
                // usable while the rest is disabled. Picking an entry re-enables the screen, so the
                // old selection is cleared first: picking it again must raise SelectionChanged.
                listBoxDatabaseServer.SelectedIndex = -1;
                // The selection reset above must come before DisableScreen and the visibility
                // switch. If an entry was selected, the reset runs ListBoxDatabaseServer_Selected,
                // which shows the text box and enables the screen, and these lines then undo that.
                DisableScreen();

                labelServerInstance.Visibility = Visibility.Hidden;
                labelSelectServer.Visibility = Visibility.Visible;
                textDatabaseServer.Visibility = Visibility.Hidden;
                listBoxDatabaseServer.Visibility = Visibility.Visible;

                // Reopening the list discards the credentials and database results tied to the
                // previous server, but dbServers is kept, so the save/print dialog still gets the
                // found servers.
                ClearCredentials();

                dbNames.Clear();
                gridDatabases.Items.Clear();
                return;
            }

            // gridWhole is disabled only while the confirmation is shown; declining restores it
            // and leaves everything else unchanged.
            gridWhole.IsEnabled = false;
            if (!MMLibM.MessageBox.Show(this, "Confirm", "Search may run long; do you want to proceed?"))
            {
                gridWhole.IsEnabled = true;
                return;
            }

            // DoEvents lets the message, the disabled grids and the wait cursor render before the
            // search blocks the UI thread.
            DisableScreen();
            ShowMessage(message: "Please wait while we search for database servers; this may take long...");
            Mouse.OverrideCursor = Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);

            // Results are collected in tmpServers and copied into dbServers only after duplicates
            // are removed.
            dbServers.Clear();
            List<string> tmpServers = new List<string>();

            // Each source catches its own exceptions, so a failing source still leaves the names
            // the others found.
            SearchServerBySqlEnumerator(dbServers: ref tmpServers);
            SearchServerBySqlManagement(dbServers: ref tmpServers);
            SearchServerByRegistry(dbServers: ref tmpServers);

            // gridWhole is re-enabled, but gridTop and gridBottom stay disabled until an entry is
            // picked from the list, or until EnableScreen below when nothing was found.
            gridWhole.IsEnabled = true;
            ShowMessage(message: "");
            Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);
            if (tmpServers.Count == 0)
            {
                ShowMessage(message: "Did not find any database servers, please contact your Admin if needed", error: false);
                EnableScreen();
                return;
            }

            List<string> servers = new List<string>();

            // Sorting places equal names next to each other, so one pass keeps the first of each
            // run: [B, A, B] becomes [A, B, B] and then [A, B]. The != test is case-sensitive, so
            // names differing only in case stay separate.
            tmpServers.Sort();
            servers.Add(tmpServers[0]);

            for (int i = 1; i < tmpServers.Count; ++i)
            {
                if (tmpServers[i] != tmpServers[i - 1])
                {
                    servers.Add(tmpServers[i]);
                }
            }

            // The skip entry takes index 0, so list index i + 1 matches servers[i] and
            // dbServers[i].
            listBoxDatabaseServer.Items.Add("(Other DB server or not found - skip)");
            for (int i = 0; i < servers.Count; i++)
            {
                listBoxDatabaseServer.Items.Add(servers[i]);

                dbServers.Add(servers[i]);
            }

            // Switches the server area to the list; the screen stays disabled until
            // ListBoxDatabaseServer_Selected runs.
            labelServerInstance.Visibility = Visibility.Hidden;
            labelSelectServer.Visibility = Visibility.Visible;
            textDatabaseServer.Visibility = Visibility.Hidden;
            listBoxDatabaseServer.Visibility = Visibility.Visible;
        }

        private void SearchServerBySqlEnumerator(ref List<string> dbServers)
        {
            try
            {
                // GetDataSources asks the network for visible SQL Server instances, and each row
                // gives ServerName and InstanceName; for example "HOST" and "SQLEXPRESS" give
                // "HOST\SQLEXPRESS".
                DataTable dataTable = SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (DataRow row in dataTable.Rows)
                {
                    // A default instance has an empty InstanceName and is named by its server alone.
                    string instanceName = row["InstanceName"].ToString();
                    dbServers.Add(row["ServerName"] + (instanceName == "" ? "" : "\\" + instanceName));
                }
            }
            catch (Exception) { }
        }

        private void SearchServerBySqlManagement(ref List<string> dbServers)
        {
            try
            {
                // localOnly limits the enumeration to instances on this machine.
                DataTable dataTable = SmoApplication.EnumAvailableSqlServers(localOnly: true);
                foreach (DataRow row in dataTable.Rows)
                {
                    // The Name column is added unchanged, without the server and instance joining
                    // used for the enumerator.
                    dbServers.Add(row["Name"].ToString());
                }
            }
            catch (Exception) { }
        }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RegistryKey' is unsupported on: 'ios', 'maccatalyst', 'tvos'
        private void SearchServerByRegistry(ref List<string> dbServers)
        {
            try
            {
                // The registry view follows the OS bitness, so a 32-bit process on a 64-bit OS
                // still reads the 64-bit hive.
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                {
                    // Each value name under this key is an instance name, and the machine name is
                    // prefixed to form server\instance. A missing key adds nothing.
                    using var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
                    if (key != null)
                    {
                        var valueNames = key.GetValueNames();
                        foreach (var valueName in valueNames)
                        {
                            dbServers.Add(Environment.MachineName + "\\" + valueName);
                        }
                    }
                }
            }
            catch (Exception) { }
        }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'RegistryKey' is unsupported on: 'ios', 'maccatalyst', 'tvos'

        //Event handling: select database server
        private void ListBoxDatabaseServer_Selected(object sender, SelectionChangedEventArgs e)
        {
            ShowMessage(message: "");

            // Index 0 is the skip entry and leaves the server blank for typing; -1 comes from a
            // selection reset in code and changes nothing here.
            if (listBoxDatabaseServer.SelectedIndex == 0)
            {
                textDatabaseServer.Text = databaseServer = "";
            }
            else if (listBoxDatabaseServer.SelectedIndex > 0)
            {
                textDatabaseServer.Text = databaseServer = listBoxDatabaseServer.SelectedItem.ToString();
            }

            // Whatever the index, the server area returns to the text box and the screen is
            // enabled again.
            labelServerInstance.Visibility = Visibility.Visible;
            labelSelectServer.Visibility = Visibility.Hidden;
            textDatabaseServer.Visibility = Visibility.Visible;
            listBoxDatabaseServer.Visibility = Visibility.Hidden;

            EnableScreen();
        }

        //Event handling: search databases
        private void ButtonSearchDatabase_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(message: "");

            string message = "Server and login credentials are required for database search";

            // Trimmed values are written back into the boxes. Only databaseServer is stored in a
            // field; the user id, password and security mode are read straight from the controls
            // here.
            databaseServer = textDatabaseServer.Text = textDatabaseServer.Text.Trim();
            textUserId.Text = textUserId.Text.Trim();
            textPassword.Text = textPassword.Text.Trim();

            // Same rules as Validate but with one message: a server and a security mode are always
            // needed, and a user id and password only when the mode is not SSPI.
            if (textDatabaseServer.Text == "" || comboBoxIntegratedSecurity.SelectedIndex < 0)
            {
                ShowMessage(message);
                return;
            }
            if ((string)comboBoxIntegratedSecurity.SelectedItem != "SSPI")
            {
                if (textUserId.Text == "" || textPassword.Text == "")
                {
                    ShowMessage(message);
                    return;
                }
            }

            DisableScreen();
            ShowMessage(message: "Please wait while we search for databases...");
            Mouse.OverrideCursor = Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(Preferences.EventDelay);

            //Now come to database selection match
            dbNames.Clear();
            gridDatabases.Items.Clear();

            // Connects to the master catalog, where the database list is read.
            SqlConnectionStringBuilder cnx = new SqlConnectionStringBuilder();
            cnx.DataSource = textDatabaseServer.Text;
            cnx.InitialCatalog = "master";
            if ((string)comboBoxIntegratedSecurity.SelectedItem == "SSPI")
            {
                cnx.IntegratedSecurity = true;
            }
            else
            {
                cnx.IntegratedSecurity = false;
                cnx.UserID = textUserId.Text;
                cnx.Password = textPassword.Text;
            }

            // sysdatabases lists every database on the server; the four system databases are left
            // out and the rest are sorted by name, the first column.
            string sql = "SELECT [NAME] FROM [MASTER].[DBO].[SYSDATABASES] WHERE [NAME] NOT IN ('master', 'model', 'msdb', 'tempdb') ORDER BY 1; ";
            string searchError = "Did not find any databases, please obtain them in other means";
            using (SqlConnection dbc = new SqlConnection(cnx.ConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sql, dbc);
                try
                {
                    dbc.Open();
                    SqlDataReader sqlReader = cmd.ExecuteReader();

                    while (sqlReader.Read())
                    {
                        string dbName = sqlReader.GetString(0);

                        dbNames.Add(dbName);

                        // Each name goes both to dbNames, which is later passed to the save/print
                        // dialog, and to the grid as a ReportStruct row.
                        gridDatabases.Items.Add(new ReportStruct
                        {
                            Name = dbName
                        });
                    }
                    sqlReader.Close();
                }
                catch (Exception ex)
                {
                    MMLibM.Variables.dialogReturn = false;
                    // The error text replaces the empty-result message so the user sees why
                    // nothing was listed, and the exception message is logged under this dialog's
                    // name.
                    searchError = "Fatal error: " + ex.Message;
                    LogMessage.Log(new LogMessageModel
                    {
                        Location = myName,
                        Message = ex.Message
                    });
                }
            }

            // Undoes the setup above; EnableScreen runs on success and failure alike.
            ShowMessage(message: "");
            Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);

            EnableScreen();

            // A failed connection and a server with only system databases both end here with an
            // empty list; a failed connection shows its error.
            if (dbNames.Count == 0)
            {
                ShowMessage(searchError);
            }
        }

        //Event handling: verify
        private void ButtonVerify_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage(message: "");
            // Validate also copies the trimmed inputs into the fields used below, so it must run
            // first.
            if (!Validate())
            {
                return;
            }
            ShowMessage(message: "Handshaking with database, please wait...");

            Mouse.OverrideCursor = Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(Preferences.EventDelay);

            SqlConnectionStringBuilder cnx = new SqlConnectionStringBuilder();
            // Unlike the database search, no initial catalog is set, so the login's default
            // database is used.
            cnx.DataSource = databaseServer;
            if (integratedSecurity == "SSPI")
            {
                cnx.IntegratedSecurity = true;
            }
            else
            {
                cnx.IntegratedSecurity = false;
                cnx.UserID = userId;
                cnx.Password = password;
            }

            // The boolean returned by DBFunctions.CheckDatabase alone chooses the status message.
            if (DBFunctions.CheckDatabase(cnxString: cnx.ConnectionString, showSuccess: true))
            {
                ShowMessage(message: "Database server connection is verified with these credentials", error: false);
            }
            else
            {
                ShowMessage(message: "Database server connection verification failed!");
            }

            // This handler never disables the screen, so only the cursor needs restoring.
            Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents();
            return;
        }

        //Validate credentials
        private bool Validate()
        {
            ShowMessage(message: "");
            textDatabaseServer.Text = textDatabaseServer.Text.Trim();
            textUserId.Text = textUserId.Text.Trim();
            textPassword.Text = textPassword.Text.Trim();

            // Checks run in order and stop at the first failure with its own message; the fields
            // below are set only after every check passes, and keep their old values otherwise.
            if (textDatabaseServer.Text == "")
            {
                ShowMessage(message: "Server is required!");
                return false;
            }
            if (comboBoxIntegratedSecurity.SelectedIndex < 0)
            {
                ShowMessage(message: "Integrated Security selection is required!");
                return false;
            }
            if ((string)comboBoxIntegratedSecurity.SelectedItem != "SSPI")
            {
                if (textUserId.Text == "" || textPassword.Text == "")
                {
                    ShowMessage(message: "Valid User Id and Password are required!");
                    return false;
                }
            }
            databaseServer = textDatabaseServer.Text;
            userId = textUserId.Text.Trim();
            password = textPassword.Text.Trim();
            integratedSecurity = (string)comboBoxIntegratedSecurity.SelectedItem;

            return true;
        }

        // Disable all input fields and buttons
        private void DisableScreen()
        {
            // The step labels are greyed along with the two grids; EnableScreen restores both
            // grids and the Navy colour.
            gridTop.IsEnabled = false;

            labelStep1.Foreground = Brushes.LightGray;
            labelStep2.Foreground = Brushes.LightGray;
            labelStep3.Foreground = Brushes.LightGray;

            gridBottom.IsEnabled = false;
        }

        private void EnableScreen()
        {
            gridTop.IsEnabled = true;

            labelStep1.Foreground = Brushes.Navy;
            labelStep2.Foreground = Brushes.Navy;
            labelStep3.Foreground = Brushes.Navy;

            gridBottom.IsEnabled = true;
        }

        /// <summary>
        /// error defaults to true, so a call without it gets the Firebrick background; passing
        /// false gives the CadetBlue informational style.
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
            // Blank or whitespace-only text hides the label, which is how the handlers clear the
            // status when they start.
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
