/*
 * Holds one PHP version's php.ini, read whole into memory when an instance is made, and rewrites
 * three path settings in that text before saving it back. The ini path is base path +
 * conf\<version>\php.ini. The parameterless constructor picks the version by scanning the version
 * folders for the highest key below 56. WriteAllConfigs is the public writer: it runs the
 * error_log, extension_dir and session.save_path replacements on the in-memory text in turn and
 * then saves the result over the same file. A replacement changes a setting only if it is already
 * in the file with a quoted value; a setting that is absent stays absent.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO.Compression;

namespace MAMP.Utility
{
    public class PHPSettings
    {
        /// <summary>
        /// In-memory copy of the ini file; the Write methods edit it in place and SaveIniToPHPFile
        /// writes it out.
        /// </summary>
        private string phpConfText { get; set; }
        private string phpConf { get; set; }
        private string phpConfIni { get; set; }
        private string phpverMain { get; set; }

        /// <summary>
        /// Chains to the version constructor; when no version key below 56 is found,
        /// GetLatest55PHPVersion throws and no instance is made.
        /// </summary>
        public PHPSettings()
            : this(PHPSettings.GetLatest55PHPVersion().Value)
        {
        }

        public PHPSettings(string phpversion)
        {
            phpverMain = phpversion;


            // The version string serves as a folder name here under conf\ and, in the other
            // methods, under bin\php\.
            phpConf = Settings.GetBaseMampPath() + @"conf\" + phpversion + @"\php.ini";

            SimpleLogger.Add2LogDirectly("php version ini: " + phpConf);

            // set the content to class PHP INI
            SimpleLogger.Add2LogDirectly("LoadTextFromFile from phpConf.");
            // The file is read only here, so edits made to it on disk after construction are
            // overwritten when WriteAllConfigs saves this copy.
            phpConfText = FileManager.LoadTextFromFile(phpConf);
        }

        public string GetExecPHPVersionPath()
        {
            return FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"bin\php\" + phpverMain + @"\php.exe");
        }

        public string GetExecPHPVersion()
        {
            return phpverMain;
        }

        public string GetExecPHPIni()
        {
            return phpConf;
        }

        /// <summary>
        /// Returns the directory entry with the largest key that is below 56; e.g. keys 54, 55 and
        /// 70 give the entry for 55. Because maxval starts at 0 and the test is strict, a key of 0
        /// or less never wins, and when nothing wins the exception below is thrown.
        /// </summary>
        static private KeyValuePair<double, string> GetLatest55PHPVersion()
        {
            SimpleLogger.Add2LogDirectly("Checking Final phpversion in branch 55...");
            Dictionary<double, string> versions = FileManager.PHPVersionsFromDirectory(false);

            double maxval = 0;
            string total = string.Empty;

            KeyValuePair<double, string> kval = new KeyValuePair<double, string>();

            foreach (KeyValuePair<double, string> kv in versions)
            {
                // A strict < 56 keeps 56 and every higher key out; when two keys are equal the
                // first one seen is kept.
                if ((kv.Key < 56) && maxval < kv.Key)
                {
                    maxval = kv.Key;
                    total = kv.Value;
                    kval = kv;
                }
            }



            if (total != string.Empty)
            {
                SimpleLogger.Add2LogDirectly("Final phpversion in branch 55 is: " + total);
            }
            else
                throw new Exception("Error - phpversion 5.5 does not exist in branch 5.5!");

            return kval;


        }

        private bool WritePHPErrorLogToConf()
        {
            string path = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.mainlogsPath + @"php_error.log");

            path = FileManager.ChangeBackSlashToSlash(path);
            // Matches an error_log line with a double-quoted value that directly follows one or
            // more line breaks and uses exactly " = "; a line starting ";error_log" or an unquoted
            // value does not match.
            string Regxstr = "[\\r\\n]+error_log = \\\"([^\\\"]+)\\\"";
            MatchCollection matches = Regex.Matches(this.phpConfText, Regxstr);

            if (matches.Count > 0)
            {
                MatchCollection matches2 = Regex.Matches(matches[0].Value, @"\""[^\""]*\""");
                if (matches2.Count > 0)
                {
                    matches2[0].Value.Replace("\"", "");
                    // Replace swaps every occurrence of the matched text, leading line breaks
                    // included, for one \r\n plus the new line; e.g. "\n\nerror_log = \"x\""
                    // becomes "\r\nerror_log = \"<logs path>\"". The path has first passed through
                    // ChangeBackSlashToSlash.
                    this.phpConfText = this.phpConfText.Replace(matches[0].Value, "\r\n" + "error_log = \"" + path + "\"");
                }

                return true;
            }

            return false;
        }

        private bool WritePHPExtensionDirToConf()
        {
            string path = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"bin\php\" + phpverMain + @"\" + @"ext\");

            path = FileManager.ChangeBackSlashToSlash(path);
            // Same match-and-replace as for error_log, pointing extension_dir at
            // bin\php\<version>\ext\ for this instance's version.
            string Regxstr = "[\\r\\n]+extension_dir = \\\"([^\\\"]+)\\\"";
            MatchCollection matches = Regex.Matches(this.phpConfText, Regxstr);

            if (matches.Count > 0)
            {
                MatchCollection matches2 = Regex.Matches(matches[0].Value, @"\""[^\""]*\""");
                if (matches2.Count > 0)
                {
                    matches2[0].Value.Replace("\"", "");
                    this.phpConfText = this.phpConfText.Replace(matches[0].Value, "\r\n" + "extension_dir = \"" + path + "\"");
                }

                return true;
            }

            return false;
        }


        private bool WritePHPSessionSavePathToConf()
        {
            string path = Settings.GetBaseMampPath() + @"bin\php\sessions\";

            // Unlike the other two patterns, this one expects no spaces around =, and the path
            // skips the slash helpers, so it is written with whatever separators the base path
            // has.
            string Regxstr = "[\\r\\n]+session.save_path=\\\"([^\\\"]+)\\\"";
            MatchCollection matches = Regex.Matches(this.phpConfText, Regxstr);

            if (matches.Count > 0)
            {
                MatchCollection matches2 = Regex.Matches(matches[0].Value, @"\""[^\""]*\""");
                if (matches2.Count > 0)
                {
                    matches2[0].Value.Replace("\"", "");
                    this.phpConfText = this.phpConfText.Replace(matches[0].Value, "\r\n" + "session.save_path=\"" + path + "\"");
                }

                return true;
            }

            return false;
        }


        private void SaveIniToPHPFile()
        {
            // Writes to the same path the constructor read from, replacing the whole file with the
            // edited text.
            FileManager.SaveTextToFile(phpConf, this.phpConfText, null);
        }

        public void WriteAllConfigs()
        {
            SimpleLogger.Add2LogDirectly("PHP command interface: Write All Configs.");
            // The three edits work on the same text one after another; their results are not
            // checked, and the file is saved even when none of them matched.
            WritePHPErrorLogToConf();
            WritePHPExtensionDirToConf();
            WritePHPSessionSavePathToConf();

            SaveIniToPHPFile();
            SimpleLogger.Add2LogDirectly("PHP command interface: Finished Writing All Configs.");
        }
    }
}
