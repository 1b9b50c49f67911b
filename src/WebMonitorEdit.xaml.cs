/*
 * Lets the user edit a list of web addresses in memory. WebMonitorFunctions reads the list when
 * the window content is rendered and writes it back only when Save is pressed. Add, Edit and
 * Delete change webList and its parallel webIx list, and each change redraws the report through
 * PopulateReport. PopulateReport filters the report by the search box. Save and Cancel both close
 * the window through Window_Closing, which shows the parent window again, so Cancel drops any
 * changes that were not written.
 */
using MMLibM;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MineVia
{
    public partial class WebMonitorEdit : WindowBase
    {
        /// <summary>
        /// One report row: the address shown, and its position in webList so that filtered rows
        /// still map back to their entry.
        /// </summary>
        private struct ReportFields { public string WebURL { get; set; } public int WebIx { get; set; } }

        private readonly Window inParent;
        private const string myClass = "WebMonitorEdit";
        private bool started = false;
        private WebMonitorFunctions webFuncs;
        /// <summary>
        /// webList and webIx are kept the same length, with webIx[i] equal to i, so that WebIx on a
        /// row is always a valid webList index.
        /// </summary>
        private List<string> webList = new List<string>();
        private List<int> webIx = new List<int>();
        /// <summary>
        /// -1 means the edit panel adds a new entry; any other value is the webList index being
        /// replaced.
        /// </summary>
        private int editIx = -1;

        public WebMonitorEdit(Window parent)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myClass;
            inParent = parent;
            // The edit panel starts hidden, and the empty message collapses the status label.
            gridEdit.Visibility = Visibility.Collapsed;
            ShowMessage("");
        }

        // Window events...
        private void ContentRendered(object sender, EventArgs e)
        {
            webFuncs = new WebMonitorFunctions();
            string message;

            // On a read failure the message is shown, after PopulateReport clears the message
            // line, and the window still opens with whatever webList holds.
            webFuncs.ReadList(ref webList, out message);

            // Every loaded entry gets its own position as its index.
            for (int i = 0; i < webList.Count; i++)
            {
                webIx.Add(i);
            }

            PopulateReport();
            ShowMessage(message);
            textSearch.Focus();
            started = true;
        }
        /// <summary>
        /// Save and Cancel both reach this handler through Close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Put this window back where the parent window is
            Display.RestoreWindowCoordinates(this, inParent);
            // Restore the parent window
            inParent.Show();
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            string message;

            if (!webFuncs.WriteList(webList, out message))
            {
                ShowMessage(message);
                return;
            }

            Close();
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            Instructions instructions = new Instructions(this, "mmdiagnostics-web-monitor-edit");
            instructions.Show();
        }
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            editIx = -1;
            textEdit.Text = "";
            StartEdit();
        }
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            // Nothing happens when no row is selected.
            int index = reportResult.SelectedIndex;

            if (index < 0)
            {
                return;
            }

            // The selected row carries its webList index in WebIx, so a filtered row still edits
            // its own entry.
            editIx = ((ReportFields)reportResult.SelectedItem).WebIx;
            textEdit.Text = webList[editIx];
            StartEdit();
        }
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            int index = reportResult.SelectedIndex;

            // With no selection, this only redraws the report.
            if (index >= 0)
            {
                int ix = ((ReportFields)reportResult.SelectedItem).WebIx;
                webList.RemoveAt(ix);
                // Removing from both lists keeps them the same length. The loop below then
                // renumbers the entries, so with three entries, deleting index 1 leaves webIx as
                // [0,2], which becomes [0,1].
                webIx.RemoveAt(ix);

                for (int i = 0; i < webIx.Count; i++)
                {
                    webIx[i] = i;
                }
            }

            PopulateReport();
            textSearch.Focus();
        }
        private void ButtonEditOK_Click(object sender, RoutedEventArgs e)
        {
            // Blank input is ignored, and the edit panel stays open so the user can type an
            // address or cancel.
            textEdit.Text = textEdit.Text.Trim();
            
            if (textEdit.Text == "")
            {
                return;
            }

            if (editIx >= 0)
            {
                webList[editIx] = textEdit.Text;
            }
            else
            {
                // The index is added before the entry, so webList.Count is the new entry's
                // position.
                webIx.Add(webList.Count);
                webList.Add(textEdit.Text);
            }

            EndEdit();
            textEdit.Text = "";
            editIx = -1;
            PopulateReport();
            textSearch.Focus();
        }
        private void ButtonEditCancel_Click(object sender, RoutedEventArgs e)
        {
            // The edit text is left as it was. Add clears it, and Edit overwrites it.
            editIx = -1;
            EndEdit();
        }
        private void ButtonCopyText_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(textEdit.Text);
        }
        private void ButtonPasteText_Click(object sender, RoutedEventArgs e)
        {
            textEdit.Text = Clipboard.GetText();
        }
        private void TextSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PopulateReport();
                textSearch.Focus();
            }
        }
        private void textSearch_Changed(object sender, TextChangedEventArgs e)
        {
            // The report is rebuilt on every change to the search text.
            PopulateReport();
        }
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateReport();
            textSearch.Focus();
        }
        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateReport();
            textSearch.Focus();
        }

        // Internal functions...
        private void PopulateReport()
        {
            // Clearing the message here is why ContentRendered shows the read message after this
            // call.
            ShowMessage("");
            reportResult.Items.Clear();

            // Only addresses that contain the search text are listed, case ignored.
            string searchString = textSearch.Text.Trim().ToLower();
            for (int i = 0; i < webList.Count; i++)
            {
                if (searchString != "" && !webList[i].ToLower().Contains(searchString))
                {
                    continue;
                }
                reportResult.Items.Add(new ReportFields
                {
                    WebURL = webList[i],
                    WebIx = webIx[i]
                });
            }
        }
        private void StartEdit()
        {
            gridEdit.Visibility = Visibility.Visible;
            // The search box, the buttons and the list are disabled while editing, so the
            // selection cannot change while editIx is held.
            gridSearch.IsEnabled = false;
            gridButtons.IsEnabled = false;
            reportResult.IsEnabled = false;
            textEdit.Focus();
        }
        private void EndEdit()
        {
            gridEdit.Visibility = Visibility.Collapsed;
            gridSearch.IsEnabled = true;
            gridButtons.IsEnabled = true;
            reportResult.IsEnabled = true;
            textSearch.Focus();
        }
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";

            // Callers in this window use the default, so messages show on the Firebrick (red)
            // background.
            if (!error)
            {
                labelStatusMsg.Background = System.Windows.Media.Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
            }

            message = message.Trim();

            // A message that is empty after trimming hides the label completely rather than
            // showing an empty bar.
            if (message == "")
            {
                labelStatusMsg.Visibility = Visibility.Collapsed;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }

            labelStatusMsg.Content = message;
        }
    }
}
