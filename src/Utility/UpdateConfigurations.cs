using Logger;
using System;
using System.Text.RegularExpressions;

namespace MAMP.Utility
{
    /// <summary>
    /// Keeps the Apache configuration one for Apache 2.4: its PHP module line must load the module
    /// built for Apache 2.4 (php8apache2_4.dll and the like).
    /// </summary>
    public class UpdateConfigurations
    {
        private readonly LoggerToFile log;
        private readonly string apacheConf = Settings.GetBaseMampPath() + Constants.apacheconfpath;

        public UpdateConfigurations(LoggerToFile log)
        {
            this.log = log;
        }

        public bool IsApache24Configuration()
        {
            string text = FileManager.LoadTextFromFile(apacheConf);
            return text != null && Regex.IsMatch(text, @"LoadModule php.*_module.*php.*apache2_4\.dll""");
        }

        /// <summary>
        /// Backs up the configuration beside it, as WindowBase.BackupApacheConfFile names it, then
        /// points its PHP module line at the Apache 2.4 module of the same PHP version.
        /// </summary>
        public void CreateNewApache24Configuration()
        {
            if (!FileManager.FileExists(apacheConf))
            {
                log.Add2Log("E", "No Apache configuration found in: " + apacheConf);
                return;
            }
            string backup = Settings.GetBaseMampPath() + string.Format(Constants.apacheconftemplatepath, DateTime.Now.ToString("-yyyy-dd-MM-HH-mm-ss"));
            if (FileManager.CopyFile(apacheConf, backup, true))
            {
                log.Add2Log("I", "Backuped old Apache configuration in: " + backup);
            }
            var parser = new Parser(apacheConf, Settings.GetBaseMampPath() + Constants.mysqlconfpath);
            parser.writePHPVersion(parser.GetPHPversion());
            parser.SaveChanges();
            log.Add2Log("I", "Apache configuration updated to 2.4.");
        }
    }
}
