using System;
using System.Collections.Generic;
using System.IO;

namespace MineVia {
   public class WebMonitorFunctions {

      private const string lineOne = "-- website addresses list below";

      // Strings for internal messages and exceptions
      private const string readError = "Error reading website list: ";
      private const string writeError = "Error writing website list: ";
      private string dataPath = "";

      // Read file and put web addresses into list, return any error in message
      public bool ReadList(ref List<string> webList, out string message) {
         webList.Clear();
         message = "";

         if(dataPath == "" && !SetDataPath(out message)) {
            return false;
         }

         // Each line is either a comment, beginning with "--", or one web address
         try {
            foreach(string line in File.ReadAllLines(dataPath)) {
               string url = line.Trim();
               if(url == "" || url.StartsWith("--")) {
                  continue;         // don't read comments, or blank lines
               }
               webList.Add(url);
            }
            return true;
         } catch(Exception ex) {
            message = readError + ex.Message;
            return false;
         }
      }

      // Write a web address list to the file, overwriting whatever is in the file now
      public bool WriteList(List<string> webList, out string message) {
         message = "";

         if(dataPath == "" && !SetDataPath(out message)) {
            return false;
         }

         try {
            List<string> lines = new List<string> { lineOne };
            lines.AddRange(webList);
            File.WriteAllLines(dataPath, lines);
            return true;
         } catch(Exception ex) {
            message = writeError + ex.Message;
            return false;
         }
      }

      // The website list sits in the Data folder that DbMonitorFunctions sets up
      private bool SetDataPath(out string message) {
         DbMonitorFunctions dbFuncs = new DbMonitorFunctions();
         if(!dbFuncs.SetDataPath(out message)) {
            return false;
         }
         try {
            dataPath = dbFuncs.dataPath.Substring(0, dbFuncs.dataPath.LastIndexOf('\\') + 1) + Constants.webMonitorFile;
            // A new file gets only the header line, so reading it yields an empty list.
            if(!File.Exists(dataPath)) {
               File.WriteAllLines(dataPath, new[] { lineOne });
            }
            return true;
         } catch(Exception ex) {
            dataPath = "";
            message = readError + ex.Message;
            return false;
         }
      }
   }
}
