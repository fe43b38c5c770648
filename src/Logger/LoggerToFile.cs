using MAMP.Utility;

namespace Logger
{
    /// <summary>
    /// Appends lines to one log file in the install's logs folder through SimpleLogger. Each line
    /// carries the level letter the caller passes ("I", "E", "S", "F"). Nothing is written until
    /// IsEnabled is set (the /logenable switch).
    /// </summary>
    public class LoggerToFile
    {
        public static bool IsEnabled { get; set; }

        private readonly string logFileName;

        public LoggerToFile(string logFileName)
        {
            this.logFileName = logFileName;
        }

        public void Add2Log(string type, string message)
        {
            if (IsEnabled)
            {
                SimpleLogger.Add2LogDirectly(Settings.GetGeneralMAMPLogsFolder() + logFileName, "[" + type + "] " + message);
            }
        }
    }
}
