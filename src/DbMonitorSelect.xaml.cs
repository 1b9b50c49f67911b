/*
 * Shows the saved database entries in a grid, filtered by search text, and lets the user add, edit
 * and delete entries through DbMonitorEditDialog. The list is read through DbMonitorFunctions once
 * the window has rendered and is written back only by Save. Cancel and Save both close the window.
 * Closing hands control back to the parent window. Each grid row carries the index of its dbList
 * entry, so edits and deletes act on the right entry even when the search filter hides rows. Every
 * change repopulates the grid from dbList.
 */
using MMLibM;
using MMLibL;
using System;
using System.Windows;
using System.Collections.Generic;
using MMLibD;
using System.Windows.Input;
using System.Windows.Media;

namespace MineVia
{
   public partial class DbMonitorSelect : WindowBase
   {
      /// <summary>
      /// The window this one replaces; Window_Closing moves it to this window's coordinates and
      /// shows it again.
      /// </summary>
      private Window inParent;
      private const string myClass = "DbMonitorSelect";

      /// <summary>
      /// dbList holds the saved entries; dbIx holds, for each entry, the dbList index its grid row
      /// carries in DbIx. Both are filled together and trimmed together, so they stay the same length.
      /// </summary>
      private List<DatabaseModel> dbList = new List<DatabaseModel>();
      /// <summary>
      /// Created only in ContentRendered, so Save relies on the window having rendered first.
      /// </summary>
      private DbMonitorFunctions dbFuncs;
      /// <summary>
      /// Set at the end of ContentRendered, once the list is loaded and the grid is filled.
      /// </summary>
      private bool started = false;
      private List<int> dbIx = new List<int>();

      /// <summary>
      /// -1 while adding, otherwise the dbList index of the entry open in the edit dialog.
      /// </summary>
      private int editIx = -1;

      /// <summary>
      /// One grid row. DbIx links the row back to its dbList entry because a filtered grid's row
      /// positions need not match dbList positions.
      /// </summary>
      private struct ReportFields
      {
         public string DbName { get; set; }
         public string DbSource { get; set; }
         public string DbManagement { get; set; }
         public string DbSecurity { get; set; }
         public string DbUserid { get; set; }
         public string DbPassword { get; set; }
         public int DbIx { get; set; }
      }

      public DbMonitorSelect(Window parent)
      {
         InitializeComponent();
         MMLibM.Variables.traceLocale = myClass;
         inParent = parent;

         ShowMessage("");
      }

      private void ContentRendered(object sender, EventArgs e)
      {
         // Fill the database list.
         dbFuncs = new DbMonitorFunctions();
         // A read error is shown after PopulateReport, which clears the message line.
         dbFuncs.ReadList(ref dbList, out string message);
         // Each loaded entry maps to its own index; three entries give dbIx 0, 1, 2.
         for(int ix = 0;ix < dbList.Count;ix += 1)
         {
            dbIx.Add(ix);
         }
         PopulateReport();
         ShowMessage(message);

         textSearch.Focus();
         started = true;
      }

      private void ButtonSave_Click(object sender, RoutedEventArgs e)
      {
         // On a failed write the window stays open with the error, so the unsaved changes are
         // kept.
         if(!dbFuncs.WriteList(dbList, out string message))
         {
            ShowMessage(message);
            return;
         }

         Close();
      }

      private void ButtonCancel_Click(object sender, RoutedEventArgs e)
      {
         // Closes without writing, so adds, edits and deletes made here are not saved by this
         // window.
         Close();
      }

      private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         // Hidden before the parent is shown, so the two windows do not appear together.
         this.Hide();
         Display.RestoreWindowCoordinates(this, inParent);
         inParent.Show();
      }

      private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
      {
         ShowMessage("");

         Instructions instructions = new Instructions(this, "mmdiagnostics-db-monitor-select");
         instructions.Show();
      }

      private void TextSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         if(e.Key == System.Windows.Input.Key.Return)
         {
            PopulateReport();
            textSearch.Focus();
         }
      }

      private void textSearch_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
      {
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

      private void PopulateReport()
      {
         ShowMessage("");

         reportResult.Items.Clear();

         // Only entries whose database or server contains the search text are listed, case
         // ignored; each row keeps its dbList index in DbIx.
         string searchString = textSearch.Text.Trim().ToLower();
         // With search text "sql", an entry on server "MySqlHost" is listed even if its database
         // name lacks "sql"; empty search text lists every entry.
         for(int ix = 0;ix < dbList.Count;ix += 1)
         {
            if(searchString != "" && !dbList[ix].DatabaseName.ToLower().Contains(searchString)
               && !dbList[ix].DatabaseServer.ToLower().Contains(searchString))
            {
               continue;
            }
            // When Hide is checked, a password is shown as one asterisk per character, so "abc"
            // shows as "***"; an empty password stays empty.
            string passwordDisplay = dbList[ix].Password;
            if(passwordDisplay != "")
            {
               if(radioPasswordHide.IsChecked == true)
               {
                  passwordDisplay = "";
                  for(int jx = 0;jx < dbList[ix].Password.Length;jx += 1)
                  {
                     passwordDisplay += "*";
                  }
               }
            }

            reportResult.Items.Add(new ReportFields 
                               { DbName = dbList[ix].DatabaseName,
                                 DbSource = dbList[ix].DatabaseServer,
                                 DbSecurity = dbList[ix].Security,
                                 DbUserid = dbList[ix].UserId,
                                 DbPassword = passwordDisplay,
                                 DbIx = dbIx[ix],
                               });
         }
      }

      private void RadioButtonPassword_Checked(object sender, RoutedEventArgs e)
      {
         // Checked events raised before the list is loaded are ignored.
         if(!started)
         {
            return;
         }

         PopulateReport();
         textSearch.Focus();
      }

      // Add a database.
      private void ButtonAdd_Click(object sender, RoutedEventArgs e)
      {
         ShowMessage("");

         editIx = -1;

         DatabaseModel workDatabase = new DatabaseModel();

         // The grid is disabled while the modal dialog is open and re-enabled after ShowDialog
         // returns, whatever the result.
         gridWhole.IsEnabled = false;
         DbMonitorEditDialog dialogDb = new DbMonitorEditDialog(this, workDatabase);
         Display.CenterDialogCoordinates(this, dialogDb);
         dialogDb.ShowDialog();
         gridWhole.IsEnabled = true;

         // The dialog reports OK through the shared dialogReturn flag; only then is its
         // outDatabase kept.
         if(MMLibM.Variables.dialogReturn)
         {
            dbList.Add(dialogDb.outDatabase);
            // The new entry is last in dbList, so its index is Count - 1, and dbIx stays the same
            // length as dbList.
            dbIx.Add(dbList.Count - 1);
            PopulateReport();
         }
      }

      // Edit a database.
      private void ButtonEdit_Click(object sender, RoutedEventArgs e)
      {
         ShowMessage("");

         int selected = reportResult.SelectedIndex;
         if(selected < 0)
         {
            return;
         }
         // Uses the row's DbIx rather than SelectedIndex, which counts only the rows the filter
         // shows.
         editIx = ((ReportFields)reportResult.SelectedItem).DbIx;

         gridWhole.IsEnabled = false;
         DbMonitorEditDialog dialogDb = new DbMonitorEditDialog(this, dbList[editIx]);
         Display.CenterDialogCoordinates(this, dialogDb);
         dialogDb.ShowDialog();
         gridWhole.IsEnabled = true;

         if(MMLibM.Variables.dialogReturn)
         {
            dbList[editIx] = dialogDb.outDatabase;
            PopulateReport();
         }
      }

      // Delete a database.
      private void ButtonDelete_Click(object sender, RoutedEventArgs e)
      {
         ShowMessage("");

         int selected = reportResult.SelectedIndex;
         if(selected >= 0)
         {
            int ix = ((ReportFields)reportResult.SelectedItem).DbIx;
            // Removing entry 1 from dbIx [0,1,2,3] leaves [0,2,3]; the loop below lowers the
            // higher values to give [0,1,2].
            dbList.RemoveAt(ix);
            dbIx.RemoveAt(ix);
            for(int jx = 0;jx < dbIx.Count;jx += 1)
            {
               if(dbIx[jx] > ix)
               {
                  dbIx[jx] -= 1;
               }
            }
         }

         // Runs even with no selection, which clears the message line and refreshes the grid.
         PopulateReport();
         textSearch.Focus();
      }

      /// <summary>
      /// Clears the status label, colours it red for errors (the default) or blue otherwise, and
      /// hides it when the trimmed message is empty.
      /// </summary>
      private void ShowMessage(string message, bool error = true)
      {
         labelStatusMsg.Content = "";
         if(!error)
         {
            labelStatusMsg.Background = Brushes.CadetBlue;
         }
         else
         {
            labelStatusMsg.Background = Brushes.Firebrick;
         }

         message = message.Trim();
         if(message == "")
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
