/*
 * A dialog that hides its taskbar entry on load and closes on Go Back. It shows status messages in
 * the same red or blue label as the other database windows. It records its own name as the trace
 * locale when created.
 */
using MMLibM;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;

namespace MineVia
{
   public partial class DbProtectionDialog : WindowBase
   {
      private Window inParent;
      private const string myName = "DbProtectionDialog";

      private string databaseServer = "";
      private string integratedSecurity = "";
      private string userId = "";
      private string password = "";
      private List<string> dbServers = new List<string>();
      private List<string> dbNames = new List<string>();

      private struct ReportStruct
      {
         public string Name { get; set; }
      }
           
      public DbProtectionDialog(Window parent)
      {
         InitializeComponent();

         // Marks this dialog as the current trace locale in the shared MMLibM variables.
         MMLibM.Variables.traceLocale = myName;
         this.inParent = parent;

         ShowMessage("");
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         // Keeps the dialog from adding its own taskbar button.
         this.ShowInTaskbar = false;
      }

      private void ButtonGoBack_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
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
