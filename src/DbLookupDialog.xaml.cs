/*
 * Holds the dialog's construction and shared state: the parent window, the current server and
 * credentials, and the server and database lists that the event handlers fill.
 */
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using MMLibD;
using MMLibM;
using MMLibW;
using System.Collections.Generic;
using Microsoft.Data.Sql;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace MineVia
{
    public partial class DbLookupDialog : WindowBase
    {
        private Window inParent;
        private const string myName = "DbLookupDialog";

        //Constructor
        public DbLookupDialog(Window parent)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;
            inParent = parent;

            // Item order matters: SSPI at index 0 is what ComboBoxIntegratedSecurity_Changed tests
            // for, and the search and validate code compare the selected text to "SSPI".
            comboBoxIntegratedSecurity.Items.Add("SSPI");
            comboBoxIntegratedSecurity.Items.Add("False");
            ShowMessage(message: "");
        }

        private string databaseServer = "";
        private string integratedSecurity = "";
        private string userId = "";
        private string password = "";

        private List<string> dbServers = new List<string>();
        private List<string> dbNames = new List<string>();

        /// <summary>
        /// Row type for gridDatabases; Name holds one database name.
        /// </summary>
        private struct ReportStruct
        {
            public string Name { get; set; }
        }
    }
}
