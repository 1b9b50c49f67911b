// Stand-in for the maker's MMLibL library (run log), which no registry serves.
// It holds only the members this project calls.
using System;
using System.IO;
using System.Reflection;

namespace MMLibL
{
    public static class LogToFile
    {
        private static readonly DateTime runStart = DateTime.Now;
        private static readonly object fileLock = new object();

        /// <summary>
        /// Appends a time-stamped line to this run's log file, in the folder the Run Logs window lists.
        /// Never throws.
        /// </summary>
        public static void LogActivity(string text)
        {
            try
            {
                string appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string folder = appPath + "\\Log";
                foreach (Environment.SpecialFolder programFiles in new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
                {
                    string pPath = Environment.GetFolderPath(programFiles);
                    if (appPath.Length > pPath.Length && appPath.Substring(0, pPath.Length) == pPath)
                    {
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DalraDor\\Log";
                    }
                }
                string file = folder + "\\" + Assembly.GetEntryAssembly().GetName().Name + "-" + runStart.ToString("yyyyMMdd-HHmmss") + ".log";
                lock (fileLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
