using MAMP.Utility;
using System;
using System.IO;

namespace Logger
{
    /// <summary>
    /// Appends lines to one log file in the install's logs folder. Each line carries the time and
    /// the level letter the caller passes ("I", "E", "S", "F"). Nothing is written until
    /// IsEnabled is set (the /logenable switch).
    /// </summary>
    public class LoggerToFile
    {
        private static readonly object fileLock = new object();

        public static bool IsEnabled { get; set; }

        private readonly string logFileName;

        public LoggerToFile(string logFileName)
        {
            this.logFileName = logFileName;
        }

        public void Add2Log(string type, string message)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Settings.GetGeneralMAMPLogsFolder());
                    File.AppendAllText(Settings.GetGeneralMAMPLogsFolder() + logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }

        public void AddToLog(string type, string message)
        {
            Add2Log(type, message);
        }
    }
}
