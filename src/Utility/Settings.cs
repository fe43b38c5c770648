using MAMP.Helpers;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace MAMP.Utility
{
    /// <summary>
    /// Install and user folders, the program's app settings (MAMP.exe.config in the install
    /// folder) and the language helpers. Every folder returned ends with a separator.
    /// </summary>
    public class Settings
    {
        private const string configFileName = "MAMP.exe.config";

        /// <summary>
        /// The install folder is the folder of the running program.
        /// </summary>
        public static string GetBaseMampPath()
        {
            return AppContext.BaseDirectory;
        }

        private static string UserFolder(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.companyName, name) + Path.DirectorySeparatorChar;
        }

        public static string GetCurrentUserMAMPFreeFolder()
        {
            return UserFolder(Constants.appName);
        }

        public static string GetCurrentUserMAMPFreeCloudPackFolder()
        {
            return GetCurrentUserMAMPFreeFolder() + "cloud" + Path.DirectorySeparatorChar;
        }

        public static string GetCurrentUserExecutePHPFolder()
        {
            return GetCurrentUserMAMPFreeFolder() + "php" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The MySQL data folder of the other edition, shared by all users.
        /// </summary>
        public static string GetAllUsersDBFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.appNamePRO, "db", "mysql") + Path.DirectorySeparatorChar;
        }

        public static string GetGeneralMAMPLogsFolder()
        {
            return GetBaseMampPath() + "logs" + Path.DirectorySeparatorChar;
        }

        public static string GetApacheBinFolder()
        {
            return GetBaseMampPath() + @"bin\apache\bin\";
        }

        public static string GetPathToPythonFolder()
        {
            return GetBaseMampPath() + @"bin\python";
        }

        public static string GetPathToPythonLibFolder()
        {
            return GetBaseMampPath() + @"bin\python\lib";
        }

        /// <summary>
        /// The bundled binaries are 64-bit when the Apache executable is.
        /// </summary>
        public static bool IsThis64BitBinariesDistro()
        {
            return SytemInformation.CheckIfExeIs64bit(GetBaseMampPath() + @"bin\apache\bin\httpd.exe");
        }

        /// <summary>
        /// True when the running program is the other edition.
        /// </summary>
        public static bool IsProVersion()
        {
            return Process.GetCurrentProcess().ProcessName == Constants.appNamePRO;
        }

        private static Configuration OpenConfig()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = GetBaseMampPath() + configFileName };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Returns null when the key is not in the config file.
        /// </summary>
        public static string ReadAppSetting(string key)
        {
            var setting = OpenConfig().AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }

        public static void SaveAppSetting(string key, string value)
        {
            var config = OpenConfig();
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Two-letter code of the user interface language, e.g. "de" or "en".
        /// </summary>
        public static string GetCurrentLanguageCode()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The language code, or "en" when the culture has none.
        /// </summary>
        public static string GetCurrentLanguageCodeGetDefault()
        {
            var code = GetCurrentLanguageCode();
            return code == "iv" || String.IsNullOrEmpty(code) ? "en" : code;
        }

        /// <summary>
        /// The help and start pages ship in German and English only.
        /// </summary>
        public static string GetCurrentLanguageCodeOnlyAvailable()
        {
            return GetCurrentLanguageCode() == "de" ? "de" : "en";
        }

        /// <summary>
        /// Tells the start page which language to show.
        /// </summary>
        public static string StartPageUpdateUrl(string url)
        {
            return url + (url.Contains("?") ? "&" : "?") + "language=" + GetCurrentLanguageCodeOnlyAvailable();
        }
    }
}
