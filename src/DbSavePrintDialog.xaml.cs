/*
 * Builds a plain-text report of database servers and, for one chosen server, its databases. The
 * report is built once in the constructor and can then be saved or printed. AddLine records each
 * line twice: in a string builder that fills the text box and is written on Save, and in a list
 * that Print turns into one paragraph per line. Save and Print disable the grid while their
 * dialogs run, and any exception is shown in the status line.
 */
using MMLibM;
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using FD = System.Windows.Forms;
using System.Text;
using System.Windows.Media;

namespace MineVia
{
   public partial class DbSavePrintDialog : WindowBase
   {
      private Window inParent;
      private const string myName = "DbSavePrintDialog";

      /// <summary>
      /// Directory of the last save, used as the starting folder for the next one.
      /// </summary>
      private string filePath = "";
      private string fileName = "";
      private StringBuilder stringBuilder = new StringBuilder();
      private List<string> lines = new List<string>();

      public DbSavePrintDialog(Window parent, string databaseServer, List<string> dbServers, List<string> dbNames)
      {
         InitializeComponent();

         MMLibM.Variables.traceLocale = myName;
         this.inParent = parent;

         // The report text is complete before the text box is filled below.
         AddLine("Database Servers:");

         // With no chosen server and no server list the section reads "N/A"; with only a chosen
         // server, that server alone is listed.
         if(databaseServer == "" && dbServers.Count == 0)
         {
            AddLine("N/A");
         }
         else if(dbServers.Count == 0)
         {
            AddLine(databaseServer);
         }
         else
         {
            foreach(string dbServer in dbServers)
            {
               AddLine(dbServer);
            }
         }

         // For server "S1" with no names the section is a blank line, "Server 'S1' Databases:" and
         // "N/A"; with no chosen server the section is left out.
         if(databaseServer != "")
         {
            AddLine(" ");
            AddLine("Server '" + databaseServer + "' Databases:");

            if(dbNames.Count == 0)
            {
               AddLine("N/A");
            }
            else
            {
               foreach(string dbName in dbNames)
               {
                  AddLine(dbName);
               }
            }
         }

         textReport.Text = stringBuilder.ToString();
         ShowMessage("");
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         this.ShowInTaskbar = false;
      }

      private void ButtonGoBack_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      private void ButtonSave_Click(object sender, RoutedEventArgs e)
      {
         ShowMessage("");

         gridWhole.IsEnabled = false;

         try
         {
            FD.SaveFileDialog savefile = new FD.SaveFileDialog();
            savefile.Title = "Select 'Save As' Report File";

            // FilterIndex 1 selects the first pair, Text; AddExtension appends .txt when the user
            // types no extension.
            savefile.Filter = "Text|*.txt|All files (*.*)|*.*";
            savefile.AddExtension = true;
            savefile.FilterIndex = 1;

            if(filePath != "")
            {
               savefile.InitialDirectory = filePath;
            }

            savefile.OverwritePrompt = true;

            if(savefile.ShowDialog() == FD.DialogResult.OK)
            {
               // Keeps the chosen folder for the next Save.
               filePath = Path.GetDirectoryName(savefile.FileName);
               fileName = Path.GetFileName(savefile.FileName);

               // Write it out for the user.                     
               StreamWriter writer = new StreamWriter(savefile.FileName);
               // Writes the same text shown in the text box.
               writer.Write(stringBuilder);
               writer.Close();

               ShowMessage("Database report saved to file", false);
            }
         }
         catch(Exception ex)
         {
            ShowMessage(ex.Message);
         }

         gridWhole.IsEnabled = true;
      }

      private void ButtonPrint_Click(object sender, RoutedEventArgs e)
      {
         ShowMessage("");

         gridWhole.IsEnabled = false;
         // Topmost is turned off so the print dialog can appear above this window; it is restored
         // afterwards, including after a failure.
         Topmost = false;

         try
         {
            PrintDialog dialog = new PrintDialog();
            if(dialog.ShowDialog() == true)
            {
               FlowDocument document = new FlowDocument();
               foreach(string line in lines)
               {
                  Paragraph paragraph = new Paragraph();
                  // Zero margin keeps the printed lines spaced like plain text rather than
                  // separate paragraphs.
                  paragraph.Margin = new Thickness(0);
                  paragraph.Inlines.Add(new Run(line));
                  document.Blocks.Add(paragraph);
               }
               DocumentPaginator paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;

               dialog.PrintDocument(paginator, "Database Report");
            }
         }
         catch(Exception ex)
         {
            ShowMessage(ex.Message);
         }

         Topmost = true;
         gridWhole.IsEnabled = true;
      }

      /// <summary>
      /// Keeps the display and save text in the builder and the print lines in the list identical,
      /// line for line.
      /// </summary>
      private void AddLine(string line)
      {
         lines.Add(line);
         stringBuilder.AppendLine(line);
      }

      /// <summary>
      /// Red for errors by default and blue otherwise; the label is hidden when the trimmed message
      /// is empty.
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
