/*
 * Checks that PHPSettings.WriteAllConfigs rewrites the php.ini of the version it reports for
 * execution, php5.5.38 in the reset install. It points the error log, the extension folder and the
 * session folder inside the base install path.
 */
using MAMP.Utility;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// The php.ini paths that the control panel rewrites at start.
    /// </summary>
    public class SettingsTests
    {
        public SettingsTests()
        {
            Install.Reset();
        }

        [Fact]
        public void WriteAllConfigsPointsThePhpIniInsideTheInstall()
        {
            PHPSettings phpSettings = new PHPSettings();
            Assert.Equal("php5.5.38", phpSettings.GetExecPHPVersion());

            phpSettings.WriteAllConfigs();

            string phpini = Install.Read("conf/php5.5.38/php.ini");
            string expectedLog = FileManager.ChangeBackSlashToSlash(FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + Constants.mainlogsPath + "php_error.log"));
            Assert.Contains("error_log = \"" + expectedLog + "\"", phpini);
            Assert.Contains("extension_dir = \"" + FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath() + "bin/php/php5.5.38/ext/") + "\"", phpini);
            // session.save_path is written without spaces around = and keeps backslashes, ending
            // in a backslash before the closing quote, while error_log and extension_dir are
            // slashed.
            Assert.Contains("session.save_path=\"" + Settings.GetBaseMampPath() + "bin\\php\\sessions\\\"", phpini);
        }
    }
}
