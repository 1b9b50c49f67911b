/*
 * Keeps a text file that lists database connections and turns it into DatabaseModel entries, and
 * writes such a list back to it. SetDataPath finds the data folder and creates the file with a
 * header line if it is missing; ReadList calls it when dataPath is still empty. ReadList then
 * splits each connection string into server, database, security, user and password, using the key
 * names of the access method. WriteList does not call SetDataPath itself, so it needs dataPath to
 * be set already, normally by an earlier ReadList.
 */
using MMLibD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MineVia {
   public class DbMonitorFunctions {

      private const string myClass = "DbMonitorFunctions";
      // Database types

      // connect needs to know, so save it here
      private const string mssql = "mssql";
      private const string mysql = "mysql";
      /// <summary>
      /// Header written as the first line of every new or rewritten file; ReadList skips it because
      /// it starts with "--".
      /// </summary>
      private const string lineOne = "-- database connections list below";

      // Strings for internal messages and exceptions
      private const string readError = "Error reading database list: ";
      private const string writeError = "Error writing database list: ";
      /// <summary>
      /// Full path of the list file once SetDataPath succeeds; empty means it is not set up yet.
      /// </summary>
      internal string dataPath = "";

      // Read file and put databses into list, return any error in message
      public bool ReadList(ref List<DatabaseModel> dbList, out string message) {
         int ndx = 0;
         string conn;
         string content;

         // The caller's list is emptied first, so entries from an earlier read never remain.
         dbList.Clear();
         message = "";

         if(dataPath == "") {
            if(!SetDataPath(out message)) {
               return false;
            }
         }

         // Each line is either a comment, beginning with "--", or a database connection string
         // Throw an exception if any error
         try {
            StreamReader reader = new StreamReader(dataPath);
            while((conn = reader.ReadLine()) != null) {
               conn = conn.Trim();
               // Lines of zero or one character are skipped, so the one-character checks below
               // always have text to look at.
               if(conn.Length < 2 || conn.Substring(0, 2) == "--") {
                  continue;         // don't read comments, or short lines
               }
               DatabaseModel db = new DatabaseModel();
               int s = -1;
               if(conn.Length >= 7 && conn.Substring(0, 7).ToLower() == "(mssql)") {
                  conn = conn.Substring(7);
                  db.AccessMethod = mssql;
               } else if(conn.Length >= 7 && conn.Substring(0, 7).ToLower() == "(mysql)") {
                  conn = conn.Substring(7);
                  db.AccessMethod = mysql;
               } else {
                  // A line with no prefix counts as mssql, while any other "(...)" prefix is
                  // skipped.
                  if(conn.Substring(0, 1) != "(") {
                     db.AccessMethod = mssql;
                  } else {
                     continue;         // unknown access method, skip the line
                  }
               }
               // The stored connection string keeps its spaces, but the values taken below come
               // from the copy with every space removed, so "Data Source = My Server;" gives the
               // server "MyServer".
               db.ConnectionString = conn;
               // Allow spaces in connect string
               conn = conn.Replace(" ", "");
               if(db.AccessMethod == mssql) {
                  // The offset is the length of the key, here 11 for "datasource=", so that the
                  // value begins right after the equals sign.
                  s = conn.ToLower().IndexOf("datasource=");
                  ndx = 11;
               }
               if(db.AccessMethod == mysql) {
                  s = conn.ToLower().IndexOf("server=");
                  ndx = 7;
               }
               // A value counts only when a ';' follows it. A line without both a server and a
               // database value is dropped with no message, while a missing security, user or
               // password just leaves that field unset.
               if(s >= 0) {
                  // Worked example for mysql: "server=db1;database=sales;uid=app;pwd=x;" gives
                  // index 0 plus 7, so content is "db1;database=...", and the text before the
                  // first ';' gives the server "db1".
                  content = conn.Substring(s + ndx);
                  s = content.ToLower().IndexOf(";");
                  if(s >= 0) {
                     db.DatabaseServer = content.Substring(0, s);
                     if(db.AccessMethod == mssql) {
                        s = conn.ToLower().IndexOf("initialcatalog=");
                        ndx = 15;
                     }
                     if(db.AccessMethod == mysql) {
                        s = conn.ToLower().IndexOf("database=");
                        ndx = 9;
                     }
                     if(s >= 0) {
                        content = conn.Substring(s + ndx);
                        s = content.ToLower().IndexOf(";");
                        if(s >= 0) {
                           db.DatabaseName = content.Substring(0, s);
                           // The integrated-security key is the same for both access methods.
                           s = conn.ToLower().IndexOf("integratedsecurity=");
                           ndx = 19;
                           if(s >= 0) {
                              content = conn.Substring(s + ndx);
                              s = content.ToLower().IndexOf(";");
                              if(s >= 0) {
                                 db.Security = content.Substring(0, s);
                              }
                           }
                           if(db.AccessMethod == mssql) {
                              s = conn.ToLower().IndexOf("userid=");
                              ndx = 7;
                           }
                           if(db.AccessMethod == mysql) {
                              s = conn.ToLower().IndexOf("uid=");
                              ndx = 4;
                           }
                           if(s >= 0) {
                              content = conn.Substring(s + ndx);
                              s = content.ToLower().IndexOf(";");
                              if(s >= 0) {
                                 db.UserId = content.Substring(0, s);
                              }
                           }
                           if(db.AccessMethod == mssql) {
                              s = conn.ToLower().IndexOf("password=");
                              ndx = 9;
                           }
                           if(db.AccessMethod == mysql) {
                              s = conn.ToLower().IndexOf("pwd=");
                              ndx = 4;
                           }
                           if(s >= 0) {
                              content = conn.Substring(s + ndx);
                              s = content.ToLower().IndexOf(";");
                              if(s >= 0) {
                                 db.Password = content.Substring(0, s);
                              }
                           }
                           dbList.Add(db);
                        }
                     }
                  }
               }
            }
            // Reaching the end of the file counts as success, even if no line gave a database.
            reader.Close();
            return true;
         } catch(Exception ex) {
            // Any failure while reading returns false with the reason in message; dbList may then
            // hold the entries added before the failure.
            message = readError + ex.Message;
            return false;
         }
      }

      // Write a database list to the file
      public bool WriteList(List<DatabaseModel> dbList, out string message) {
         message = "";
         // Write the entire database list, overwriting whatever is in the file now
         // There won't be many databases, so no need to do anything fancier here
         try {
            // Deleting and then appending makes a new file, so it ends up holding only the header
            // and the current list.
            File.Delete(dataPath);
            using(StreamWriter writer = File.AppendText(dataPath)) {
               writer.WriteLine(lineOne);
               for(int i = 0; i < dbList.Count; i++) {
                  // Each entry is written as text through WriteLine(object), so the file holds
                  // whatever text form DatabaseModel gives.
                  writer.WriteLine(dbList[i]);
               }
               writer.Flush();
               writer.Close();
            }
            return true;
         } catch(Exception ex) {
            message = writeError + ex.Message;
            return false;
         }
      }

      public bool SetDataPath(out string message) {
         // MMDbMonitorLib may be used in the context of a ClickOnce application, which can't write to Program Files
         // So write to Program Data\DalraDor if that's where the EXE is located
         message = "";
         try {
            string pPath, appPath;
            bool inProgramFiles = false;

            appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            pPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // A prefix match counts only if the application folder is longer than the Program
            // Files path, and the comparison is case-sensitive; for example "C:\Program Files\App"
            // matches "C:\Program Files".
            if(appPath.Length > pPath.Length && appPath.Substring(0, pPath.Length) == pPath) {
               inProgramFiles = true;
            }
            // Both the 64-bit and the 32-bit Program Files folders are checked, and a match on
            // either one moves the data to the shared application-data folder.
            pPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if(appPath.Length > pPath.Length && appPath.Substring(0, pPath.Length) == pPath) {
               inProgramFiles = true;
            }
            if(inProgramFiles) {
               dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
               dataPath += "\\DalraDor\\Data";
            } else {
               dataPath = appPath + "\\Data";
            }
            // Make the data folder if it doesn't already exist
            if(!Directory.Exists(dataPath)) {
               Directory.CreateDirectory(dataPath);
            }
            // The folder is created before the file name is added, so CreateDirectory gets only
            // the folder path.
            dataPath += "\\MMMonitorDb.txt";
            // A new file gets only the header, so a first ReadList returns true with an empty
            // list.
            if(!File.Exists(dataPath)) {
               using(StreamWriter writer = File.AppendText(dataPath)) {
                  writer.WriteLine(lineOne);
                  writer.Flush();
                  writer.Close();
               }
            }
            return true;
         } catch(Exception ex) {
            // Setup failures are reported with the read-error prefix. The path is cleared so the
            // next call sets up again.
            dataPath = "";
            message = readError + ex.Message;
            return false;
         }
      }
   }
}
