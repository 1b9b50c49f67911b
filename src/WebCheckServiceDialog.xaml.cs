/*
 * Keeps a dialog open while the web connection and the gap between web and local clocks are
 * checked again and again, telling the user what is still wrong until every check passes. After
 * the window renders, ContentRendered loops on the UI thread. On each pass it calls
 * CompareUTCDateTime and reads the shared MMLibW.Variables flags and messages, then processes
 * pending window messages and sleeps half a second. The Go Back button sets isClosing before
 * closing, which is how the loop learns to stop early. The first message label carries the web
 * messages, and the second says how far the machine clock is ahead or behind.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Forms;
using MMLibD;
using MMLibM;
using MMLibW;

namespace MineVia
{
    /// <summary>
    /// Interaction logic for WebCheckServiceDialog.xaml
    /// </summary>
    public partial class WebCheckServiceDialog : WindowBase
    {
        // Local variables.
        private Window inParent;
        /// <summary>
        /// Set only by ButtonGoBack_Click, and checked at the top of each loop pass in
        /// ContentRendered.
        /// </summary>
        private Boolean isClosing;
        private const string myName = "WebCheckServiceDialog";

        /// <summary>
        /// Shows a periodically updated dialog instructing user that the web connection is not available.
        /// </summary>
        /// <param name="parent"></param>
        public WebCheckServiceDialog(Window parent)
        {
            // Standard window assignments.
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;
            inParent = parent;

            // Setup page.
            labelContinuouslyChecking.Visibility = System.Windows.Visibility.Hidden;
            // Both hint labels stay hidden until the first failed check, and the blank messages
            // hide the two status labels.
            labelCorrect.Visibility = System.Windows.Visibility.Hidden;
            ShowMessage("");
            ShowMessage2("");
 
        }

        //**********************************************************************************
        //
        // From this window to others
        //
        //**********************************************************************************

        // Hide task bar - recover this window means recover parent window.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ShowInTaskbar = false;
        }

        // Checks web time.
        private void ContentRendered(object sender, EventArgs e)
        {
            WebFunctions webF = new WebFunctions();

            // Loop until web connection restored and time matched.
            while (!webF.CompareUTCDateTime() ||
                !MMLibW.Variables.WebConnectionChecked || 
                MMLibW.Variables.WebToLocalTimeMismatch ||
                MMLibW.Variables.WebConnectionSlow ||
                MMLibW.Variables.WebToLocalMessage != "")
            {
                // Close button pressed.
                if (isClosing)
                {
                    // The loop runs on the UI thread, so this return is how Go Back ends it early;
                    // the labels of a closing window are then left alone.
                    return;
                }

                // Inform the user that the web connection is still being checked.
                labelChecking.Visibility = System.Windows.Visibility.Hidden;
                labelContinuouslyChecking.Visibility = System.Windows.Visibility.Visible;
                labelCorrect.Visibility = System.Windows.Visibility.Visible;
                // The two messages are joined with a space; when both are blank, the trimmed
                // result is empty and the label is hidden.
                ShowMessage(MMLibW.Variables.WebToLocalMessage.Trim() + " " + MMLibW.Variables.WebToLocalMessage2.Trim());
                if (MMLibW.Variables.WebToLocalTimeMismatch)
                {
                    // The difference is always the larger time minus the smaller, so the TimeSpan
                    // is positive. For example, a web time 30 seconds after the local time shows
                    // "Your machine time is 00:00:30 behind".
                    if (MMLibW.Variables.WebUTCDateTime > MMLibW.Variables.LocalUTCDateTime)
                    {
                        TimeSpan timeDifference = MMLibW.Variables.WebUTCDateTime - MMLibW.Variables.LocalUTCDateTime;
                        ShowMessage2("Your machine time is " + timeDifference.ToString() + " " + "behind");
                    }
                    else
                    {
                        TimeSpan timeDifference = MMLibW.Variables.LocalUTCDateTime - MMLibW.Variables.WebUTCDateTime;
                        ShowMessage2("Your machine time is " + timeDifference.ToString() + " " + "ahead");
                    }
                }
                else
                {
                    ShowMessage2("");
                }

                // DoEvents processes pending window messages, so the labels repaint and a Go Back
                // click can set isClosing. The 500 ms sleep limits the loop to at most about two
                // passes per second.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(500);
            }

            // Web connection found and time matched.
            labelChecking.Visibility = System.Windows.Visibility.Hidden;
            labelContinuouslyChecking.Visibility = System.Windows.Visibility.Hidden;
            // Reached only when all five loop conditions pass; false selects the blue background
            // for the success note.
            ShowMessage("Internet connection checked successfully", false);
            ShowMessage2("");
            labelCorrect.Visibility = System.Windows.Visibility.Hidden;
        }





        //**********************************************************************************
        //
        // Windows button processing
        //
        //**********************************************************************************

        // Go back to home window.
        private void ButtonGoBack_Click(object sender, RoutedEventArgs e)
        {
            // Must be set before Close, so the running ContentRendered loop returns on its next
            // pass.
            isClosing = true;
            Close();
        }

        // Show label message in color.
        private void ShowMessage(string message, Boolean error = true)
        {
            labelStatusMessage.Content = "";
            if (!error)
            {
                labelStatusMessage.Background = Brushes.SteelBlue;
            }
            else
            {
                labelStatusMessage.Background = Brushes.Firebrick;
            }
            message = message.Trim();
            if (message == "")
            {
                labelStatusMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMessage.Visibility = Visibility.Visible;
            }
            labelStatusMessage.Content = message;
        }

        /// <summary>
        /// Works like ShowMessage but for the second label, which carries the ahead or behind clock
        /// text and is cleared when the clocks agree.
        /// </summary>
        private void ShowMessage2(string message, Boolean error = true)
        {
            labelStatusMessage2.Content = "";
            if (!error)
            {
                labelStatusMessage2.Background = Brushes.SteelBlue;
            }
            else
            {
                labelStatusMessage2.Background = Brushes.Firebrick;
            }
            message = message.Trim();
            if (message == "")
            {
                labelStatusMessage2.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMessage2.Visibility = Visibility.Visible;
            }
            labelStatusMessage2.Content = message;
        }
    }
}
