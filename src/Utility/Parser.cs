/*
 * Loads the Apache, MySQL, PHP, nginx and two phpMyAdmin configuration files as whole strings when
 * constructed, reads single settings out of them with regular expressions, and edits them in
 * memory by string replacement. Edits to those texts stay in memory until SaveChanges writes all
 * six path and text pairs back. The two-argument constructor picks the php.ini to load by
 * comparing the PHP version named in the Apache LoadModule line with GetPhpMin and GetPhpMax,
 * while the three-argument one is handed the php.ini path. Most readers return String.Empty when
 * their pattern is absent, and most writers return false, log, or do nothing in that case. Many
 * writers replace every occurrence of the old matched text in the file, not only the line that was
 * found.
 */
using MAMP.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace MAMP.Utility
{
    /// <summary>
    /// Each instance works on the file contents read by its constructor, and a later SaveChanges
    /// writes the texts held here rather than re-reading the files.
    /// </summary>
    public class Parser
    {
        #region Properties

        private String ConfigurationText { get; set; }

        /// <summary>
        /// Each *Conf property holds a file path and the matching *ConfText holds the text read
        /// from it; SaveChanges pairs them up again when writing.
        /// </summary>
        String apacheConf { get; set; }
        String mysqlConf { get; set; }
        String phpConf { get; set; }
        String phpConfMax { get; set; }
        String NginxConf { get; set; }
        String phpmyAdminConf { get; set; }
        String phpmyAdmin5Conf { get; set; }
        String phpmyAdminConfText { get; set; }
        String phpmyAdmin5ConfText { get; set; }
        String apacheConfText { get; set; }
        String mysqlConfText { get; set; }
        String phpConfText { get; set; }
        String phpConfTextMax { get; set; }
        String NginxConfText { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The Apache text has to be loaded before GetPHPversion runs, because that method reads
        /// apacheConfText, and the MySQL text has to be loaded before the final data directory log
        /// line. The php.ini path always takes the form Settings.GetBaseMampPath() + "conf\\" +
        /// version folder + "\\php.ini"; only the chosen version folder differs between branches.
        /// </summary>
        public Parser(String apachefile, String mysqlfile)
        {
            apacheConf = apachefile;
            mysqlConf = mysqlfile;
            // The nginx path is not a parameter; it is always derived from the base path plus
            // Constants.nginxConfPath.
            NginxConf = Settings.GetBaseMampPath() + Constants.nginxConfPath;
            #region Logging pre-load

            SimpleLogger.Add2LogDirectly("Loading conf files.");

            #endregion Logging pre-load

            apacheConfText = FileManager.LoadTextFromFile(apacheConf);
            mysqlConfText = FileManager.LoadTextFromFile(mysqlConf);
            NginxConfText = FileManager.LoadTextFromFile(NginxConf);

            #region Logging post-load

            SimpleLogger.Add2LogDirectly("apacheConfText: " + TextHelper.GetTextIfAvailable(apacheConfText, 20));

            SimpleLogger.Add2LogDirectly("mysqlConfText: " + TextHelper.GetTextIfAvailable(mysqlConfText, 20));

            SimpleLogger.Add2LogDirectly("mysqlConfText: " + TextHelper.GetTextIfAvailable(NginxConfText, 20));

            SimpleLogger.Add2LogDirectly("GetPHPversion.");
            Debug.WriteLine("GetPHPversion.");

            SimpleLogger.Add2LogDirectly("Apache version set is: " + Parser.apacheversion);

            // GetPHPversion returns the version folder text found in the Apache LoadModule line,
            // or String.Empty when there is none. The branches below compare it with folder names.
            String phpverFromApache = this.GetPHPversion();
            SimpleLogger.Add2LogDirectly("phpverFromApache is:" + phpverFromApache);

            SimpleLogger.Add2LogDirectly("GetPhpMin." + GetPhpMin());

            SimpleLogger.Add2LogDirectly("GetPhpMax." + GetPhpMax());

            #endregion Logging post-load

            // The comparison is exact string equality. For example, if Apache names php8.1.0,
            // GetPhpMin gives php7.4.33 and GetPhpMax gives php8.1.0, the second branch runs and
            // the path ends in "conf\\php8.1.0\\php.ini". An empty version matches neither name
            // unless a folder name is also empty, so it falls to GetCheckedPhpMax. Each GetPhpMin
            // and GetPhpMax call queries FileManager.PHPVersionsFromDirectory again.
            if (phpverFromApache == this.GetPhpMin())
            {
                this.phpConf = Settings.GetBaseMampPath() + "conf\\" + this.GetPhpMin() + "\\php.ini";
                this.phpConfText = FileManager.LoadTextFromFile(this.phpConf);
            }
            else if (phpverFromApache == this.GetPhpMax())
            {
                SimpleLogger.Add2LogDirectly("GetPhpMax check.");
                Debug.WriteLine("GetPhpMax check.");
                this.phpConf = Settings.GetBaseMampPath() + "conf\\" + this.GetPhpMax() + "\\php.ini";
            }
            else
            {
                SimpleLogger.Add2LogDirectly("PHP else check.");
                Debug.WriteLine("PHP else check.");
                // Used when the Apache version matches neither end. GetCheckedPhpMax may itself
                // fall back to GetPhpMin when the warning lookup flags the version.
                this.phpConf = Settings.GetBaseMampPath() + "conf\\" + this.GetCheckedPhpMax() + "\\php.ini";
            }

            SimpleLogger.Add2LogDirectly("LoadTextFromFile from phpConf.");
            Debug.WriteLine("LoadTextFromFile from phpConf.");

            // The php.ini text is loaded here from whichever path the branches above chose, so
            // phpConfText always matches phpConf after construction.
            this.phpConfText = FileManager.LoadTextFromFile(phpConf);

            // Both phpMyAdmin configuration paths are built from the base path and folder
            // constants. WritemySQLPortToPhpMyAdminConf later picks between the two texts.
            phpmyAdminConf = Settings.GetBaseMampPath() + Constants.phpMyAdminFolder + "config.inc.php";
            phpmyAdminConfText = FileManager.LoadTextFromFile(phpmyAdminConf);

            phpmyAdmin5Conf = Settings.GetBaseMampPath() + Constants.phpMyAdmin5Folder + "config.inc.php";
            phpmyAdmin5ConfText = FileManager.LoadTextFromFile(phpmyAdmin5Conf);
            SimpleLogger.Add2LogDirectly("apacheConf: " + apacheConf);
            SimpleLogger.Add2LogDirectly("mysqlConf: " + mysqlConf);
            SimpleLogger.Add2LogDirectly("phpConf: " + phpConf);
            SimpleLogger.Add2LogDirectly("phpmyAdminConf: " + phpmyAdminConf);
            SimpleLogger.Add2LogDirectly("phpmyAdmin5Conf: " + phpmyAdmin5Conf);
            SimpleLogger.Add2LogDirectly("NginxConfText: " + NginxConf);

            SimpleLogger.Add2LogDirectly("apacheConfText: " + TextHelper.GetTextIfAvailable(apacheConfText, 20));
            SimpleLogger.Add2LogDirectly("mysqlConfText: " + TextHelper.GetTextIfAvailable(mysqlConfText, 20));
            SimpleLogger.Add2LogDirectly("phpConfText: " + TextHelper.GetTextIfAvailable(phpConfText, 20));
            SimpleLogger.Add2LogDirectly("phpmyAdminConfText: " + TextHelper.GetTextIfAvailable(phpmyAdminConfText, 20));
            SimpleLogger.Add2LogDirectly("phpmyAdmin5ConfText: " + TextHelper.GetTextIfAvailable(phpmyAdmin5ConfText, 20));
            SimpleLogger.Add2LogDirectly("NginxConfText: " + TextHelper.GetTextIfAvailable(NginxConfText, 20));

            SimpleLogger.Add2LogDirectly("MySQLDataDir is: " + this.GetMySQLDataDirFromConf());
        }

        /// <summary>
        /// Loads the same set of files as the other constructor, but the caller supplies the
        /// php.ini path. No version selection and no logging take place, so neither GetPhpMin nor
        /// GetPhpMax is consulted.
        /// </summary>
        public Parser(String apachefile, String mysqlfile, String phpinifile)
        {
            apacheConf = apachefile;
            mysqlConf = mysqlfile;
            phpConf = phpinifile;

            NginxConf = Settings.GetBaseMampPath() + Constants.nginxConfPath;

            apacheConfText = FileManager.LoadTextFromFile(apacheConf);

            mysqlConfText = FileManager.LoadTextFromFile(mysqlConf);

            phpConfText = FileManager.LoadTextFromFile(phpConf);

            NginxConfText = FileManager.LoadTextFromFile(NginxConf);

            phpmyAdminConf = Settings.GetBaseMampPath() + Constants.phpMyAdminFolder + "config.inc.php";
            phpmyAdminConfText = FileManager.LoadTextFromFile(phpmyAdminConf);

            phpmyAdmin5Conf = Settings.GetBaseMampPath() + Constants.phpMyAdmin5Folder + "config.inc.php";
            phpmyAdmin5ConfText = FileManager.LoadTextFromFile(phpmyAdmin5Conf);
        }

        /// <summary>
        /// Writes all six texts back, whether or not they were edited. The writes happen in this
        /// fixed order, so if one call throws, the files after it are not written.
        /// </summary>
        public void SaveChanges()
        {
            FileManager.SaveTextToFile(apacheConf, apacheConfText, null);
            FileManager.SaveTextToFile(mysqlConf, mysqlConfText, null);
            FileManager.SaveTextToFile(phpConf, phpConfText, null);
            FileManager.SaveTextToFile(NginxConf, NginxConfText, null);
            FileManager.SaveTextToFile(phpmyAdminConf, phpmyAdminConfText, null);
            FileManager.SaveTextToFile(phpmyAdmin5Conf, phpmyAdmin5ConfText, null);
        }

        #endregion Constructor

        #region Methods

        #region basicFileMethodsPublic

        /// <summary>
        /// Defaults to the first entry of the version dictionary. When the OS details report
        /// VistaOrNewer, it takes the last entry's key, truncates it to an int, then walks the
        /// entries from last to first and picks the first key below that integer. Example: keys
        /// 5.6, 7.4 and 8.1 in that order give maxVer 8; 8.1 is not below 8, 7.4 is, so 7.4's
        /// folder name is returned. With keys 8.0 and 8.1 no key is below 8, so the first entry is
        /// kept. An empty dictionary makes First() throw InvalidOperationException.
        /// </summary>
        public String GetPhpMin()
        {
            Dictionary<double, String> PHPVersions = FileManager.PHPVersionsFromDirectory(false);
            KeyValuePair<double, String> phpMin = PHPVersions.First();

            if (SytemInformation.GetOSDetails().VistaOrNewer)
            {
                KeyValuePair<double, String> kvp = PHPVersions.Last();
                // The cast truncates toward zero, so only the whole part of the last key is used
                // as the limit.
                int maxVer = (int)kvp.Key;

                foreach (KeyValuePair<double, String> item in PHPVersions.Reverse())
                {
                    if (item.Key < maxVer)
                    {
                        phpMin = item;
                        break;
                    }
                }
            }
            return phpMin.Value;
        }

        /// <summary>
        /// Returns the folder name of the first entry the directory listing yields when called with
        /// true. An empty result makes First() throw.
        /// </summary>
        public String GetPhpMax()
        {
            return FileManager.PHPVersionsFromDirectory(true).First().Value;
        }

        /// <summary>
        /// The loop body ends in an unconditional break, so only the last dictionary entry is
        /// examined. Its name has "php" removed, for example "php8.1.0" becomes "8.1.0", and that
        /// is passed to PHPUIWarningInfo. A non-null result with opcode 1 sends the call to
        /// GetPhpMin; any other result returns the last entry's name. An empty dictionary throws at
        /// First() before the loop starts.
        /// </summary>
        public String GetCheckedPhpMax()
        {
            Dictionary<double, String> PHPVersions = FileManager.PHPVersionsFromDirectory(false);

            KeyValuePair<double, String> phpMax = PHPVersions.First();

            PHPUIWarningInfo warnigInf = new PHPUIWarningInfo();

            foreach (KeyValuePair<double, String> item in PHPVersions.Reverse())
            {
                // Replace removes every "php" in the name, not only a leading one.
                var phpName = item.Value.Replace("php", String.Empty);
                var warningInfo = warnigInf.GetInformationForSelectedVersion(phpName);

                if (warningInfo != null && warningInfo.opcode == 1)
                {
                    return GetPhpMin();
                }

                phpMax = item;

                break;

            }
            return phpMax.Value;
        }

        /// <summary>
        /// confirms that directories and files exist
        /// </summary>
        /// <returns></returns>
        public bool ConfirmPHPDirectoriesAndConfigurationsExist()
        {
            // Visits every entry from the directory listing and writes a template php.ini for each
            // one that is missing. Existing files are never overwritten, and the return value is
            // true when at least one file was created.
            Dictionary<double, String> PHPVersions = FileManager.PHPVersionsFromDirectory(false);

            Debug.WriteLine("PHPVersions count: " + PHPVersions.Count);

            String BaseMAMPPath = Settings.GetBaseMampPath();
            bool created = false;

            foreach (var item in PHPVersions)
            {
                String pathToPhpIni = BaseMAMPPath + "conf\\" + item.Value + "\\php.ini";
                Debug.WriteLine("Path to check exist for: " + pathToPhpIni);

                if (!FileManager.FileExists(pathToPhpIni))
                {
                    created = true;
                    //template
                    var template = ResourceManager.GetResourceText("MAMP.Resources.Templates.php.MAMP.default.ini");
                    // Entries whose key is below 70 get the to5 template resource instead of the
                    // default template; keys of 70 or more keep the default.
                    if (item.Key < 70)
                    {
                        template = ResourceManager.GetResourceText("MAMP.Resources.Templates.php.MAMP.to5.default.ini");
                    }

                    FileManager.SaveTextToFileThrowException(pathToPhpIni, template, true);

                    // Applies only when the file just created is the php.ini this instance loaded
                    // and its text came back empty, meaning it was absent at construction.
                    // Adopting the template here lets later cache edits and SaveChanges work on
                    // real content instead of an empty string.
                    if (!String.IsNullOrEmpty(this.phpConf) && this.phpConf == pathToPhpIni && String.IsNullOrEmpty(this.phpConfText))
                    {
                        this.phpConfText = template;
                    }
                }
            }

            if (created)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strips a leading lowercase "php", so "php7.4.33" becomes "7.4.33". StartsWith here is
        /// case-sensitive, so "PHP7.4.33" or any other prefix throws. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public String GetPHPShortName(String phpName)
        {
            if (phpName.StartsWith("php"))
            {
                return phpName.Substring(3, phpName.Length - 3);
            }

            throw new Exception("Php file name could not be extracted from provided name.");
        }

        /// <summary>
        /// Compares after ToUpper on both sides, so letter case is ignored. For example, ServerRoot
        /// "c:\x\bin" against a base path "C:\X\" gives true. Slash direction is not normalized, so
        /// a forward-slash ServerRoot does not match a backslash base path. When no ServerRoot line
        /// exists, the empty value fails the prefix test and the result is false.
        /// </summary>
        public Boolean IsCurrentMAMPPathValid()
        {
            String serverRootValue = GetServerRootFromConf();
            if (serverRootValue.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The pattern needs Listen to follow a \r or \n directly, so an indented Listen, or one on
        /// the very first line of the file, is not seen; the first qualifying line wins. The second
        /// regex pulls the digits, and the parse round trip normalizes them, so "0080" becomes
        /// "80". A value larger than int.MaxValue makes int.Parse throw OverflowException, which is
        /// caught, and String.Empty is returned.
        /// </summary>
        public String getApachePortFromConf()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]Listen +([0-9]+)");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match portMatch = Regex.Match(match.Value, @"(\d+)");
                if (portMatch.Success)
                {
                    try
                    {
                        int result = int.Parse(portMatch.Value);
                        return result.ToString();
                    }
                    catch (Exception)
                    {
                        // port not valid number
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// The whitespace between "port" and "=" in the pattern is literal and must match the file
        /// exactly; a line spaced differently is not found. writeMySQLPortToConf writes the same
        /// spacing back, so a value it writes can be read here again.
        /// </summary>
        public String GetMySQLPortFromConf()
        {
            Match match;

            match = Regex.Match(mysqlConfText, @"[\r\n]port		= +([0-9]+)");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match portMatch = Regex.Match(match.Value, @"(\d+)");
                if (portMatch.Success)
                {
                    try
                    {
                        int result = int.Parse(portMatch.Value);
                        return result.ToString();
                    }
                    catch (Exception)
                    {
                        // port not valid number
                    }
                }
            }

            return String.Empty;
        }
        
        public String GetMySQLDataDirFromConf()
        {
            String dataDir = "datadir = ";
            Match match;
            // Only the first "datadir = " line is read, and the value runs to the end of that
            // line. Spaces inside the path, as in an install folder with a space, are kept.
            match = Regex.Match(mysqlConfText, dataDir + ".*");
            if (match.Success)
            { 
                // In .NET, "." stops before \n but consumes \r, so on CRLF files the match ends
                // with \r, which is removed here. Example: "datadir = C:/db/data\r" gives
                // "C:/db/data". The search is not anchored to a line start, so a commented
                // "#datadir = " line earlier in the file would be the one read.
                return match.Value.Replace(dataDir, String.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
            }

            return String.Empty;
        }

        /// <summary>
        /// root becomes the whole new quoted value, with backslashes turned into forward slashes
        /// first. The old path from the first ErrorLog line is then replaced everywhere in the
        /// Apache text, so any other directive quoting the same path changes too.
        /// </summary>
        public void WriteErrorLogPathToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;

            match = Regex.Match(apacheConfText, @"ErrorLog \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");

                    apacheConfText = apacheConfText.Replace(pathOld, root);
                }
            }
        }

        /// <summary>
        /// Works like WriteErrorLogPathToConf but uses root exactly as given, with no slash
        /// conversion, and keys off the first CustomLog line.
        /// </summary>
        public void WriteCustomLogPathToConf(String root)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"CustomLog \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");

                    apacheConfText = apacheConfText.Replace(pathOld, root);
                }
            }
        }

        /// <summary>
        /// The first regex takes the first LoadModule line naming a php module and an apache dll.
        /// The second looks for "php", a digit from 5 to 9, any character, a digit, any character
        /// and more digits. Example: in LoadModule php7_module
        /// "C:/x/bin/php/php7.4.33/php7apache2_4.dll", "php7_module" fails at "m" and "php/" fails
        /// at "/", so "php7.4.33" is returned. The dots are unescaped, so any separator character
        /// is accepted.
        /// </summary>
        public String GetPHPversion()
        {
            Match match;
            match = Regex.Match(apacheConfText, @"LoadModule php.*_module.*php.*apache.*.dll\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match versionMatch = Regex.Match(match.Value, @"php[56789].[0123456789].[0123456789]+");
                if (versionMatch.Success)
                {
                    return versionMatch.Value;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Requires PHPIniDir to start a line with no indentation. Returns the first such value
        /// with its quotes removed, for example "C:/x/conf/php8.1.0/php.ini".
        /// </summary>
        public String GetPHPIniDirFromConf()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]+PHPIniDir \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    return pathOld;
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Because DocumentRoot must directly follow a line break, indented DocumentRoot lines
        /// inside VirtualHost blocks are skipped, and only the first unindented one is read.
        /// </summary>
        public String getDocumentRootFromConf()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]+DocumentRoot \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    return pathOld;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns the first unindented ServerRoot value without its quotes. IsCurrentMAMPPathValid
        /// relies on it.
        /// </summary>
        public String GetServerRootFromConf()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]+ServerRoot \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    return pathOld;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Unlike the line-anchored readers, this pattern may match anywhere, including an indented
        /// or commented CustomLog; the first occurrence in the file wins.
        /// </summary>
        public String GetCustomLogFromConf()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"CustomLog \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    return pathOld;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Only a ScriptAlias for exactly "/cgi-bin/" followed by one space and a quoted path is
        /// recognized.
        /// </summary>
        public String GetScriptAliasFromConf()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"ScriptAlias /cgi-bin/ \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    return pathOld;
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// nocache is what GetCacheversion returns when no known cache extension is active, and
        /// what writeCacheToPHPIni uses for an unrecognized name.
        /// </summary>
        public enum phpCaches { nocache, apc, apcu, eaccelerator, xcache, opcache }
        ;
        /// <summary>
        /// Checks in fixed order: apc, apcu, eaccelerator, xcache, opcache. The first active one
        /// wins. The lookbehind needs the directive at a line start, so a line commented out with
        /// ";" never counts. The lookahead needs any character followed by "dll" after the name, so
        /// "apc" does not match inside "php_apcu.dll", where "u.dl" follows. Only opcache is looked
        /// for under zend_extension.
        /// </summary>
        public phpCaches GetCacheversion()
        {
            Match match;
            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apc(?=.dll)");
            if (match.Success)
            {
                return phpCaches.apc;
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apcu(?=.dll)");
            if (match.Success)
            {
                return phpCaches.apcu;
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)eaccelerator(?=.dll)");
            if (match.Success)
            {
                return phpCaches.eaccelerator;
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)xcache(?=.dll)");
            if (match.Success)
            {
                return phpCaches.xcache;
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]zend_extension=php_)opcache(?=.dll)");
            if (match.Success)
            {
                return phpCaches.opcache;
            }
            return phpCaches.nocache;
        }

        /// <summary>
        /// Uses the same patterns and order as GetCacheversion but returns the lowercase name, or
        /// String.Empty instead of nocache.
        /// </summary>
        public String GetCacheName()
        {
            Match match;
            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apc(?=.dll)");
            if (match.Success)
            {
                return "apc";
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apcu(?=.dll)");
            if (match.Success)
            {
                return "apcu";
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)eaccelerator(?=.dll)");
            if (match.Success)
            {
                return "eaccelerator";
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)xcache(?=.dll)");
            if (match.Success)
            {
                return "xcache";
            }

            match = Regex.Match(phpConfText, @"(?<=[\r\n]zend_extension=php_)opcache(?=.dll)");
            if (match.Success)
            {
                return "opcache";
            }

            return String.Empty;
        }

        /// <summary>
        /// The greedy ".*" runs to the last double quote on the line. For example, WSGIPythonPath
        /// "C:/py/Lib" gives C:/py/Lib, and only the first occurrence is read.
        /// </summary>
        public String GetPythonLibPath()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"(?<=WSGIPythonPath \"")(.*)(?=\"")");
            if (match.Success)
            {
                return match.Value;
            }

            return String.Empty;
        }

        /// <summary>
        /// Same lookaround approach as GetPythonLibPath, applied to WSGIPythonHome.
        /// </summary>
        public String GetPythonHomePath()
        {
            Match match;

            match = Regex.Match(apacheConfText, @"(?<=WSGIPythonHome \"")(.*)(?=\"")");
            if (match.Success)
            {
                return match.Value;
            }

            return String.Empty;
        }


        public String getNginxDocumentRoot()
        {
            /*
             location ~ \.php$ {
                    root           "C:/MAMP_5_0/nginx/html";*/
            var docrootexpr = Constants.NginxDocRootText + "\"([^]]+)\";";

            Match match;

            match = Regex.Match(NginxConfText, docrootexpr);
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^]]*\"");
                if (pathMatch.Success)
                {
                    return pathMatch.Value.Replace("\"", String.Empty);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Nginx specific parse methods
        /// </summary>


        public int getNginxListenPort()
        {
            /*  server {
                listen       8143 default_server;
                listen       [::]:8143 default_server;
                server_name  localhost;                           
                //*/
            String expr = Constants.NginxPortListen + "([^]]+)default_server;";

            Match match;

            match = Regex.Match(NginxConfText, expr);
            if (match.Success)
            {
                return int.Parse(match.Value.Replace(Constants.NginxPortListen, String.Empty).Replace("default_server;", String.Empty).Replace(" ", String.Empty));
            }
            throw new Exception("Port number was not correct in config file.");
        }

        public string getNginxPIDPath()
        {
            // Returns the whole matched text, prefix included, ending in "pid;", not just the
            // path. The dot before "pid" is unescaped and matches any character.
            string pidexpr = Constants.NginxPidPath + "([^]]+).pid;";
            Match match;

            match = Regex.Match(NginxConfText, pidexpr);
            if (match.Success)
            {
                return match.Value;
            }
            return String.Empty;
        }

        public string getNginxAccessLog()
        {
            // As with the PID reader, the result is the full match from
            // Constants.NginxAccessLogPath through "nginx_access.log;".
            string expr = Constants.NginxAccessLogPath + "([^]]+)nginx_access.log;";
            Match match;

            match = Regex.Match(NginxConfText, expr);
            if (match.Success)
            {
                return match.Value;
            }
            return String.Empty;
        }

        public string getNginxErrorLog()
        {
            // Returns the full match from Constants.NginxErrorLogPath through "nginx_error.log;",
            // not just the path.
            string expr = Constants.NginxErrorLogPath + "([^]]+)nginx_error.log;";
            Match match;

            match = Regex.Match(NginxConfText, expr);
            if (match.Success)
            {
                return match.Value;
            }
            return String.Empty;
        }

        public ICollection<String> getNginxAliasDocRoots()
        {
            ICollection<String> listOfMatches = new List<String>();
            // [^bin;] is a set of four excluded characters (b, i, n and ;), not the word "bin".
            // Each match therefore runs from the prefix over characters that contain none of those
            // letters and must then hit a literal "bin;". Every full match is collected, and the
            // list is empty when there are none.
            var expr = Constants.NginxAliasDocRootPath + @"[^bin;]*bin;";
            foreach (Match match in Regex.Matches(NginxConfText, expr))
            {
                try
                {
                    listOfMatches.Add(match.Value);
                }
                catch (Exception ex)
                {
                    //we just continue on into next line - as formatted strings expected and if not we just are going to skip to next match
                }
            }

            return listOfMatches;
        }

        public ICollection<String> getNginxPHPCGIPaths()
        {
            ICollection<String> listOfMatches = new List<String>();
            // Collects every match running from Constants.NginxPHPCGIPath to the next ";", prefix
            // and semicolon included.
            var expr = Constants.NginxPHPCGIPath + @"[^;]*;";
            foreach (Match match in Regex.Matches(NginxConfText, expr))
            {
                try
                {
                    listOfMatches.Add(match.Value);
                }
                catch (Exception ex)
                {
                    //we just continue on into next line - as formatted strings expected and if not we just are going to skip to next match
                }
            }

            return listOfMatches;
        }

        /// <summary>
        /// The matched text, including its leading line breaks, is replaced everywhere with
        /// "\r\nDocumentRoot" and the new quoted path, so a run of blank lines before it collapses
        /// into one CRLF. The matching &lt;Directory&gt; opener is then renamed by exact text, for
        /// example &lt;Directory "C:/x/htdocs"&gt; becomes &lt;Directory "D:/web"&gt;. No slash
        /// conversion is done. The result is true whenever the directive was found.
        /// </summary>
        public Boolean writeDocumentRootToConf(String newdocroot)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]+DocumentRoot \""([^\""]+)\""");
            if (match.Success)
            {
                String path = String.Empty;
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    path = pathMatch.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(match.Value, "\r\nDocumentRoot \"" + newdocroot + "\"");

                    apacheConfText = apacheConfText.Replace("<Directory \"" + path + "\">", "<Directory \"" + newdocroot + "\">");
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces every copy of the first unindented ServerRoot line, leading line breaks
        /// included, with "\r\nServerRoot" and the new quoted value. The value is used as given.
        /// </summary>
        public Boolean WriteServerRootToConf(String root)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]+ServerRoot \""([^\""]+)\""");
            if (match.Success)
            {
                String path = String.Empty;
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    path = pathMatch.Value.Replace("\"", "");
                }

                apacheConfText = apacheConfText.Replace(match.Value, "\r\nServerRoot \"" + root + "\"");

                return true;
            }

            return false;
        }

        /// <summary>
        /// With CRLF line endings, the character matched before Listen is the \n, so writing
        /// "\nListen" keeps the line ending intact. Example: "\nListen 80" becomes "\nListen 8080"
        /// everywhere that exact text appears.
        /// </summary>
        public Boolean writeApachePortToConf(int port)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]Listen +([0-9]+)");
            if (match.Success)
            {
                apacheConfText = apacheConfText.Replace(match.Value, "\nListen " + port);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the int overload, but the new port string is written unchecked, so the caller
        /// must pass digits for getApachePortFromConf to read it back.
        /// </summary>
        public Boolean writeApachePortToConf(String newport)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]Listen +([0-9]+)");
            if (match.Success)
            {
                apacheConfText = apacheConfText.Replace(match.Value, "\nListen " + newport);
                return true;
            }

            return false;
        }

        /// <summary>
        /// root has its backslashes turned into forward slashes, then the whole matched line,
        /// leading line breaks included, becomes "\r\nerror_log = " plus the quoted root. Only the
        /// spelling with spaces around "=" and a quoted value is found.
        /// </summary>
        public Boolean WritePHPErrorLogToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;

            match = Regex.Match(phpConfText, @"[\r\n]+error_log = \""([^\""]+)\""");
            if (match.Success)
            {
                String path = String.Empty;
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    path = pathMatch.Value.Replace("\"", "");
                    phpConfText = phpConfText.Replace(match.Value, "\r\nerror_log = \"" + root + "\"");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same replacement scheme as WritePHPErrorLogToConf, but root is written without slash
        /// conversion.
        /// </summary>
        public Boolean WritePHPExtensionDirToConf(String root)
        {
            Match match;

            match = Regex.Match(phpConfText, @"[\r\n]+extension_dir = \""([^\""]+)\""");
            if (match.Success)
            {
                String path = String.Empty;
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    path = pathMatch.Value.Replace("\"", "");
                    phpConfText = phpConfText.Replace(match.Value, "\r\nextension_dir = \"" + root + "\"");
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Unlike the two writers above, this pattern expects no spaces around "=", for example
        /// session.save_path="C:/x/tmp".
        /// </summary>
        public Boolean WritePHPSessionSavePathToConf(String root)
        {
            Match match;

            match = Regex.Match(phpConfText, @"[\r\n]+session.save_path=\""([^\""]+)\""");
            if (match.Success)
            {
                String path = String.Empty;
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    path = pathMatch.Value.Replace("\"", "");
                    phpConfText = phpConfText.Replace(match.Value, "\r\nsession.save_path=\"" + root + "\"");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches from the first "basedir = " to the end of its line, commented or not, and
        /// replaces every copy of that text with the new value after slash conversion.
        /// </summary>
        public Boolean WriteMySQLBaseDirToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;
            var basedir = "basedir = ";
            match = Regex.Match(mysqlConfText, basedir + ".*");
            if (match.Success)
            {
                mysqlConfText = mysqlConfText.Replace(match.Value, "basedir = " + root);
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same "datadir = " pattern as GetMySQLDataDirFromConf, so the value written here
        /// is the one that reader returns.
        /// </summary>
        public Boolean WriteMySQLDataDirToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            var dataDir = "datadir = ";
            Match match;

            match = Regex.Match(mysqlConfText, dataDir + ".*");
            if (match.Success)
            {
                mysqlConfText = mysqlConfText.Replace(match.Value, "datadir = " + root);
                
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// The replacement starts with \r\n, so "log-error=old" becomes a line break followed by
        /// "log-error=new". The match is not anchored, so the first "log-error=" anywhere,
        /// commented or not, is used.
        /// </summary>
        public Boolean WriteMySQLLogErrorToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;
            var logErr = "log-error=";

            match = Regex.Match(mysqlConfText, logErr + ".*");
            if (match.Success)
            {
                mysqlConfText = mysqlConfText.Replace(match.Value, "\r\nlog-error=" + root);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the same literal spacing the reader expects, after "\n". Nothing happens and
        /// nothing is reported when no port line exists.
        /// </summary>
        public void writeMySQLPortToConf(int port)
        {
            Match match;

            match = Regex.Match(mysqlConfText, @"[\r\n]port		= +([0-9]+)");
            if (match.Success)
            {
                mysqlConfText = mysqlConfText.Replace(match.Value, "\nport		= " + port);
                
            }
        }

        /// <summary>
        /// Example: "php8.1.0" gives major "8" and the line LoadModule php_module
        /// "&lt;base&gt;bin\php\php8.1.0\php8apache2_4.dll". "php7.4.33" gives LoadModule
        /// php7_module with php7apache2_4.dll. The old line is swapped only when it contains a
        /// recognizable version, and every copy of it is replaced.
        /// </summary>
        public void writePHPVersion(string phpver)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"LoadModule php.*_module.*php.*apache.*.dll\""");
            
            if (match.Success)
            {
                var oldPhpModuleLine = match.Value;
                var majorPhpVer = "5";
                try
                {
                    // Only the first character after "php" is taken. An empty remainder makes
                    // Substring throw, and majorPhpVer then keeps "5".
                    majorPhpVer = phpver.Replace("php", String.Empty).Substring(0, 1); //major version, e.g. 8 or 7, 
                }
                catch (Exception ex)
                {
                    SimpleLogger.Add2LogDirectly("Error - in parsing php major version. Phpversion is: <start>" + phpver+"<end>");
                }
                int phpMajor = 7;

                if (!String.IsNullOrEmpty(majorPhpVer))
                {
                    // On failure TryParse sets phpMajor to 0, not the default 7, so a non-digit
                    // major such as "X" gives phpMajor 0 and the php<major>_module form.
                    int.TryParse(majorPhpVer, out phpMajor);
                }
                
                String phpModuleLine = "LoadModule php_module \"" + Settings.GetBaseMampPath() + "bin\\php\\" + phpver + "\\php" + majorPhpVer + "apache" + Parser.apacheversion + ".dll\"";
                if (phpMajor < 8)
                {
                    //php7.4 and earlier use php<major>_module as module name, php 8 uses php_module
                    phpModuleLine = "LoadModule php" + majorPhpVer + "_module \"" + Settings.GetBaseMampPath() + "bin\\php\\" + phpver + "\\php" + majorPhpVer + "apache" + Parser.apacheversion + ".dll\"";
                }

                SimpleLogger.Add2LogDirectly("Old php module line is: " + oldPhpModuleLine);
                SimpleLogger.Add2LogDirectly("New php module line is: " + phpModuleLine);

                // The same version pattern as GetPHPversion guards the replacement, so an old
                // module line without a recognizable version is left unchanged and only logged.
                System.Text.RegularExpressions.Match versionMatch = Regex.Match(match.Value, @"php[56789].[0123456789].[0123456789]+");
                if (versionMatch.Success)
                {
                    SimpleLogger.Add2LogDirectly("Replacing following php version: " + versionMatch.Value);
                    apacheConfText = apacheConfText.Replace(oldPhpModuleLine, phpModuleLine);
                }
                else
                {
                    SimpleLogger.Add2LogDirectly("Could not locate old php version.");
                }
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not find php module line.");
            }
        }

        /// <summary>
        /// Example: "php8.1.0" gives PHPIniDir "&lt;base&gt;conf\php8.1.0\php.ini". The old line is
        /// rebuilt from "PHPIniDir " and the quoted value instead of using the match, so the line
        /// breaks the regex consumed are not touched. Nothing happens when no unindented PHPIniDir
        /// line exists.
        /// </summary>
        public void writePHPIniDir(string phpver)
        {
            Match match;

            match = Regex.Match(apacheConfText, @"[\r\n]+PHPIniDir \""([^\""]+)\""");
            if (match.Success)
            {
                String newIniDirLine = "PHPIniDir \"" + Settings.GetBaseMampPath() + "conf\\" + phpver + "\\php.ini\"";
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String oldIniDirLine = "PHPIniDir " + pathMatch.Value;
                    apacheConfText = apacheConfText.Replace(oldIniDirLine, newIniDirLine);
                }
            }
        }

        /// <summary>
        /// Finds the block from "# LoadModule foo_module modules" to the last "# End Additional
        /// libraries" followed by \r\n, because [\s\S]* is greedy, and rebuilds it. The new block
        /// always has the two header lines and the end marker. Majors above 5 also get ICU LoadFile
        /// lines and LoadFile lines for listed DLLs present in the PHP bin folder. AppendLine ends
        /// lines with Environment.NewLine, and a later call finds the block again only if that is
        /// \r\n.
        /// </summary>
        public void writeAdditionalLibrariesToPHP(string phpver)
        {
            SimpleLogger.Add2LogDirectly("Started Additional libraries method. PHP Version:" + phpver);
            Match match;
            String rex = @"# LoadModule foo_module modules([\s\S]*)# End Additional libraries\r\n";


            // A failed parse leaves phpMajor at 0, and a thrown Substring leaves it at 5; both
            // skip the library list.
            int phpMajor = 5;
            try
            {
                var majorPhpVer = phpver.Replace("php", String.Empty).Substring(0, 1); //major version, e.g. 8 or 7, 
                SimpleLogger.Add2LogDirectly("Additional libraries, supplied version - " + phpver);
                int.TryParse(majorPhpVer, out phpMajor);

            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Error - in parsing php major version. Phpversion is: " + phpver);
            }
            // This slash-form path is used only for the fixed DLL list below. The ICU lines are
            // built from phpBinDirPath and normalized one by one.
            var additionalLibrariesPath = Settings.GetBaseMampPath() + "bin\\php\\" + phpver;
                        
            additionalLibrariesPath = FileManager.ClearExcessBackSlashes(additionalLibrariesPath);
            additionalLibrariesPath = FileManager.ChangeBackSlashToSlash(additionalLibrariesPath);

            match = Regex.Match(apacheConfText, rex, RegexOptions.Multiline);

            if (match.Success)
            {
                StringBuilder sb = new StringBuilder();
                // define new loading - based on php, keep only section
                sb.AppendLine("# LoadModule foo_module modules/mod_foo.so");
                sb.AppendLine("#");

                // Only PHP 6 and later get the library block. Otherwise the section is cut down to
                // its two header lines and the end marker.
                if (phpMajor > 5)
                {
                    SimpleLogger.Add2LogDirectly("Active PHP version 7 or later, adding additional libraries.");
                    List<String> filesToAddInApacheConf = new List<String>();

                    //Native 64B - final section
                    if (Settings.IsThis64BitBinariesDistro())
                    {
                        //HTTPS Apache Services
                        filesToAddInApacheConf.Add(@"libeay32.dll");
                        filesToAddInApacheConf.Add(@"ssleay32.dll");
                        filesToAddInApacheConf.Add(@"libssh2.dll");
                        filesToAddInApacheConf.Add(@"libcrypto-1_1-x64.dll");
                        filesToAddInApacheConf.Add(@"libssl-1_1-x64.dll");
                        filesToAddInApacheConf.Add(@"nghttp2.dll");
                        filesToAddInApacheConf.Add(@"libsqlite3.dll");
                        //PHP 64B present files - 
                        filesToAddInApacheConf.Add(@"core_rl_bzlib_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_freetype_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_glib_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_lcms_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_libxml_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_lqr_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_magickcore_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_magickwand_.dll");
                        filesToAddInApacheConf.Add(@"core_rl_zlib_.dll");

                        filesToAddInApacheConf.Add(@"libsodium.dll");
                        filesToAddInApacheConf.Add(@"libsasl.dll");

                        filesToAddInApacheConf.Add(@"libcrypto-3-x64.dll");  //80
                        filesToAddInApacheConf.Add(@"libssl-3-x64.dll"); //80
                    }
                    //Asume 32B
                    else
                    {
                        //HTTPS Apache Services
                        filesToAddInApacheConf.Add(@"libeay32.dll");
                        filesToAddInApacheConf.Add(@"ssleay32.dll");
                        filesToAddInApacheConf.Add(@"libssh2.dll");
                        filesToAddInApacheConf.Add(@"libcrypto-1_1.dll");
                        filesToAddInApacheConf.Add(@"libssl-1_1.dll");
                        filesToAddInApacheConf.Add(@"nghttp2.dll");
                        filesToAddInApacheConf.Add(@"libsqlite3.dll");
                    }

                    sb.AppendLine("#");
                    sb.AppendLine("# Additional libraries");
                    sb.AppendLine("#");
                    //Adding unicode files
                    try
                    {
                        // The masks are processed in the order icuuc, icuin, icuio, icudt, and
                        // each found file becomes one line built from Constants.LoadFileStatement.
                        // An exception in this part is logged, and the fixed-list lines and end
                        // marker are still written.
                        var phpBinDirPath = Settings.GetBaseMampPath() + "bin\\php\\" + phpver;
                        List<string> unicFiles;
                        unicFiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(phpBinDirPath, "icuuc*.dll");
                        if (unicFiles.Count > 0)
                        {
                            foreach (var file in unicFiles)
                            {
                                string pathtoLoadFile = String.Format(Constants.LoadFileStatement, phpBinDirPath + "\\" + file);
                                pathtoLoadFile = FileManager.ClearExcessBackSlashes(pathtoLoadFile);
                                pathtoLoadFile = FileManager.ChangeBackSlashToSlash(pathtoLoadFile);
                                sb.AppendLine(pathtoLoadFile);
                            }
                        }

                        unicFiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(phpBinDirPath, "icuin*.dll");
                        if (unicFiles.Count > 0)
                        {
                            foreach (var file in unicFiles)
                            {
                                string pathtoLoadFile = String.Format(Constants.LoadFileStatement, phpBinDirPath + "\\" + file);
                                pathtoLoadFile = FileManager.ClearExcessBackSlashes(pathtoLoadFile);
                                pathtoLoadFile = FileManager.ChangeBackSlashToSlash(pathtoLoadFile);
                                sb.AppendLine(pathtoLoadFile);
                            }
                        }

                        unicFiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(phpBinDirPath, "icuio*.dll");
                        if (unicFiles.Count > 0)
                        {
                            foreach (var file in unicFiles)
                            {
                                string pathtoLoadFile = String.Format(Constants.LoadFileStatement, phpBinDirPath + "\\" + file);
                                pathtoLoadFile = FileManager.ClearExcessBackSlashes(pathtoLoadFile);
                                pathtoLoadFile = FileManager.ChangeBackSlashToSlash(pathtoLoadFile);
                                sb.AppendLine(pathtoLoadFile);
                            }
                        }

                        unicFiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(phpBinDirPath, "icudt*.dll");
                        if (unicFiles.Count > 0)
                        {
                            foreach (var file in unicFiles)
                            {
                                string pathtoLoadFile = String.Format(Constants.LoadFileStatement, phpBinDirPath + "\\" + file);
                                pathtoLoadFile = FileManager.ClearExcessBackSlashes(pathtoLoadFile);
                                pathtoLoadFile = FileManager.ChangeBackSlashToSlash(pathtoLoadFile);
                                sb.AppendLine(pathtoLoadFile);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        SimpleLogger.Add2LogDirectly("Error in generating unicode section for https server.");
                    }

                    //Common files depend on version of build
                    foreach (var file in filesToAddInApacheConf)
                    {
                        // Existence is checked on the backslash path, while the line written uses
                        // the forward-slash path built above.
                        if (FileManager.FileExists(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + "bin\\php\\" + phpver + "\\" + file)))
                        {
                            sb.AppendLine("LoadFile "+'"' + additionalLibrariesPath + "/" + file + '"');
                        }
                    }
                    sb.AppendLine("# End Additional libraries");
                }
                else
                {
                    SimpleLogger.Add2LogDirectly("Apache conf - Not using additional libraries.");
                    sb.AppendLine("# End Additional libraries");
                }

                // Every copy of the matched block is replaced with the rebuilt one.
                apacheConfText = apacheConfText.Replace(match.Value, sb.ToString()); //replace the matched value with correct new settings
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Error - could not locate example modules section.");
            }
        }

        /// <summary>
        /// Maps the name case-insensitively. Any unrecognized name becomes nocache, which comments
        /// out all five. A null name throws at ToLower. The chosen extension is enabled by dropping
        /// its leading ";", and each other one is commented out only when no commented form is
        /// already present. Without that guard, "extension=php_apcu.dll" inside
        /// ";extension=php_apcu.dll" would be replaced again, giving ";;extension=php_apcu.dll".
        /// </summary>
        public void writeCacheToPHPIni(String caheName)
        {
            phpCaches selectedCache = phpCaches.nocache;

            if (caheName.ToLower() == "apc")
            {
                selectedCache = phpCaches.apc;
            }
            else if (caheName.ToLower() == "apcu")
            {
                selectedCache = phpCaches.apcu;
            }
            else if (caheName.ToLower() == "eaccelerator")
            {
                selectedCache = phpCaches.eaccelerator;
            }
            else if (caheName.ToLower() == "xcache")
            {
                selectedCache = phpCaches.xcache;
            }
            else if (caheName.ToLower() == "opcache")
            {
                selectedCache = phpCaches.opcache;
            }

            if (selectedCache == phpCaches.apc) // if apc was selected
            {
                // String.Replace is exact, so uncommenting php_apc.dll leaves
                // ";extension=php_apcu.dll" alone: "apc.dll" and "apcu.dll" differ at the fourth
                // character.
                phpConfText = phpConfText.Replace(";extension=php_apc.dll", "extension=php_apc.dll");

                if (phpConfText.Contains(";extension=php_apcu.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll"); }
                if (phpConfText.Contains(";extension=php_eaccelerator.dll") == false) { phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll"); }
                if (phpConfText.Contains(";extension=php_xcache.dll") == false) { phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll"); }
                if (phpConfText.Contains(";zend_extension=php_opcache.dll") == false) { phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll"); }
            }
            else if (selectedCache == phpCaches.apcu) // if apcu was selected
            {
                phpConfText = phpConfText.Replace(";extension=php_apcu.dll", "extension=php_apcu.dll");

                if (phpConfText.Contains(";extension=php_apc.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll"); }
                if (phpConfText.Contains(";extension=php_eaccelerator.dll") == false) { phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll"); }
                if (phpConfText.Contains(";extension=php_xcache.dll") == false) { phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll"); }
                if (phpConfText.Contains(";zend_extension=php_opcache.dll") == false) { phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll"); }
            }

            else if (selectedCache == phpCaches.eaccelerator) // if eaccelerator was selected
            {
                phpConfText = phpConfText.Replace(";extension=php_eaccelerator.dll", "extension=php_eaccelerator.dll");

                if (phpConfText.Contains(";extension=php_apc.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll"); }
                if (phpConfText.Contains(";extension=php_apcu.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll"); }
                if (phpConfText.Contains(";extension=php_xcache.dll") == false) { phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll"); }
                if (phpConfText.Contains(";zend_extension=php_opcache.dll") == false) { phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll"); }
            }
            else if (selectedCache == phpCaches.xcache) // if xcache was selected
            {
                phpConfText = phpConfText.Replace(";extension=php_xcache.dll", "extension=php_xcache.dll");

                if (phpConfText.Contains(";extension=php_apc.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll"); }
                if (phpConfText.Contains(";extension=php_apcu.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll"); }
                if (phpConfText.Contains(";extension=php_eaccelerator.dll") == false) { phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll"); }
                if (phpConfText.Contains(";zend_extension=php_opcache.dll") == false) { phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll"); }
            }
            else if (selectedCache == phpCaches.opcache) // if opcache was selected
            {
                // opcache is toggled under zend_extension, matching what GetCacheversion looks
                // for.
                phpConfText = phpConfText.Replace(";zend_extension=php_opcache.dll", "zend_extension=php_opcache.dll");

                if (phpConfText.Contains(";extension=php_apc.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll"); }
                if (phpConfText.Contains(";extension=php_apcu.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll"); }
                if (phpConfText.Contains(";extension=php_eaccelerator.dll") == false) { phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll"); }
                if (phpConfText.Contains(";extension=php_xcache.dll") == false) { phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll"); }

            }
            else
            {
                if (phpConfText.Contains(";extension=php_apc.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll"); }
                if (phpConfText.Contains(";extension=php_apcu.dll") == false) { phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll"); }
                if (phpConfText.Contains(";extension=php_eaccelerator.dll") == false) { phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll"); }
                if (phpConfText.Contains(";extension=php_xcache.dll") == false) { phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll"); }
                if (phpConfText.Contains(";zend_extension=php_opcache.dll") == false) { phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll"); }
            }
        }

        /// <summary>
        /// The old path from the first Alias /MAMP line is replaced everywhere in the Apache text,
        /// so a &lt;Directory&gt; block using the same path follows the alias. root has its slashes
        /// converted first.
        /// </summary>
        public void WriteMAMPAliasToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;

            match = Regex.Match(apacheConfText, @"Alias /MAMP \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(pathOld, root);

                    apacheConfText = apacheConfText.Replace(pathOld, root);
                }
            }
        }

        /// <summary>
        /// Only phpMyAdmin == 5 selects the /phpMyAdmin5 alias; any other value uses /phpMyAdmin.
        /// The pattern needs a space right after the alias name, so "/phpMyAdmin " does not match
        /// the "/phpMyAdmin5" line. The old path is replaced wherever it occurs.
        /// </summary>
        public void WritePHPMyAdminPathToConf(string root, int phpMyAdmin = 0)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            String AliasString = @"Alias /phpMyAdmin \""([^\""]+)\""";
            if (phpMyAdmin == 5)
            {
                AliasString = @"Alias /phpMyAdmin5 \""([^\""]+)\""";
            }
            Match match;

            match = Regex.Match(apacheConfText, AliasString);
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(pathOld, root);

                    apacheConfText = apacheConfText.Replace(pathOld, root);
                }
            }
        }

        /// <summary>
        /// Same scheme for the first Alias /SQLiteManager line: its old path is replaced throughout
        /// the Apache text with the slash-converted root.
        /// </summary>
        public void WriteSQLiteManagerPathToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;

            match = Regex.Match(apacheConfText, @"Alias /SQLiteManager \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(pathOld, root);

                    apacheConfText = apacheConfText.Replace(pathOld, root);
                }
            }
        }
        /// <summary>
        /// Same scheme again, keyed on the first Alias /phpLiteAdmin line.
        /// </summary>
        public void WritephpLiteAdminPathToConf(String root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);

            Match match;

            match = Regex.Match(apacheConfText, @"Alias /phpLiteAdmin \""([^\""]+)\""");
            if (match.Success)
            {
                System.Text.RegularExpressions.Match pathMatch = Regex.Match(match.Value, "\"[^\"]*\"");
                if (pathMatch.Success)
                {
                    String pathOld = pathMatch.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(pathOld, root);

                    apacheConfText = apacheConfText.Replace(pathOld, root);
                }
            }
        }

        public Boolean WritemySQLPortToPhpMyAdminConf(String port, int phpMyAdmin = 0)
        {
            // Matches a line such as $cfg['Servers'][$i]['port'] = '<old>'; // MySQL port. The
            // lazy ".*?" stops at the first "'; //", and the trailing comment text must be exact.
            // String.Replace is used to write it, so "$" in the new line stays literal.
            String portLine = @"\$cfg\['Servers']\[\$i]\['port'\] = '.*?'; // MySQL port";
            Match match = null;
            // phpMyAdmin == 5 reads and writes the phpMyAdmin5 text; any other value uses the
            // plain phpMyAdmin text.
            if (phpMyAdmin == 5)
            {
                match = Regex.Match(this.phpmyAdmin5ConfText, portLine);
            }
            else
            {
                match = Regex.Match(this.phpmyAdminConfText, portLine);
            }

            if (match.Success)
            {
                if (phpMyAdmin == 5)
                {
                    this.phpmyAdmin5ConfText = this.phpmyAdmin5ConfText.Replace(match.Value, "$cfg['Servers'][$i]['port'] = '" + port + "'; // MySQL port");
                }
                else
                {
                    this.phpmyAdminConfText = this.phpmyAdminConfText.Replace(match.Value, "$cfg['Servers'][$i]['port'] = '" + port + "'; // MySQL port");
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The greedy ".*" captures up to the last quote on the line. The old line is rebuilt
        /// around it and replaced with the Settings python folder path in forward-slash form; a
        /// missing line is only logged.
        /// </summary>
        public void writePythonHomePath()
        {
            String newPythonHomePathWithSlashes = FileManager.ChangeBackSlashToSlash(Settings.GetPathToPythonFolder());

            System.Text.RegularExpressions.Match match = Regex.Match(apacheConfText, @"(?<=WSGIPythonHome \"")(.*)(?=\"")");
            if (match.Success)
            {
                String oldPathLine = "WSGIPythonHome \"" + match.Value + "\"";
                String newPathLine = "WSGIPythonHome \"" + newPythonHomePathWithSlashes + "\"";

                this.apacheConfText = this.apacheConfText.Replace(oldPathLine, newPathLine);
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not find python home path line.");
            }
        }

        /// <summary>
        /// Same approach as writePythonHomePath, using the WSGIPythonPath directive and the
        /// Settings python library folder.
        /// </summary>
        public void writePythonLibPath()
        {
            String newPythonLibPathWithSlashes = FileManager.ChangeBackSlashToSlash(Settings.GetPathToPythonLibFolder());

            System.Text.RegularExpressions.Match match = Regex.Match(apacheConfText, @"(?<=WSGIPythonPath \"")(.*)(?=\"")");
            if (match.Success)
            {
                String oldPathLine = "WSGIPythonPath \"" + match.Value + "\"";
                String newPathLine = "WSGIPythonPath \"" + newPythonLibPathWithSlashes + "\"";

                this.apacheConfText = this.apacheConfText.Replace(oldPathLine, newPathLine);
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not find python lib path line.");
            }
        }

        /// <summary>
        /// Builds base + "bin\php\" + the version from the Apache module line. With no module line
        /// the version is empty and the check falls on the php bin folder itself.
        /// </summary>
        public bool DoesPHPVersionSetInConfigExists()
        {
            String path = Settings.GetBaseMampPath() + "bin\\php\\" + this.GetPHPversion();
            
            if (FileManager.DoesDirectoryContainFiles(path))
            {
                return true;
            }
         
            return false;
        }
        #endregion basicFileMethodsPublic

        #region nginxSpecificPublicMethods



        /// <summary>
        /// Constants.NginxPortListen is inserted into the patterns unescaped. The first plain
        /// listen line found is rewritten, and so is any IPv6 "[::]:port default_server;" line
        /// after the same prefix.
        /// </summary>
        public bool writeNginxPortToConf(int nginxport)
        {
            Match match;
            var nginxPortListenExpr = Constants.NginxPortListen + "([^]]+)default_server;";
            match = Regex.Match(NginxConfText, nginxPortListenExpr);
            if (match.Success)
            {
                SimpleLogger.Add2LogDirectly("Nginx port from configuration: " + match.Value);
                
                // Written with one space before default_server, which the reader's space stripping
                // accepts. The IPv6 listen line that follows it gets the same port.
                String newPortLine = Constants.NginxPortListen + String.Format(@"{0} default_server;", nginxport);
                // Example: for port 8080, "[::]:8143 default_server;" after the prefix becomes
                // "[::]:8080 default_server;". Every such IPv6 line is rewritten, whatever port it
                // held.
                NginxConfText = Regex.Replace(NginxConfText, Constants.NginxPortListen + @"\[::\]:[0-9]+ default_server;", Constants.NginxPortListen + "[::]:" + nginxport + " default_server;");
                // Every copy of the matched plain listen text is replaced, and the result is true
                // even if no IPv6 line existed.
                NginxConfText = NginxConfText.Replace(match.Value, newPortLine);

                return true;
            }
            SimpleLogger.Add2LogDirectly("Error - there was an error in reading Nginx port from configuration!");
            return false;
        }

        public bool writePythonDllPath()
        {
            Match match;
            var pythonDllPathExpr = Constants.PythonDllPathDirective;
            match = Regex.Match(apacheConfText, pythonDllPathExpr);
            if (match.Success)
            {
                SimpleLogger.Add2LogDirectly("Python dll path from configuration: " + match.Value);
                var apacheBinPath = Settings.GetApacheBinFolder();
                apacheBinPath = FileManager.ChangeBackSlashToSlash(apacheBinPath);
                // No separator is added between the folder and the file name, so the concatenated
                // path depends on GetApacheBinFolder ending with a slash or backslash.
                List<string> pythonDlls = FileManager.GetAllFileNamesFromDirectoryWithFileMask(apacheBinPath, "python*.dll");
                // Exactly one python*.dll is used by name; several fall back to the fixed name
                // python27.dll. With none, the method logs the error and returns false, even
                // though the directive was found.
                if (pythonDlls.Count == 1) //if we have one file 
                {
                    String newPyDLLPath = FileManager.ChangeBackSlashToSlash("LoadFile \"" + apacheBinPath + pythonDlls[0] + "\"");
                    this.apacheConfText = this.apacheConfText.Replace(match.Value, newPyDLLPath);

                    return true;
                }
                else if (pythonDlls.Count > 1)
                {
                    String newPyDLLPath = FileManager.ChangeBackSlashToSlash("LoadFile \"" + apacheBinPath + "python27.dll\"");
                    this.apacheConfText = this.apacheConfText.Replace(match.Value, newPyDLLPath);

                    return true;
                }
            }
            SimpleLogger.Add2LogDirectly("Error - there was an error in reading Apache Python dll path from configuration!");
            return false;
        }

        public bool writePearlDllPath()
        {
            Match match;
            var perlDllPathExpr = Constants.PerlDllPathDirective;

            match = Regex.Match(apacheConfText, perlDllPathExpr);
            if (match.Success)
            {
                SimpleLogger.Add2LogDirectly("Perl dll path from configuration: " + match.Value);
                var apacheBinPath = Settings.GetApacheBinFolder();
                apacheBinPath = FileManager.ChangeBackSlashToSlash(apacheBinPath);
                List<string> perlDlls = FileManager.GetAllFileNamesFromDirectoryWithFileMask(apacheBinPath, "perl*.dll");

                // The single-file and multiple-file cases mirror writePythonDllPath, with the
                // fixed fallback name perl516.dll.
                if (perlDlls.Count == 1) //if we have one file 
                {
                    //LoadFile "C:/MAMP_5_0/bin/apache/apache2.4.46/bin/perl5.16.dll"
                    String newPerlDLLPath = FileManager.ChangeBackSlashToSlash("LoadFile \"" + apacheBinPath + perlDlls[0] + "\"");
                    this.apacheConfText = this.apacheConfText.Replace(match.Value, newPerlDLLPath);

                    return true;
                }
                else if (perlDlls.Count > 1)
                {
                    String newPerlDLLPath = FileManager.ChangeBackSlashToSlash("LoadFile \"" + apacheBinPath + "perl516.dll\"");
                    this.apacheConfText = this.apacheConfText.Replace(match.Value, newPerlDLLPath);

                    return true;
                }
                // Unlike the Python method, finding the directive with no perl*.dll present
                // returns true and leaves the text unchanged.
                return true;
            }
            SimpleLogger.Add2LogDirectly("Error - there was an error in reading Apache Perl dll path from configuration!");
            return false;
        }

        #endregion nginxSpecificPublicMethods

        #endregion Methods

        #region staticParts

        /// <summary>
        /// Shared by every instance. It is spliced into the module DLL name by writePHPVersion,
        /// giving names such as php8apache2_4.dll, and it is logged by the two-argument
        /// constructor.
        /// </summary>
        private static String apacheversion = "2_4";

        #endregion staticParts
    }
}
