using MAMP.Utility;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// The app settings of the install's config file and the php.ini paths that the control
    /// panel rewrites at start.
    /// </summary>
    public class SettingsTests
    {
        public SettingsTests()
        {
            Install.Reset();
        }

        [Fact]
        public void SavedAppSettingIsReadBack()
        {
            string before = Settings.ReadAppSetting("WebServer");
            Assert.Equal(Constants.apache_app, before);
            try
            {
                Settings.SaveAppSetting("WebServer", Constants.nginx_app);
                Assert.Equal(Constants.nginx_app, Settings.ReadAppSetting("WebServer"));
                Assert.Null(Settings.ReadAppSetting("NoSuchSetting"));
            }
            finally
            {
                Settings.SaveAppSetting("WebServer", before);
            }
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
            Assert.Contains("session.save_path=\"" + Settings.GetBaseMampPath() + "bin\\php\\sessions\\\"", phpini);
        }
    }
}
