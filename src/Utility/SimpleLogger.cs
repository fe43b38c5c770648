using System;
using System.IO;

namespace MAMP.Utility
{
    /// <summary>
    /// Static logger for classes without a LoggerToFile of their own. Messages go to the install's
    /// mampapp.log while IsEnabled is set; a message for a named file is always written.
    /// </summary>
    public class SimpleLogger
    {
        private static readonly object fileLock = new object();

        public static bool IsEnabled { get; set; }

        public static void Add2LogDirectly(string message)
        {
            if (IsEnabled)
            {
                Add2LogDirectly(Settings.GetGeneralMAMPLogsFolder() + "mampapp.log", message);
            }
        }

        public static void Add2LogDirectly(string logFilePath, string message)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                    File.AppendAllText(logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }
    }
}
