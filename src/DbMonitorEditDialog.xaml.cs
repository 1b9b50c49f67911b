/*
 * An edit dialog for one database connection record. It clones the given DatabaseModel twice,
 * fills the fields from the working copy, and on OK it does three things: validates the fields
 * into outDatabase, tries a live connection, and compares the result with the untouched copy to
 * report whether anything changed. The outcome goes back through MMLibM.Variables.dialogReturn and
 * dialogMessage and the public outDatabase. Code lists run parallel to the two combo boxes, so a
 * selected index looks up its code, and the security list is rebuilt whenever the management
 * choice changes. Slow work disables the grid, shows a wait cursor and pumps messages with
 * DoEvents so the status shows before the blocking call.
 */
using MMLibD;
using MMLibM;
using Microsoft.Win32;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sql;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace MineVia
{
	public partial class DbMonitorEditDialog : WindowBase
	{
		private System.Windows.Window inParent;
		private bool started = false;
		private const string myName = "DbMonitorEditDialog";
		/// <summary>
		/// True while the plain text box shows the password in place of passwordBox;
		/// LabelYourPassword_MouseEnter uses it to pick which control gets focus.
		/// </summary>
		private bool showingPassword = false;
		/// <summary>
		/// Snapshot of the incoming record, read only by the change comparison in ButtonOK_Click.
		/// </summary>
		private DatabaseModel inDatabase = new DatabaseModel();
		/// <summary>
		/// Working copy that Validate overwrites with the field values; the caller reads it after
		/// the dialog closes.
		/// </summary>
		public DatabaseModel outDatabase = new DatabaseModel();
		/// <summary>
		/// Codes in the same order as comboBoxDBManagement items, so index 0 maps to "mssql" and
		/// index 1 to "mysql".
		/// </summary>
		private List<string> managementCd = new List<string>();
		/// <summary>
		/// Codes in the same order as comboBoxIntegratedSecurity items;
		/// ComboBoxDBManagement_Changed refills both together so the indexes stay aligned.
		/// </summary>
		private List<string> securityCd = new List<string>();

		public DbMonitorEditDialog(System.Windows.Window parent, DatabaseModel database)
		{
			InitializeComponent();
			inParent = parent;
			// Two separate clones keep the caller's object unchanged and give a baseline that
			// edits to outDatabase cannot touch.
			inDatabase = (DatabaseModel)database.Clone();
			outDatabase = (DatabaseModel)database.Clone();

			// These shared values carry the dialog's result back to the caller. dialogReturn starts
			// false; only an OK with a change sets it true.
			MMLibM.Variables.traceLocale = myName;
			MMLibM.Variables.dialogReturn = false;
			MMLibM.Variables.dialogMessage = "";

			// Menue values and codes

			comboBoxDBManagement.Items.Add("Ms SQL Server");
			managementCd.Add("mssql");
			comboBoxDBManagement.Items.Add("My SQL");
			managementCd.Add("mysql");
			// An AccessMethod that matches no code leaves the combo with no selection, which
			// Validate later rejects.
			comboBoxDBManagement.SelectedIndex = -1;
			for (int m = 0; m < managementCd.Count; m++)
			{
				if (managementCd[m] == outDatabase.AccessMethod)
				{
					comboBoxDBManagement.SelectedIndex = m;
					break;
				}
			}

			// Current values

			textDatabaseServer.Text = outDatabase.DatabaseServer;
			textDatabaseName.Text = outDatabase.DatabaseName;
			textUserId.Text = outDatabase.UserId;
			// The password lives in both controls, the text box for shown mode and passwordBox for
			// hidden mode; Validate reads only textPassword.
			textPassword.Text = outDatabase.Password;
			passwordBox.Password = outDatabase.Password;

			// Inform that all fields are mandatory

			ShowMessage("All values are required", false);
			started = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.ShowInTaskbar = false;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			MMLibM.Variables.dialogMessage = "Edit was cancelled";
			MMLibM.Variables.dialogReturn = false;
			Close();
		}

		private void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			ShowMessage("");
			// Validate both checks the fields and copies them into outDatabase, so VerifyDatabase
			// tests the edited values rather than the originals.
			if (!Validate())
				return;
			if (!VerifyDatabase())
			{
				ShowMessage("Database connection failed with these credentials");
				return;
			}
			// Exact string comparison after Validate trimmed the fields, so a stored server " srv"
			// that becomes "srv" counts as a change.
			if (inDatabase.AccessMethod != outDatabase.AccessMethod
				|| inDatabase.DatabaseServer != outDatabase.DatabaseServer
				|| inDatabase.DatabaseName != outDatabase.DatabaseName
				|| inDatabase.Security != outDatabase.Security
				|| inDatabase.UserId != outDatabase.UserId
				|| inDatabase.Password != outDatabase.Password
			)
			{
				MMLibM.Variables.dialogMessage = "Database is changed";
				MMLibM.Variables.dialogReturn = true;
			}
			else
			{
				MMLibM.Variables.dialogMessage = "Database is not changed";
				MMLibM.Variables.dialogReturn = false;
			}
			Close();
		}

		private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
		{
			Instructions instructionsDlg = new Instructions(this, "mmdiagnostics-db-monitor-edit");
			MMLibM.Display.CenterDialogCoordinates(this, instructionsDlg);
			instructionsDlg.Show();
		}

		private void ButtonClear_Click(object sender, RoutedEventArgs e)
		{
			ShowMessage("");
			string message = "Do you want to clear this database selection?";
			// Confirmation is asked only when a server or database name is present; otherwise the
			// fields are cleared at once.
			if (textDatabaseServer.Text != "" || textDatabaseName.Text != "")
			{
				if (!MMLibM.MessageBox.Show(this, "Warning", message, true))
				{
					return;
				}
			}
			textDatabaseServer.Text = "";
			textDatabaseName.Text = "";
			textUserId.Text = "";
			textPassword.Text = "";
			passwordBox.Password = "";
			// Deselecting the management combo also empties the security list through
			// ComboBoxDBManagement_Changed.
			comboBoxDBManagement.SelectedIndex = -1;
			comboBoxIntegratedSecurity.SelectedIndex = -1;
		}

		private void ComboBoxIntegratedSecurity_Changed(Object sender, SelectionChangedEventArgs e)
		{
			ShowMessage("");
			// The index check covers the moment the security list is cleared and has no selection.
			// Only the "SSPI" code disables the credentials; the MySQL "Yes" code leaves them
			// editable.
			if (comboBoxIntegratedSecurity.SelectedIndex >= 0 && securityCd[comboBoxIntegratedSecurity.SelectedIndex] == "SSPI")
			{
				textUserId.Text = "";
				textPassword.Text = "";
				passwordBox.Password = "";
				textUserId.IsEnabled = false;
				textPassword.IsEnabled = false;
				labelUserId.Foreground = Brushes.Gray;
				labelPassword.Foreground = Brushes.Gray;
			}
			else
			{
				textUserId.IsEnabled = true;
				textPassword.IsEnabled = true;
				labelUserId.Foreground = Brushes.Black;
				labelPassword.Foreground = Brushes.Black;
			}
		}

		private void ComboBox_Opened(object sender, EventArgs e)
		{
			ShowMessage("");
		}

		private void ComboBoxDBManagement_Changed(Object sender, SelectionChangedEventArgs e)
		{

			// Security values and codes

			comboBoxIntegratedSecurity.Items.Clear();
			// Items and codes are cleared together so index m always refers to the same choice in
			// both.
			securityCd.Clear();
			comboBoxIntegratedSecurity.SelectedIndex = -1;
			if (comboBoxDBManagement.SelectedIndex < 0)
				return;
			string dbm = managementCd[comboBoxDBManagement.SelectedIndex];
			switch (dbm)
			{
				case "mssql":
					comboBoxIntegratedSecurity.Items.Add("False (SQL Server Authentication)");
					securityCd.Add("False");
					comboBoxIntegratedSecurity.Items.Add("SSPI (Windows Authentication)");
					securityCd.Add("SSPI");
					break;
				case "mysql":
					comboBoxIntegratedSecurity.Items.Add("Yes (Windows Authentication)");
					securityCd.Add("Yes");
					comboBoxIntegratedSecurity.Items.Add("No (Database Authentication)");
					securityCd.Add("No");
					break;
			}
			comboBoxIntegratedSecurity.SelectedIndex = -1;
			for (int m = 0; m < securityCd.Count; m++)
			{
				// Case-insensitive, so a stored "sspi" or "YES" still preselects the matching
				// entry.
				if (securityCd[m].ToLower() == outDatabase.Security.ToLower())
				{
					comboBoxIntegratedSecurity.SelectedIndex = m;
					break;
				}
			}
		}

		private void ButtonSearchServer_Click(object sender, RoutedEventArgs e)
		{
			// Work

			ShowMessage("Please wait while we search for database servers; this may take long...", false);
			// The wait cursor, disabled grid and DoEvents let the status label render before the
			// searches block the UI thread.
			Mouse.OverrideCursor = Cursors.Wait;
			gridWhole.IsEnabled = false;
			Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(MMLibM.Preferences.EventDelay);

			List<string> dbServers = new List<string>();
			// Each source appends to the same list and catches its own errors, so one failing
			// source does not stop the others; duplicates between sources are removed below.
			SearchServerBySqlEnumerator(ref dbServers);
			SearchServerBySqlManagement(ref dbServers);
			SearchServerByRegistry(ref dbServers);

			// Done

			gridWhole.IsEnabled = true;
			ShowMessage("");
			Mouse.OverrideCursor = null;
			Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(MMLibM.Preferences.EventDelay);


			// Add to list box

			if (dbServers.Count == 0)
			{
				ShowMessage("Did not find any database servers, please obtain them in other means");
				return;
			}
			List<string> dbServersSorted = new List<string>();
			// Sorting puts equal names next to each other so one pass removes repeats: [B, A, B]
			// sorts to [A, B, B] and yields [A, B].
			dbServers.Sort();
			dbServersSorted.Add(dbServers[0]);
			for (int i = 1; i < dbServers.Count; i++)
				if (dbServers[i] != dbServers[i - 1])
					dbServersSorted.Add(dbServers[i]);
			// Placeholder at index 0; ListBoxDatabaseServer_Selected ignores index 0, so picking
			// it keeps whatever server was typed.
			listBoxDatabaseServer.Items.Add("(not found below)");
			for (int i = 0; i < dbServersSorted.Count; i++)
				listBoxDatabaseServer.Items.Add(dbServersSorted[i]);

			// Display them

			textDatabaseServer.Visibility = Visibility.Hidden;
			listBoxDatabaseServer.Visibility = Visibility.Visible;
		}

		private void SearchServerBySqlEnumerator(ref List<string> dbServers)
		{
			try
			{
				// Rows carry ServerName and InstanceName, which are combined as "server\instance".
				DataTable dataTable = SqlDataSourceEnumerator.Instance.GetDataSources();
				foreach (DataRow dr in dataTable.Rows)
				{
					// A default instance has an empty InstanceName and is named by its server alone.
					string instanceName = dr["InstanceName"].ToString();
					dbServers.Add(dr["ServerName"] + (instanceName == "" ? "" : "\\" + instanceName));
				}
			}
			catch (Exception ex)
			{
				MMLibL.LogToFile.LogActivity("ServerBySqlEnumerator:");
				MMLibL.LogToFile.LogActivity(ex.Message);
			}
		}
		private void SearchServerBySqlManagement(ref List<string> dbServers)
		{
			try
			{
				// The true argument asks SMO for local servers only; each row's Name is taken as
				// is.
				DataTable dataTable = SmoApplication.EnumAvailableSqlServers(true);
				foreach (DataRow dr in dataTable.Rows)
				{
					dbServers.Add(dr["Name"].ToString());
				}
			}
			catch (Exception ex)
			{
				MMLibL.LogToFile.LogActivity("SearchServerBySqlManagement:");
				MMLibL.LogToFile.LogActivity(ex.Message);
			}
		}
		private void SearchServerByRegistry(ref List<string> dbServers)
		{
			try
			{
				// Matching the view to the OS bitness lets a 32-bit process read the 64-bit hive
				// where installed instances are registered.
				RegistryView regView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
				using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView))
				{
					using RegistryKey instancesSubKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
					if(instancesSubKey != null)
					{
						// Each value name under this key is taken as an instance name on this
						// machine and joined to the local machine name.
						foreach (string instanceName in instancesSubKey.GetValueNames())
						{
							dbServers.Add(Environment.MachineName + "\\" + instanceName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MMLibL.LogToFile.LogActivity("SearchServerByRegistry:");
				MMLibL.LogToFile.LogActivity(ex.Message);
			}
		}

		private void ListBoxDatabaseServer_Selected(object sender, RoutedEventArgs e)
		{
			// Index 0 is the placeholder and -1 is no selection, so only a real server name
			// replaces the text.
			if (listBoxDatabaseServer.SelectedIndex > 0)
			{
				textDatabaseServer.Text = listBoxDatabaseServer.SelectedItem.ToString();
			}
			// Emptying the list makes the next search start fresh, and the text box returns in
			// place of the list.
			listBoxDatabaseServer.Items.Clear();
			listBoxDatabaseServer.Visibility = Visibility.Hidden;
			textDatabaseServer.Visibility = Visibility.Visible;
		}

		private void ButtonCopyServer_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(textDatabaseServer.Text);
		}

		private void ButtonPasteServer_Click(object sender, RoutedEventArgs e)
		{
			textDatabaseServer.Text = Clipboard.GetText();
		}

		private void ButtonSearchDatabase_Click(object sender, RoutedEventArgs e)
		{
			string err = "Server and login credentials are required for database search";

			// Validate

			textDatabaseServer.Text = textDatabaseServer.Text.Trim();
			textUserId.Text = textUserId.Text.Trim();
			textPassword.Text = textPassword.Text.Trim();
			// A database search needs a server and a security choice; user and password are
			// checked only for non-SSPI logins.
			if (textDatabaseServer.Text == "" || comboBoxIntegratedSecurity.SelectedIndex < 0)
			{
				ShowMessage(err);
				return;
			}
			bool useSspi = securityCd[comboBoxIntegratedSecurity.SelectedIndex] == "SSPI";
			if (!useSspi)
			{
				if (textUserId.Text == "" || textPassword.Text == "")
				{
					ShowMessage(err);
					return;
				}
			}

			// Work

			ShowMessage("Please wait while we search for databases...", false);
			buttonInstructions.IsEnabled = false;
			Mouse.OverrideCursor = Cursors.Wait;
			Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(MMLibM.Preferences.EventDelay);
			List<string> dbNames = new List<string>();
			SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
			connectionBuilder.DataSource = textDatabaseServer.Text;
			// Connects to master because the target database may not be chosen yet.
			connectionBuilder.InitialCatalog = "master";
			if (useSspi)
			{
				connectionBuilder.IntegratedSecurity = true;
			}
			else
			{
				connectionBuilder.IntegratedSecurity = false;
				connectionBuilder.UserID = textUserId.Text;
				connectionBuilder.Password = textPassword.Text;
			}
			string connectionString = connectionBuilder.ConnectionString;
			// Lists user databases only, leaving out the four system databases, sorted by name.
			string sql = "SELECT [NAME] FROM [MASTER].[DBO].[SYSDATABASES] WHERE [NAME] NOT IN ('master', 'model', 'msdb', 'tempdb') ORDER BY 1; ";
			string searchError = "Did not find any databases, please obtain them in other means";
			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				SqlCommand command = new SqlCommand(sql, conn);
				try
				{
					conn.Open();
					SqlDataReader sqlReader = command.ExecuteReader();
					while (sqlReader.Read())
					{
						string dbName = sqlReader.GetString(0);
						dbNames.Add(dbName);
					}
					sqlReader.Close();
				}
				catch (Exception ex)
				{
					// A failed search also clears dialogReturn, and its error text replaces the
					// default message; the list is then empty, so that text is what gets shown.
					MMLibM.Variables.dialogReturn = false;
					searchError = "Fatal error: " + ex.Message;
					MMLibM.LogMessage.Log(new LogMessageModel() { Location = myName, Message = ex.Message });
				}
			}

			// Done

			ShowMessage("");
			buttonInstructions.IsEnabled = true;
			Mouse.OverrideCursor = null;
			Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(MMLibM.Preferences.EventDelay);


			// Add to list box

			if (dbNames.Count == 0)
			{
				ShowMessage(searchError);
				return;
			}
			// Same placeholder scheme as the server list: index 0 means keep the typed name.
			listBoxDatabaseName.Items.Add("(not found below)");
			for (int i = 0; i < dbNames.Count; i++)
				listBoxDatabaseName.Items.Add(dbNames[i]);

			// Display them

			textDatabaseName.Visibility = Visibility.Hidden;
			listBoxDatabaseName.Visibility = Visibility.Visible;

		}

		private void ListBoxDatabaseName_Selected(object sender, RoutedEventArgs e)
		{
			if (listBoxDatabaseName.SelectedIndex > 0)
			{
				textDatabaseName.Text = listBoxDatabaseName.SelectedItem.ToString();
			}
			listBoxDatabaseName.Items.Clear();
			listBoxDatabaseName.Visibility = Visibility.Hidden;
			textDatabaseName.Visibility = Visibility.Visible;
		}

		private void ButtonCopyDatabase_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(textDatabaseName.Text);
		}

		private void ButtonPasteDatabase_Click(object sender, RoutedEventArgs e)
		{
			textDatabaseName.Text = Clipboard.GetText();
		}

		private void ButtonVerify_Click(object sender, RoutedEventArgs e)
		{
			if (Validate())
			{
				if (VerifyDatabase())
				{
					ShowMessage("Database connection verified with these credentials", false);
				}
				else
				{
					ShowMessage("Database connection failed with these credentials");
				}
			}
			// Resets the cursor on every path, including when Validate fails before VerifyDatabase
			// runs.
			Mouse.OverrideCursor = null;
			Forms.Application.DoEvents();
		}

		#region Utilities

		private bool Validate()
		{
			ShowMessage("");
			textDatabaseServer.Text = textDatabaseServer.Text.Trim();
			textDatabaseName.Text = textDatabaseName.Text.Trim();
			textUserId.Text = textUserId.Text.Trim();
			textPassword.Text = textPassword.Text.Trim();
			// Checks run in screen order and stop at the first failure, so only one message shows
			// at a time.
			if (comboBoxDBManagement.SelectedIndex < 0)
			{
				ShowMessage("Database management selection is required!");
				return false;
			}
			if (textDatabaseServer.Text == "")
			{
				ShowMessage("Server is required!");
				return false;
			}
			if (textDatabaseName.Text == "")
			{
				ShowMessage("Database name is required!");
				return false;
			}
			if (comboBoxIntegratedSecurity.SelectedIndex < 0)
			{
				ShowMessage("Integrated Security selection is required!");
				return false;
			}
			// Every security code except "SSPI" needs both user and password, including both MySQL
			// codes.
			if (securityCd[comboBoxIntegratedSecurity.SelectedIndex] != "SSPI")
			{
				if (textUserId.Text == "" || textPassword.Text == "")
				{
					ShowMessage("Valid User Id and Password are required!");
					return false;
				}
			}

			// Reached only when every check passed, so a failed validation leaves outDatabase as
			// it was.
			outDatabase.AccessMethod = managementCd[comboBoxDBManagement.SelectedIndex];
			outDatabase.DatabaseServer = textDatabaseServer.Text;
			outDatabase.DatabaseName = textDatabaseName.Text;
			// Under SSPI these are normally empty, because selecting SSPI clears the user and
			// password boxes.
			outDatabase.UserId = textUserId.Text;
			outDatabase.Password = textPassword.Text;
			outDatabase.Security = securityCd[comboBoxIntegratedSecurity.SelectedIndex];
			return true;
		}

		private bool VerifyDatabase()
		{
			bool rv = false;
			ShowMessage("Handshaking with database, please wait...", false);
			Mouse.OverrideCursor = Cursors.Wait;
			gridWhole.IsEnabled = false;
			Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(MMLibM.Preferences.EventDelay);

			// This builder serves the SQL Server path; the MySQL path below builds its own string.
			SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
			connectionBuilder.DataSource = outDatabase.DatabaseServer;
			connectionBuilder.InitialCatalog = outDatabase.DatabaseName;
			if (outDatabase.Security == "SSPI")
			{
				connectionBuilder.IntegratedSecurity = true;
			}
			else
			{
				connectionBuilder.IntegratedSecurity = false;
				connectionBuilder.UserID = outDatabase.UserId;
				connectionBuilder.Password = outDatabase.Password;
			}
			string connectionString = connectionBuilder.ConnectionString;

			// Verify connection

			bool success;
			if (outDatabase.AccessMethod == "mysql")
			{
				// Fields are joined into the string as they stand, so the security code "Yes" or
				// "No" becomes the Integrated Security value.
				success = MMLibM.DBFunctions.CheckMySQLDatabase("Server=" + outDatabase.DatabaseServer + ";Database=" + outDatabase.DatabaseName
					+ ";Integrated Security=" + outDatabase.Security + ";Uid=" + outDatabase.UserId + ";Pwd=" + outDatabase.Password + ";", true);
			}
			else
			{
				success = MMLibM.DBFunctions.CheckDatabase(connectionString, true);
			}
			if (success)
			{
				rv = true;
			}

			// Done

			gridWhole.IsEnabled = true;
			Mouse.OverrideCursor = null;
			Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(MMLibM.Preferences.EventDelay);
			return rv;
		}

		private void LabelYourPassword_MouseEnter(Object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Automatically put cursor in password box

			if (showingPassword)
			{
				textPassword.Focus();
			}
			else
			{
				passwordBox.Focus();
			}
		}

		/// <summary>
		/// Runs on key events and copies the password to textPassword on each one, so Validate,
		/// which reads the text box, sees what was typed in hidden mode.
		/// </summary>
		private void PasswordBox_Click(object sender, KeyEventArgs e)
		{
			// Simulate password box as a text box

			// Save every character entered

			textPassword.Text = passwordBox.Password;

			// Handle only when the Enter key is hit

			if (e.Key != Key.Return)
				return;

			// Enter trims surrounding spaces, and the trimmed value is copied to the text box
			// again.
			passwordBox.Password = passwordBox.Password.Trim();

			// Save if changed extra space(s)

			textPassword.Text = passwordBox.Password;

		}

		private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Simulate password box as a text box

			passwordBox.Password = passwordBox.Password.Trim();
			// Leaving the box also trims it, keeping both controls equal.
			textPassword.Text = passwordBox.Password;
		}

		private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
		{
		}

		private void ButtonPasswordHide_Click(object sender, RoutedEventArgs e)
		{
			showingPassword = false;
			buttonPasswordHide.Visibility = Visibility.Hidden;
			buttonPasswordShow.Visibility = Visibility.Visible;
			rectanglePassword.Visibility = Visibility.Visible;
			passwordBox.Visibility = Visibility.Visible;
			textPassword.Visibility = Visibility.Hidden;
			// Edits made while the password was shown live in the text box, so they are copied
			// back before passwordBox is shown.
			passwordBox.Password = textPassword.Text;

			// Logic to set cursor at end of the text

			int start = textPassword.Text.Length;
			int length = 0;

			// PasswordBox exposes no public caret control, so its non-public Select(start, length)
			// is called by reflection; for an 8-character password this is Select(8, 0), putting
			// the caret after the last character.
			passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });

			passwordBox.Focus();
		}

		private void ButtonPasswordShow_Click(object sender, RoutedEventArgs e)
		{
			showingPassword = true;
			buttonPasswordHide.Visibility = Visibility.Visible;
			buttonPasswordShow.Visibility = Visibility.Hidden;
			rectanglePassword.Visibility = Visibility.Hidden;
			passwordBox.Visibility = Visibility.Hidden;
			textPassword.Visibility = Visibility.Visible;
			// Mirrors ButtonPasswordHide_Click in the other direction, carrying edits made in
			// passwordBox into the visible text box.
			textPassword.Text = passwordBox.Password;

			// Logic to set cursor at end of the text

			textPassword.CaretIndex = textPassword.Text.Length;

			// Done

			textPassword.Focus();
		}

		/// <summary>
		/// Errors, the default, show on Firebrick and information on CadetBlue. A blank or
		/// whitespace-only message hides the label, which is how ShowMessage("") clears the status.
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
		#endregion
	}

}
