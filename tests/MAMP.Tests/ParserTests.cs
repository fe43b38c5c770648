/*
 * Exercises Parser against the install that Install.Reset prepares. xUnit builds a new class
 * instance for every fact, so each test starts from its own reset. Each test writes through one
 * Parser and calls SaveChanges before any check. It then reads the files with Install.Read, or
 * reads the values back through a second parser from NewParser, which proves both the written text
 * and that the readers parse it. The version, cache and port tests rest on the reset install
 * offering php7.4.33 as lowest and php8.2.0 as highest PHP version.
 */
using MAMP.Utility;
using System.IO;
using System.Linq;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// The configuration jobs of the control panel: reconfigure paths, PHP version, PHP cache and
    /// ports, each through Parser as ControlPanel and Preferences call it.
    /// </summary>
    public class ParserTests
    {
        public ParserTests()
        {
            // Runs before every fact, because xUnit constructs the class anew for each one.
            Install.Reset();
        }

        private static Parser NewParser()
        {
            // Parser takes the Apache config path and then the MySQL config path, both under the
            // base install path. Tests call this again after SaveChanges to read back what was
            // saved.
            return new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath);
        }

        private static string Slashed(string relative)
        {
            // Produces the form the parser writes for slashed paths: excess backslashes are
            // cleared first, then the rest become forward slashes. The ErrorLog, Alias, LoadFile,
            // basedir, datadir and error_log asserts expect this form.
            return FileManager.ChangeBackSlashToSlash(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + relative));
        }

        [Fact]
        public void ReconfigurePathsWritesTheNewInstallFolderIntoEveryConfig()
        {
            string mampPath = Settings.GetBaseMampPath();
            Parser parser = NewParser();
            // The reset config is not yet taken as matching the base path; the same check on a new
            // parser must pass once everything is saved.
            Assert.False(parser.IsCurrentMAMPPathValid());

            parser.writeDocumentRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "htdocs"));
            parser.WriteServerRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\bin\\apache"));
            // PHPIniDir is given the version name, not a path; the assert expects
            // conf\<version>\php.ini under the base path, php8.2.0 here.
            parser.writePHPIniDir(parser.GetPHPversion());
            parser.WriteErrorLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\logs\\apache_error.log"));
            parser.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "php_error.log"));
            parser.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + parser.GetPHPversion() + "\\ext\\"));
            parser.WriteMySQLBaseDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\mysql\\"));
            parser.WriteMySQLDataDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "db\\mysql\\"));
            parser.WritePHPMyAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpMyAdmin/"), 0);
            // Takes no argument; the LoadFile assert shows it builds bin\apache\bin\python27.dll
            // from the base path, written slashed.
            parser.writePythonDllPath();
            parser.SaveChanges();

            string httpd = Install.Read(Constants.apacheconfpath);
            // DocumentRoot and Directory keep the path as given, while ErrorLog, Alias and
            // LoadFile are checked in slashed form.
            Assert.Contains("DocumentRoot \"" + mampPath + "htdocs\"", httpd);
            Assert.Contains("<Directory \"" + mampPath + "htdocs\">", httpd);
            Assert.Contains("ServerRoot \"" + FileManager.ClearExcessBackSlashes(mampPath + "\\bin\\apache") + "\"", httpd);
            Assert.Contains("PHPIniDir \"" + mampPath + "conf\\php8.2.0\\php.ini\"", httpd);
            Assert.Contains("ErrorLog \"" + Slashed("logs\\apache_error.log") + "\"", httpd);
            Assert.Contains("Alias /phpMyAdmin \"" + Slashed("bin/phpMyAdmin/") + "\"", httpd);
            Assert.Contains("LoadFile \"" + Slashed("bin\\apache\\bin\\") + "python27.dll\"", httpd);
            Assert.True(NewParser().IsCurrentMAMPPathValid());

            string myini = Install.Read(Constants.mysqlconfpath);
            // my.ini lines are key = value without quotes, and both MySQL folders come out
            // slashed.
            Assert.Contains("basedir = " + Slashed("bin\\mysql\\"), myini);
            Assert.Contains("datadir = " + Slashed("db\\mysql\\"), myini);

            // An install folder with a space keeps it in the data folder that is read back.
            parser.WriteMySQLDataDirToConf("C:\\Web Dev\\MAMP\\db\\mysql\\");
            parser.SaveChanges();
            // The space survives the round trip: C:\Web Dev\MAMP\db\mysql\ reads back as C:/Web
            // Dev/MAMP/db/mysql/.
            Assert.Equal("C:/Web Dev/MAMP/db/mysql/", NewParser().GetMySQLDataDirFromConf());

            // Error log and extension folder land in the php.ini of the current version, php8.2.0.
            // error_log is slashed, while extension_dir keeps backslashes.
            string phpini = Install.Read("conf/php8.2.0/php.ini");
            Assert.Contains("error_log = \"" + Slashed("logs\\php_error.log") + "\"", phpini);
            Assert.Contains("extension_dir = \"" + FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\php8.2.0\\ext\\") + "\"", phpini);
        }

        [Fact]
        public void ChoosingThePhpVersionRewritesModuleIniDirAndLibraries()
        {
            Parser parser = NewParser();
            // Lowest and highest versions the reset install offers, used as the two ends of the
            // version switch.
            Assert.Equal("php7.4.33", parser.GetPhpMin());
            Assert.Equal("php8.2.0", parser.GetPhpMax());

            // A version switch takes three writes: the module line, PHPIniDir and the libraries
            // section. The module name follows the major version, so 7.4.33 gives php7_module
            // loading php7apache2_4.dll.
            parser.writePHPVersion(parser.GetPhpMin());
            parser.writePHPIniDir(parser.GetPhpMin());
            parser.writeAdditionalLibrariesToPHP(parser.GetPhpMin());
            parser.SaveChanges();

            string httpd = Install.Read(Constants.apacheconfpath);
            Assert.Contains("LoadModule php7_module \"" + Settings.GetBaseMampPath() + "bin\\php\\php7.4.33\\php7apache2_4.dll\"", httpd);
            Assert.Contains("PHPIniDir \"" + Settings.GetBaseMampPath() + "conf\\php7.4.33\\php.ini\"", httpd);
            Assert.Contains("# End Additional libraries", httpd);
            // The libraries of the previous version, 8.2.0, must be gone once the 7.4.33 section
            // is written.
            Assert.DoesNotContain("php8.2.0/libssh2.dll", httpd);
            Assert.Equal("php7.4.33", NewParser().GetPHPversion());
        }

        [Fact]
        public void Php5KeepsTheEndOfTheLibrariesSection()
        {
            // The end line is what a later switch to PHP 7 or 8 finds the section by.
            Parser parser = NewParser();
            // A PHP 5 version writes no library lines, yet the end marker line has to stay.
            parser.writeAdditionalLibrariesToPHP("php5.5.38");
            parser.SaveChanges();

            string httpd = Install.Read(Constants.apacheconfpath);
            Assert.DoesNotContain("libssh2.dll", httpd);
            Assert.Contains("# End Additional libraries", httpd);
        }

        [Fact]
        public void MissingPhpIniIsCreatedFromTheTemplateOfItsVersion()
        {
            Parser parser = NewParser();
            File.Delete(Install.PathOf("conf/php8.2.0/php.ini"));
            File.Delete(Install.PathOf("conf/php5.5.38/php.ini"));

            // The first call finds the two php.ini files missing, creates each from its version's
            // template and returns true. The second call finds them in place and returns false.
            // The templates differ by version, as the mysqli extension lines show.
            Assert.True(parser.ConfirmPHPDirectoriesAndConfigurationsExist());

            Assert.Contains("extension=mysqli", Install.Read("conf/php8.2.0/php.ini"));
            Assert.Contains("extension=php_mysqli.dll", Install.Read("conf/php5.5.38/php.ini"));
            Assert.False(parser.ConfirmPHPDirectoriesAndConfigurationsExist());
        }

        [Fact]
        public void ChoosingACacheTurnsItOnAndTheOthersOff()
        {
            Parser parser = NewParser();
            PHPEngine engine = new PHPEngine(parser);
            // Caches per version: the highest offers off and OPcache, the lowest also apcu, with
            // off at position 0 in both lists.
            Assert.Equal(new[] { "off", "OPcache" }, engine.maxphp.CacheUnit.Select(c => c.name));
            Assert.Equal(new[] { "off", "apcu", "OPcache" }, engine.minphp.CacheUnit.Select(c => c.name));
            Assert.Equal(Parser.phpCaches.opcache, parser.GetCacheversion());

            // GetCacheName(1, 0) gives off and GetCacheName(1, 1) gives opcache, so a first
            // argument of 1 selects the maxphp list. In minphp, position 1 would be apcu.
            parser.writeCacheToPHPIni(engine.GetCacheName(1, 0));
            parser.SaveChanges();
            // Switching off leaves the opcache line commented out with a semicolon, and
            // GetCacheversion then reads nocache.
            Assert.Contains(";zend_extension=php_opcache.dll", Install.Read("conf/php8.2.0/php.ini"));
            Assert.Equal(Parser.phpCaches.nocache, NewParser().GetCacheversion());

            parser.writeCacheToPHPIni(engine.GetCacheName(1, 1));
            parser.SaveChanges();
            Assert.Equal("opcache", NewParser().GetCacheName());
        }

        [Fact]
        public void ChangingPortsWritesApacheNginxMySqlAndPhpMyAdmin()
        {
            Parser parser = NewParser();
            // The Apache and nginx writers return true when they found and rewrote their line; the
            // MySQL writers return nothing to check.
            Assert.True(parser.writeApachePortToConf(8080));
            Assert.True(parser.writeNginxPortToConf(7890));
            parser.writeMySQLPortToConf(3310);
            // The second argument chooses the phpMyAdmin copy: 0 writes bin/phpMyAdmin and 5
            // writes bin/phpMyAdmin5, as the two config asserts show.
            parser.WritemySQLPortToPhpMyAdminConf("3310", 0);
            parser.WritemySQLPortToPhpMyAdminConf("3310", 5);
            parser.SaveChanges();

            Parser reread = NewParser();
            Assert.Equal("8080", reread.getApachePortFromConf());
            // The Apache port reads back as text and the nginx port as an int. The nginx listen
            // line is written in the [::]:port default_server form.
            Assert.Equal(7890, reread.getNginxListenPort());
            Assert.Contains(Constants.NginxPortListen + "[::]:7890 default_server;", Install.Read("conf/nginx/nginx.conf"));
            Assert.Equal("3310", reread.GetMySQLPortFromConf());
            Assert.Contains("'3310'; // MySQL port", Install.Read("bin/phpMyAdmin/config.inc.php"));
            Assert.Contains("'3310'; // MySQL port", Install.Read("bin/phpMyAdmin5/config.inc.php"));
        }

        [Fact]
        public void ApachePortGivenAsTextIsWrittenAndTheWebRootKept()
        {
            Parser parser = NewParser();
            // Overload taking the port as text. Only the port changes, and the DocumentRoot
            // C:/OLD/htdocs of the reset config stays as it was.
            Assert.True(parser.writeApachePortToConf("8081"));
            parser.SaveChanges();

            Assert.Equal("8081", NewParser().getApachePortFromConf());
            Assert.Contains("DocumentRoot \"C:/OLD/htdocs\"", Install.Read(Constants.apacheconfpath));
        }

        [Fact]
        public void VersionNeitherMinNorMaxFallsBackToTheCheckedMax()
        {
            // A notice file in the highest version's folder makes the checked maximum fall back to
            // php7.4.33. Deleting it gives php8.2.0 again on the same parser, so the folder is
            // looked at on each call.
            File.WriteAllText(Install.PathOf("bin/php/php8.2.0/infomp.txt"), "1|||Title|||Message|||url:https://localhost/");
            Parser parser = NewParser();
            Assert.Equal("php7.4.33", parser.GetCheckedPhpMax());

            File.Delete(Install.PathOf("bin/php/php8.2.0/infomp.txt"));
            Assert.Equal("php8.2.0", parser.GetCheckedPhpMax());
        }

        [Fact]
        public void AbsentConfigLinesAreReportedAndLeftAlone()
        {
            // Configs without any port lines: both port writers return false and the Apache reader
            // gives an empty string. The nginx reader throws exactly System.Exception, which is
            // the type Assert.Throws requires. SaveChanges then leaves the Apache file unchanged.
            File.WriteAllText(Install.PathOf(Constants.nginxConfPath), "events {}\r\n");
            File.WriteAllText(Install.PathOf(Constants.apacheconfpath), "ServerName localhost\r\n");
            Parser parser = NewParser();

            Assert.False(parser.writeApachePortToConf(8080));
            Assert.False(parser.writeNginxPortToConf(7890));
            Assert.Equal(string.Empty, parser.getApachePortFromConf());
            Assert.Throws<System.Exception>(() => parser.getNginxListenPort());
            parser.SaveChanges();
            Assert.Equal("ServerName localhost\r\n", Install.Read(Constants.apacheconfpath));
        }
    }
}
