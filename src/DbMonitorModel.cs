namespace MineVia
{
    /// <summary>
    /// Class definition for saving and accessing Db monitoring information
    /// </summary>
    public class DbMonitorModel
    {
        /// <summary>
        /// One log row per database check, with every field kept as display text.
        /// </summary>
        public string RowColor { get; set; }
        public string LogTime { get; set; }
        public string LogServer { get; set; }
        public string LogDatabase { get; set; }
        public string LogStatus { get; set; }

        public DbMonitorModel()
        {
        }
    } // end class
} // end namespace
