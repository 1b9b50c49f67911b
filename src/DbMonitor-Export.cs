/*
 * Exports the rows currently in the monitor grid, either as a formatted report or as a CSV file.
 * Both methods read gridMonitorLog.Items, so the export contains only what the grid shows under
 * the current display choice. Each library call returns a bool, and a false result becomes an
 * ArgumentException carrying the library's outMessage. The single catch then shows and logs that
 * first failure, and every later step is skipped. ExportReport keeps a fixed order: start, title,
 * merge, header row, heading font, data rows, auto-fit, and then one finishing call chosen by
 * func.
 */
using System;
using System.Windows;
using MMLibD;
using MMLibM;
using Window = System.Windows.Window;

namespace MineVia
{
    public partial class DbMonitor : WindowBase
    {
        private void ExportReport(string func)
        {
            // Every exception, including those thrown here for a false step result, ends in the
            // catch below, so a failed export never reaches the click handler that called this
            // method.
            try //error intentionally caught in this procedure
            {
                // The four headers set numColumns, and the row arrays and the "A:D" range also
                // assume four columns, so adding a column means changing all three together.
                string[] headers = new string[] { "Date/Time", "Server", "Database", "Status" };
                int numColumns = headers.Length;
                string autoFitRange = "A:D";

                ExportFunctions exportFunctions = new();
                // The export stops before anything is written if Start returns false or if it
                // succeeds but reports isReady as false.
                if (!exportFunctions.Start(func, out bool isReady, true) || !isReady)
                    throw new ArgumentException(exportFunctions.outMessage);

                if (!exportFunctions.Title("Database Monitor Log", 30, 14))
                    throw new ArgumentException(exportFunctions.outMessage);

                // The title row is merged across columns 1 to numColumns, which is 1 to 4 here.
                if (!exportFunctions.Merge(1, numColumns))
                    throw new ArgumentException(exportFunctions.outMessage);
                if (!exportFunctions.DataRow(numColumns, headers))
                    throw new ArgumentException(exportFunctions.outMessage);

                if (!exportFunctions.HeadingFont())
                    throw new ArgumentException(exportFunctions.outMessage);

                foreach (DbMonitorModel r in gridMonitorLog.Items)
                {
                    string[] rowFields = new string[] { "", "", "", "" };
                    // f starts at -1 and is pre-incremented, so the four fields fill indexes 0 to
                    // 3 in the same order as the headers.
                    int f = -1;
                    rowFields[++f] = (r.LogTime.ToString());
                    rowFields[++f] = r.LogServer;
                    rowFields[++f] = r.LogDatabase;
                    rowFields[++f] = r.LogStatus;
                    if (!exportFunctions.DataRow(numColumns, rowFields))
                        throw new ArgumentException(exportFunctions.outMessage);
                }

                // Auto-fit runs only after every row is written, so column widths reflect the data
                // as well as the headers.
                if (!exportFunctions.AutoFit(autoFitRange))
                    throw new ArgumentException(exportFunctions.outMessage);

                // "Excel" and "CSV" both finish with SaveAs, and any other value, for example an
                // unexpected choice, ends through End(false).
                switch (func)
                {
                    case "Worksheet":
                        if (!exportFunctions.Workbook())
                            throw new ArgumentException(exportFunctions.outMessage);
                        break;
                    case "Excel":
                        if (!exportFunctions.SaveAs())
                            throw new ArgumentException(exportFunctions.outMessage);
                        break;
                    case "CSV":
                        if (!exportFunctions.SaveAs())
                            throw new ArgumentException(exportFunctions.outMessage);
                        break;
                    case "Print":
                        if (!exportFunctions.Print())
                            throw new ArgumentException(exportFunctions.outMessage);
                        break;
                    default:
                        if (!exportFunctions.End(false))
                            throw new ArgumentException(exportFunctions.outMessage);
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                // The failure is logged under this class's name as well as shown in red in the
                // status label.
                LogMessage.Log(new LogMessageModel() { Location = myClass, Message = ex.Message });
            }
        }

        private void ExportToCSV(string func)
        {
            try //error intentionally caught in this procedure
            {
                string[] headers = new string[] { "Date/Time", "Server", "Database", "Status" };
                int numColumns = headers.Length;

                // The type is fully qualified because this method has the same name as the library
                // class.
                MMLibM.ExportToCSV exportFunctions = new();
                // Unlike ExportReport, there is no title, merge, font or auto-fit step, so the
                // header row is the first row written.
                if (!exportFunctions.Start(func, true))
                    throw new ArgumentException(exportFunctions.outMessage);

                if (!exportFunctions.DataRow(numColumns, headers))
                    throw new ArgumentException(exportFunctions.outMessage);


                foreach (DbMonitorModel r in gridMonitorLog.Items)
                {
                    string[] rowFields = new string[] { "", "", "", "" };
                    int f = -1;
                    rowFields[++f] = (r.LogTime.ToString());
                    rowFields[++f] = r.LogServer;
                    rowFields[++f] = r.LogDatabase;
                    rowFields[++f] = r.LogStatus;
                    if (!exportFunctions.DataRow(numColumns, rowFields))
                        throw new ArgumentException(exportFunctions.outMessage);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                LogMessage.Log(new LogMessageModel() { Location = myClass, Message = ex.Message });
            }
        }
    }
}
