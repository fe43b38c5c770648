/*
 * Edits the control panel's settings in a window: the constructor copies them with AutoMapper,
 * clears the change flags, and fills the database list from MySQL when the servers run. Bindings
 * edit the copy. Save_Click checks the ports and the cloud database choice, then writes app
 * settings and, for server changes, backs up the Apache configuration, stops running servers with
 * their old settings, writes ports, document root and PHP version into the server and php.ini
 * files, applies the cloud status and restarts the servers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AutoMapper;
using MAMP.Helpers;
using MAMP.Model;
using MAMP.Utility;
using Microsoft.Win32;
using static MAMP.Utility.NetworkHelper;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for Preferences.xaml. The window edits a copy of the control panel's
    /// settings; only OK writes them, so Cancel leaves everything as it was.
    /// </summary>
    public partial class Preferences : WindowBase
    {
        private MAMPSettings settings;
        private PHPEngine phpEngine;
        private HandleRequestInBoolOutVoid checkAndStartApps;
        private HandleRequestInIntOutVoid changeStartButtonEnabledState;
        private bool areServersRunning;
        private HandleCloud cloudRegister;
        private HandleCloud cloudLearnMore;
        private HandleChangeCloudStatuses setCloudStatus;

        public Preferences(MAMPSettings data, PHPEngine phpEngine, HandleRequestInBoolOutVoid checkAndStartApps, HandleRequestInIntOutVoid changeStartButtonEnabledState,
            bool areServersRunning, Parser parser, HandleCloud cloudRegister, HandleCloud cloudRegister2, HandleCloud cloudLearnMore,
            HandleChangeCloudStatuses setCloudStatus, ControlPanel controlPanel)
        {
            InitializeComponent();
            this.data = data;
            this.phpEngine = phpEngine;
            this.checkAndStartApps = checkAndStartApps;
            this.changeStartButtonEnabledState = changeStartButtonEnabledState;
            this.areServersRunning = areServersRunning;
            this.ParserConfiguration = parser;
            this.cloudRegister = cloudRegister;
            this.cloudLearnMore = cloudLearnMore;
            this.setCloudStatus = setCloudStatus;

            // A self-map gives a separate MAMPSettings object for the bindings to edit; resetting
            // both flags afterwards makes them reflect only edits made in this window, which
            // Save_Click checks.
            settings = new MapperConfiguration(cfg => cfg.CreateMap<MAMPSettings, MAMPSettings>()).CreateMapper().Map<MAMPSettings, MAMPSettings>(data);
            settings.ModelChanged = false;
            settings.BasicSettingsChanged = false;

            // The database list comes from the running server.
            if (areServersRunning)
            {
                // On any failure the error is logged and the window opens with the list as far as
                // it was filled.
                try
                {
                    settings.Databases.Clear();
                    foreach (DataRow row in new MySQLDBConnection("127.0.0.1", "mysql", "root", "root", data.mysqlport).SelectToDataTableShowDatabases().Rows)
                    {
                        settings.Databases.Add(row["Database"].ToString());
                    }
                }
                catch (Exception exc)
                {
                    logger.Add2Log("E", "Could not read the database list: " + exc.Message);
                }
            }

            // The cloud checkbox is set from data rather than bound; Save_Click compares its state
            // with data.IsCloudActive to decide whether the cloud status must change.
            chkCloudActive.IsChecked = data.IsCloudActive;
            // The cache choices depend on the PHP version, so the list starts with those of the
            // current version and is swapped in PHPVersion_SelectionChanged.
            cboPHPCache.ItemsSource = settings.PHPData[settings.PHPVersionID].CacheUnit;
            DataContext = settings;
        }

        private void PHPVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection comes from the binding, not from the user.
            PHPVersionMAMP version = cboPHPVersion.SelectedItem as PHPVersionMAMP;
            // Null also covers an empty selection or an item that is not a PHPVersionMAMP.
            if (!IsLoaded || version == null)
            {
                return;
            }
            cboPHPCache.ItemsSource = version.CacheUnit;
            // Index 0 picks the first cache of the new version, since the old index may not exist
            // in its list.
            settings.PHPCacheID = 0;

            PHPUIWarningInfoData info = new PHPUIWarningInfo().GetInformationForSelectedVersion(version.shortname);
            if (info != null)
            {
                new MessageBoxPHPIconOk(info.title, info.message, info.url) { Owner = this }.ShowDialog();
            }
        }

        private void DefaultPorts_Click(object sender, RoutedEventArgs e)
        {
            SetPorts(80, 3306);
        }

        private void DefaultMAMPPorts_Click(object sender, RoutedEventArgs e)
        {
            SetPorts(8888, 8889);
        }

        private void SetPorts(int webPort, int mysqlPort)
        {
            settings.apacheport = webPort;
            settings.nginxport = webPort;
            settings.mysqlport = mysqlPort;
        }

        private void SelectDocumentRoot_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog dialog = new OpenFolderDialog { Title = Properties.Resources.Preferences_SelectRootFolderCaption, InitialDirectory = settings.DocumentRoot };
            // ShowDialog returns a nullable bool; comparing with true treats both a cancel and
            // null as no choice.
            if (dialog.ShowDialog(this) == true)
            {
                settings.DocumentRoot = dialog.FolderName;
            }
        }

        private void Encryption_Click(object sender, RoutedEventArgs e)
        {
            // The key window turns encryption off again when it closes without a key.
            if (settings.IsCloudEncrypted)
            {
                new CloudSetEncryption(settings) { Owner = this }.ShowDialog();
            }
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            cloudRegister(sender, e);
        }

        private void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            cloudLearnMore(sender, e);
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // Only an edited link is written back: each assignment counts as a configuration change.
            BindingExpression webLink = txtMyWebLink.GetBindingExpression(TextBox.TextProperty);
            if (webLink.IsDirty)
            {
                webLink.UpdateSource();
            }
            // Both checks may show a message; a false result from either leaves the window open
            // for another try.
            if (!PortsAreValid() || !CloudDatabaseChosen())
            {
                return;
            }
            // The window is disabled while saving because the steps below await server stops and
            // cloud changes, and a second click would start them again.
            IsEnabled = false;

            // App settings are written for either flag; the server files only when ModelChanged,
            // after a backup and, for running servers, after they have stopped with their old
            // ports.
            if (settings.ModelChanged || settings.BasicSettingsChanged)
            {
                SaveAppSettings();
                if (settings.ModelChanged)
                {
                    BackupApacheConfFile();
                    if (areServersRunning)
                    {
                        await StopServers();
                    }
                    WriteConfiguration();
                }
                handleMAMPSettings(settings);
            }

            bool cloudActive = chkCloudActive.IsChecked == true;
            // The cloud status changes only when the checkbox differs from the panel's current
            // state, and the change is awaited before any restart.
            if (cloudActive != data.IsCloudActive)
            {
                await setCloudStatus(cloudActive, false);
            }

            // Servers are restarted only if they ran when the window opened and the server
            // configuration changed; otherwise they are left as they were.
            if (settings.ModelChanged && areServersRunning)
            {
                checkAndStartApps(true);
            }
            Close();
        }

        private bool PortsAreValid()
        {
            foreach (TextBox box in new[] { txtApachePort, txtNginxPort, txtMySQLPort })
            {
                if (Validation.GetHasError(box))
                {
                    MessageBox.Show(Validation.GetErrors(box)[0].ErrorContent.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            // Each new port is compared with the current one in data; the && chain stops at the
            // first port whose check returns false.
            return IsPortFree(Constants.apache_app, settings.apacheport, data.apacheport)
                && IsPortFree(Constants.nginx_app, settings.nginxport, data.nginxport)
                && IsPortFree(Constants.APP_MYSQL, settings.mysqlport, data.mysqlport);
        }

        /// <summary>
        /// A changed port must be free; the user may go back and choose another one.
        /// </summary>
        private bool IsPortFree(string app, int port, int oldPort)
        {
            // An unchanged port passes without a check, since the running server itself may hold
            // it, e.g. apacheport kept at 8888 returns true at once.
            if (port == oldPort || CheckAllPorts.CheckSinglePort(port))
            {
                return true;
            }
            string message = string.Format(Properties.Resources.MAMP_PortUsed, app, port, ProcessPortsUtility.GetProcessNameByUsedPort(port));
            // The message names the app, the port and the process holding it; answering No returns
            // true and lets the save continue, any other answer returns false.
            return MessageBox.Show(message, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
        }

        private bool CloudDatabaseChosen()
        {
            // Passes when the cloud is not being activated or a database is already chosen.
            if (chkCloudActive.IsChecked != true || !string.IsNullOrEmpty(settings.CloudDatabase))
            {
                return true;
            }
            CloudDatabaseWarning warning = new CloudDatabaseWarning { Owner = this };
            warning.txtMessage.Text = Properties.Resources.Preferences_CloudNoDatabase;
            if (warning.ShowDialog() == true)
            {
                return true;
            }
            // If the user asked to set a database, the Cloud tab is shown with the database box
            // focused; every non-true dialog result cancels the save.
            if (warning.SetDatabase)
            {
                tabCloud.IsSelected = true;
                cboCloudDatabase.Focus();
            }
            return false;
        }

        private void SaveAppSettings()
        {
            // Values are stored as strings through Convert.ToString: a bool true becomes "True"
            // and a null string becomes an empty one.
            var values = new Dictionary<string, object>
            {
                { "StartWhenMAMPStart", settings.StartWhenMAMPStart },
                { "StopWhenMAMPStop", settings.StopWhenMAMPStop },
                { "OpenStartPageOnMAMPStart", settings.OpenStartPageOnMAMPStart },
                { "CheckForMAMPPro", settings.CheckForMAMPPro },
                { "StartPageForMAMP", settings.StartPageForMAMP },
                { "WebServer", settings.WebServer },
                { "CloudDatabase", settings.CloudDatabase },
                { "IsCloudEncrypted", settings.IsCloudEncrypted },
                { "CloudEncryptionKey", settings.CloudEncryptionKey }
            };
            foreach (var value in values)
            {
                // SaveAppSetting adds or replaces each key in MAMP.exe.config, opening and saving
                // the file once per key.
                Settings.SaveAppSetting(value.Key, Convert.ToString(value.Value));
            }
        }

        /// <summary>
        /// Stops the servers with the settings they were started with, and ends when both are down.
        /// </summary>
        private Task StopServers()
        {
            if (stoppingServers != null)
            {
                stoppingServers();
            }
            changeStartButtonEnabledState(1);
            // The returned task completes when StopProcesses calls back, which lets Save_Click
            // await the stop; data's MySQL port and web server are used because the running
            // servers still have the old settings.
            TaskCompletionSource<bool> stopped = new TaskCompletionSource<bool>();
            new ProccessStartManager(null, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf()).StopProcesses(() => stopped.SetResult(true), ChooseWebServer(data.WebServer, ParserConfiguration));
            return stopped.Task;
        }

        private void WriteConfiguration()
        {
            Parser parser = ParserConfiguration;
            parser.writeApachePortToConf(settings.apacheport);
            parser.writeNginxPortToConf(settings.nginxport);
            parser.writeMySQLPortToConf(settings.mysqlport);
            parser.WritemySQLPortToPhpMyAdminConf(settings.mysqlport.ToString(), 0);
            parser.WritemySQLPortToPhpMyAdminConf(settings.mysqlport.ToString(), 5);
            parser.writeDocumentRootToConf(settings.DocumentRoot);

            // The version name built from the PHP and cache IDs decides the module line, the PHP
            // ini folder and the additional libraries.
            string version = phpEngine.GetVersionName(settings.PHPVersionID, settings.PHPCacheID);
            parser.writePHPVersion(version);
            parser.writePHPIniDir(version);
            parser.writeAdditionalLibrariesToPHP(version);
            parser.SaveChanges();

            // The cache goes into the php.ini of the chosen version, which the parser may not hold.
            string mampPath = Settings.GetBaseMampPath();
            // A second parser opens the chosen version's php.ini under conf; it gets the extension
            // folder bin\php\<version>\ext\ with excess backslashes cleared, and the cache name.
            Parser phpIni = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath, mampPath + "conf\\" + version + "\\php.ini");
            phpIni.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + version + "\\ext\\"));
            phpIni.writeCacheToPHPIni(phpEngine.GetCacheName(settings.PHPVersionID, settings.PHPCacheID));
            phpIni.SaveChanges();
            logger.Add2Log("I", "Saved preferences to configuration.");
        }
    }
}
