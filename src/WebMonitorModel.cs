/*
 * Holds one website monitoring log row as strings: row color, time, website and status.
 */
namespace MineVia
{
    public class WebMonitorModel
    {
        public string RowColor { get; set; }
        public string LogTime { get; set; }
        public string LogWebsite { get; set; }
        public string LogStatus { get; set; }

        public WebMonitorModel()
        {
        }
    }
}
