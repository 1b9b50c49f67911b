using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MMLibD;
using MMLibM;

namespace MineVia
{
	/// <summary>
	/// Contains menu implementations for this project
	/// </summary>
	public static class Menu
	{
        /// <summary>
        /// Class name.
        /// </summary>
        private const string myClass = "Menu";
        /// <summary>
        /// About this application
        /// </summary>
        public static void About(Window parent)
        {
            AboutBoxModel model = new AboutBoxModel();
            // Version text is computed once in Constants from the executable's file date.
            model.VersionRelease = Constants.versionRelease;
            // Set after construction so it replaces the prefix the model starts with. Other
            // properties keep whatever the constructor set.
            model.Trademark1Prefix = "'DalraDor Diagnostics'"; // override base
            // The library builds and shows the box from the filled model.
            MMLibM.Menu.About(parent, model);
        }
        /// <summary>
        /// Open the DalraDor.com contact page
        /// </summary>
        /// <param name="parent"></param>
        public static void ContactDalraDor(Window parent)
        {
            // Opening the page is handed to MMLibM.Browser. Nothing here waits for the page or
            // catches a failure.
            MMLibM.Browser.Start("https://dalrador.com/Home/Contact");
        }
        /// <summary>
        /// Help with this application
        /// </summary>
        public static void Help(Window parent)
        {
        }
        /// <summary>
        /// Instructions for this application
        /// </summary>
        public static void Overview(Window parent)
        {
            Instructions instructions = new Instructions(parent, "mmbackuprestore-overview");
            // Centered on the parent before Show, so it opens in place instead of moving after it
            // appears.
            Display.CenterDialogCoordinates(parent, instructions);
            // Opened with Show, so this method returns without waiting for the window to close.
            instructions.Show();
        }
        /// <summary>
        /// Display license agreement
        /// </summary>
        /// <param name="parent"></param>
        public static void LicenseAgreement(Window parent)
		{
            // Licence display is handled entirely in MMLibM. This wrapper only passes the owner
            // window.
            MMLibM.Menu.LicenseAgreement(parent);
        }
        /// <summary>
        /// Open the DalraDor.com website with default browser
        /// </summary>
        /// <param name="parent"></param>
        public static void DalraDorWebsite(Window parent)
        {
            MMLibM.Browser.Start("https://DalraDor.com");
        }
        /// <summary>
        /// Used to open messages at startup
        /// </summary>
        public static void MessagePrefer(Window parent)
        {
        }
        /// <summary>
        /// Display messages from the publisher
        /// </summary>
        public static void Messages(Window parent)
        {
        }
        /// <summary>
        /// Display news from the publisher
        /// </summary>
        public static void News(Window parent)
        {
        }
        /// <summary>
        /// Display the publishers privacy agreement
        /// </summary>
        public static void Privacy(Window parent)
        {
            MMLibM.Browser.Start("https://dalrador.com/Home/Privacy");
        }
        /// <summary>
        /// Information about the system
        /// </summary>
        public static void System(Window parent)
        {
        }
        /// <summary>
        /// Check for product updates
        /// </summary>
        public static void Updates(Window parent)
        {
        }
        /// <summary>
        /// Open guide in default browser
        /// </summary>
        public static void UserGuide(Window parent)
        {
        }
    } // end Menu
} // end namespace
