/*
 * Runs the main control window of a local Apache or Nginx, MySQL and PHP server stack. At start-up
 * a background worker parses the server configuration files and repairs paths and PHP versions
 * that no longer fit the install folder. It then fills the shared settings object that becomes the
 * DataContext, and the servers can be started after port checks. Three polling threads refresh the
 * web server, MySQL and cloud status, and they stop once IsClosing is set. The cloud part
 * authenticates a storage provider, tracks the license state, and uploads, downloads, restores or
 * deletes a packed copy of the document root and databases behind a progress layer. Work done on
 * worker threads and tasks reaches the controls through Dispatcher.Invoke or through continuations
 * on the UI synchronization context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using AutoMapper;
using Dropbox.Api;
using MAMP.Cloud;
using MAMP.Helpers;
using MAMP.Interfaces;
using MAMP.Model;
using MAMP.Properties;
using MAMP.UserControls;
using MAMP.Utility;
using MAMPLib.Settings;
using Microsoft.Win32;
using Newtonsoft.Json;
using Telerik.Windows.Controls;
using CloudProviders;
using CloudProviders.Interfaces;
using HandleCloud = MAMP.Utility.NetworkHelper.HandleCloud;
using Settings = MAMP.Utility.Settings;

namespace MAMP.Windows
{
    public partial class ControlPanel : WindowBase
    {
        // Threads for Apache, MySQL, Cloud watch status
        private Thread threadApache;
        /// <summary>
        /// The polling threads are created in CheckAndNotifyFromBackground and are never joined.
        /// Each loop ends only when IsClosing becomes true. They are foreground threads by default,
        /// so the process keeps running until every loop has seen that flag.
        /// </summary>
        private Thread threadMYSQL;
        private Thread threadCloud;

        //Background Worker for initilizing UI data in background
        private BackgroundWorker workerInitilizeUIData;
        /// <summary>
        /// Started only from the completion handler of the UI worker, so the service check runs
        /// after initialization. Its result is a string made of the letters A and M.
        /// </summary>
        private BackgroundWorker workerCheckMAMPPROServices;

        //App Settings Data
        protected static AppSettings appDataSettings;
        protected ICollection<AppPredefinedDefault> appDataPredefinedDefault;
        /// <summary>
        /// Chosen by ChooseWebServer from data.WebServer. It stays null until InitUISettings has
        /// run, which is why the polling loops, the start button and the link handlers check it
        /// before use. PortChecksOK chooses it again before each start, so a changed preference
        /// takes effect.
        /// </summary>
        protected IWebServer webServer;
        /// <summary>
        /// Starts true and is cleared when the command line contains /disableaccessrights in any
        /// letter case. It is passed to CheckAndSetACL when folder rights need repair.
        /// </summary>
        private bool setHTDocsAccessRights;
        /// <summary>
        /// Created at the end of the constructor but given the window source only in
        /// OnSourceInitialized.
        /// </summary>
        private WndProcHelper wndProc;

        /// <summary>
        /// Private static field of SystemParameters, looked up once by reflection. When the field
        /// is absent this is null, and EnsureStandardPopupAlignment then does nothing.
        /// </summary>
        private static readonly FieldInfo _menuDropAlignmentField;
        /// <summary>
        /// Guard that is read and written around the expired-license message box in
        /// CheckAndUpdateCloudIntegrity.
        /// </summary>
        private bool expiredPromptShown;
        /// <summary>
        /// True while the new-cloud-data question is open. Further file-update callbacks from the
        /// polling session then return at once instead of stacking dialogs.
        /// </summary>
        private bool newFilesWindowShowing;

        /// <summary>
        /// Set true in the constructor and cleared by CheckMySQLIfFirstStart after its
        /// empty-password check. While it is true, the MySQL poll keeps calling that check every
        /// second.
        /// </summary>
        protected static bool isMySQLFirstStart { get; set; }
        protected static bool ProMAMPStarts { get; set; }

        /// <summary>
        /// Built from the parser in InitPHPData. Its min and max versions fill data.PHPData, and it
        /// is handed to the preferences window and the port-warning window.
        /// </summary>
        private PHPEngine phpEngine { get; set; }
        /// <summary>
        /// True until the first finished start. finishedStartRequest uses it so that the start page
        /// opens at most once per run.
        /// </summary>
        public bool AppStarted { get; set; }
        /// <summary>
        /// Set true while TerminateActiveServers is stopping the servers. It goes back to false
        /// when the stop completes or a new start begins.
        /// </summary>
        private bool StoppingProcesses { get; set; }
        /// <summary>
        /// Loop condition of all three polling threads. It is set in MainWindow_Closing.
        /// </summary>
        private bool IsClosing { get; set; }

        //Event log listening for MAMP PRO events
        private EventLog eventLog { get; set; }
        //Control for main initilization
        private bool FinishedInitialization { get; set; }
        //Data
        private PHPSettings phpSettings { get; set; }


        /// <summary>
        /// Registers this window as the application main window and hooks Closing and KeyUp, then
        /// logs the build and whether the binaries are 64-bit. The heavy start-up work goes to
        /// workerInitilizeUIData. The polling threads start right after that, while
        /// ParserConfiguration is still null, and each loop idles until the worker has set it. The
        /// network-change event is raised on a system thread, which is why its handler goes through
        /// the Dispatcher.
        /// </summary>
        public ControlPanel()
        {
            InitializeComponent();
            Application.Current.MainWindow = this;
            Application.Current.MainWindow.Closing += MainWindow_Closing;
            Application.Current.MainWindow.KeyUp += MainWindow_KeyUp;

            // Initialize settings
            AppStarted = true;
            // The polling threads started below read these flags, so they must hold their start
            // values before CheckAndNotifyFromBackground runs.
            isMySQLFirstStart = true;
            StoppingProcesses = false;
            ProMAMPStarts = false;
            setHTDocsAccessRights = true;


            logger.Add2Log("I", "Starting MAMP");
            logger.Add2Log("I", "MAMP Build version: " + FileManager.GetCurrentMAMPBuildVersion(false));
            if (Settings.IsThis64BitBinariesDistro())
            {
                logger.Add2Log("I", "MAMP x64 release binaries.");
            }
            else
            {
                logger.Add2Log("I", "MAMP x86 release binaries.");
            }

            //Closing MAMP app
            IsClosing = false;
            // The callouts are built before the worker starts, so Button_Cloud_Click always has
            // one to show.
            CreateCallouts();

            //Init backgroudn worker
            InitilizeBackgroundWorker();

            //Init data and set UI data
            SimpleLogger.Add2LogDirectly("worker1");
            // DoWork runs on a pool thread. The completion handler touches controls directly, so
            // it relies on the UI context that is captured when the worker is started from here.
            workerInitilizeUIData.RunWorkerAsync();

            // Start heart beat notifying check
            CheckAndNotifyFromBackground();

            // Events
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;

            // WndProcHelper
            wndProc = new WndProcHelper(this);
        }

        /// <summary>
        /// Runs once, before the first ControlPanel is created. It finds the private
        /// _menuDropAlignment field and forces menus and popups to open in the standard direction
        /// when the system prefers the other side. It also subscribes so that the same setting is
        /// forced again after every SystemParameters change.
        /// </summary>
        static ControlPanel()
        {
            SimpleLogger.Add2LogDirectly("Setting menuDropAlignmentField.");
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.Static | BindingFlags.NonPublic);
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
            SimpleLogger.Add2LogDirectly("Finished menuDropAlignmentField.");
        }

        /// <summary>
        /// The window source exists only from this point on, which is why wndProc.InitializeSource
        /// is called here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            wndProc.InitializeSource();
        }

        /// <summary>
        /// Static handler for any SystemParameters change. It reapplies the alignment no matter
        /// which property changed.
        /// </summary>
        private static void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SimpleLogger.Add2LogDirectly("Ensuring Standard Popup Alignment.");
            EnsureStandardPopupAlignment();
        }

        /// <summary>
        /// Writes false into the private field only when the public MenuDropAlignment reads true.
        /// SetValue with a null target is the form used for static fields.
        /// </summary>
        private static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                SimpleLogger.Add2LogDirectly("Setting Menu Drop Alignment.");
                _menuDropAlignmentField.SetValue(null, false);
            }
        }

        #region Callout Creation

        /// <summary>
        /// Builds four callouts that differ only in where the arrow points. The top and bottom
        /// arrows sit at x 0.5 with base points from 0.48 to 0.52, and the left and right arrows
        /// sit at y 0.5; each anchor lies 0.05 outside the box. Each callout gets its own ucCloud
        /// instance because a WPF element can have only one visual parent. All four wire the same
        /// three cloud handlers, and ShowCallout later picks one based on screen space.
        /// </summary>
        private void CreateCallouts()
        {
            arrowOnTheTopCallout = new RadCallout
            {
                CalloutType = CalloutType.RoundedRectangle,
                ArrowType = CalloutArrowType.Curved,
                ArrowAnchorPoint = new Point(0.5, -0.05),
                ArrowBasePoint1 = new Point(0.48, 0),
                ArrowBasePoint2 = new Point(0.52, 0),
                Width = 400,
                Height = 285,
                Content = new ucCloud(TurnOnCloud_Click, Cloud_Register, Cloud_Buy)
            };

            arrowOnTheBottomCallout = new RadCallout
            {
                CalloutType = CalloutType.RoundedRectangle,
                ArrowType = CalloutArrowType.Curved,
                ArrowAnchorPoint = new Point(0.5, 1.05),
                ArrowBasePoint1 = new Point(0.48, 1),
                ArrowBasePoint2 = new Point(0.52, 1),
                Width = 400,
                Height = 285,
                Content = new ucCloud(TurnOnCloud_Click, Cloud_Register, Cloud_Buy)
            };

            arrowOnTheLeftCallout = new RadCallout
            {
                CalloutType = CalloutType.RoundedRectangle,
                ArrowType = CalloutArrowType.Curved,
                ArrowAnchorPoint = new Point(-0.05, 0.5),
                ArrowBasePoint1 = new Point(0, 0.48),
                ArrowBasePoint2 = new Point(0, 0.52),
                Width = 400,
                Height = 285,
                Content = new ucCloud(TurnOnCloud_Click, Cloud_Register, Cloud_Buy)
            };

            arrowOnTheRightCallout = new RadCallout
            {
                CalloutType = CalloutType.RoundedRectangle,
                ArrowType = CalloutArrowType.Curved,
                ArrowAnchorPoint = new Point(1.05, 0.5),
                ArrowBasePoint1 = new Point(1, 0.48),
                ArrowBasePoint2 = new Point(1, 0.52),
                Width = 400,
                Height = 285,
                Content = new ucCloud(TurnOnCloud_Click, Cloud_Register, Cloud_Buy)
            };
        }

        #endregion

        #region Network MAMP Handlers

        /// <summary>
        /// Tries CheckInternetPing up to three times on a pool thread, counting an exception as a
        /// failed try, and waits 1.5 s after each failure. A dead connection therefore takes at
        /// least 4.5 s plus the ping times before false comes back. The first successful ping
        /// returns true at once. Every cloud integrity check goes through this probe.
        /// </summary>
        public async Task<bool> HasInternetConnection()
        {
            return await Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        if (NetworkHelper.CheckInternetPing())
                        {
                            return true;
                        }
                        Task.Delay(1500).Wait();
                    }
                    catch
                    {
                        Task.Delay(1500).Wait();
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Also called with null arguments at the end of start-up, and it does nothing before data
        /// exists. After the probe it switches to the UI thread and awaits the task returned there.
        /// When offline it clears IsCloudActive. When online with the cloud marked active, it
        /// reruns SetCloudStatus(true, true), which reconnects without a license check.
        /// </summary>
        private async void AddressChangedCallback(object sender, EventArgs e)
        {
            if (data == null)
            {
                return;
            }

            bool result = await HasInternetConnection();
            await Dispatcher.Invoke(new Func<Task>(async () =>
            {
                data.IsInternetConnected = result;
                if (!result)
                {
                    data.IsCloudActive = false;
                }
                else if (data.IsCloudActive)
                {
                    await SetCloudStatus(true, true);
                }
            }));
        }

        #endregion

        /// <summary>
        /// Releasing Alt arrives in WPF as Key.System, so each Alt press toggles the main menu
        /// between collapsed and visible.
        /// </summary>
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System)
            {
                MainMenu.Visibility = MainMenu.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only wires the handlers. The UI worker is started in the constructor, and the services
        /// worker is started from the UI worker's completion handler.
        /// </summary>
        private void InitilizeBackgroundWorker()
        {
            workerInitilizeUIData = new BackgroundWorker();
            workerInitilizeUIData.DoWork += workerInitilizeUIData_DoWork;
            workerInitilizeUIData.RunWorkerCompleted += workerInitilizeUIData_RunWorkerCompleted;

            workerCheckMAMPPROServices = new BackgroundWorker();
            workerCheckMAMPPROServices.DoWork += workerCheckMAMPProServices_DoWork;
            workerCheckMAMPPROServices.RunWorkerCompleted += workerCheckMAMPProServices_RunWorkerCompleted;
        }


        /// <summary>
        /// Runs start-up on a pool thread in a fixed order: log system info, read the command line,
        /// build the parser from the Apache and MySQL config paths, validate and repair the
        /// configs, fill data through InitUISettings, read the MySQL version and fix folder rights.
        /// Any exception thrown here ends up in e.Error of the completion handler, which then skips
        /// starting the servers.
        /// </summary>
        private void workerInitilizeUIData_DoWork(object sender, DoWorkEventArgs e)
        {
            //Add system details to start up
            string[] lines = SytemInformation.SysInfo().Split('\n');
            foreach (string line in lines)
            {
                logger.Add2Log("I", line);
            }

            //Parse commands
            var args = Environment.GetCommandLineArgs();
            // The match ignores letter case, so /DisableAccessRights also counts. The executable
            // path, which GetCommandLineArgs returns first, never matches.
            foreach (var arg in args)
            {
                if (arg.ToLower() == "/disableaccessrights")
                {
                    setHTDocsAccessRights = false;
                    break;
                }
            }

            SimpleLogger.Add2LogDirectly("parser1");
            //Configuration info
            ParserConfiguration = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath);

            SimpleLogger.Add2LogDirectly("parser2");
            // Validation must run before InitilizeDataOnStart, because it may rewrite the configs
            // that InitUISettings then reads ports and paths from.
            CheckIfConfFilesAreValid(ParserConfiguration);
            InitilizeDataOnStart(ParserConfiguration);
            SimpleLogger.Add2LogDirectly("initdata");

            // Get Database version
            data.MySQLDbVersionAsText = GetPROMySQLVersionAsText();

            //Set Acces Rights for current user on htdocs
            if (data.UpdateAccessRights)
            {
                SetWorkingFoldersPermissions();
            }

            // PHP config writing runs on its own task and is not awaited. Start-up goes on while
            // the files are written, and a failure there does not reach e.Error.
            Task.Factory.StartNew(() =>
            {
                phpSettings = new PHPSettings();

                //Init all php paths in .exec file and start bat file operations
                phpSettings.WriteAllConfigs();
            });
        }

        /// <summary>
        /// Checks the current Windows account's rights over the whole base folder. CheckAndSetACL
        /// is asked to change them only when that check fails. A failed change is logged with its
        /// path, and start-up carries on.
        /// </summary>
        private void SetWorkingFoldersPermissions()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            logger.Add2Log("I", "Checking file access rights:" + identity.Name);
            FileSystemAccessRights acl = new FileSystemAccessRights(Settings.GetBaseMampPath(), identity.Name);
            if (!acl.CheckFileSystemRights())
            {
                logger.Add2Log("I", "MAMP detected that it needs to set file access rights for at least one file.");
                FileSystemAccessRightsData result = acl.CheckAndSetACL(logger, setHTDocsAccessRights);
                if (!result.IsSuccess)
                {
                    logger.Add2Log("E", "Could not set access rights on folder: " + result.Path);

                }
            }
        }

        /// <summary>
        /// Makes three passes in order. First it ensures every PHP version has its directories and
        /// ini file. Then it reruns the full path reconfiguration when that pass created something
        /// or IsAnySystemStateChanged finds a mismatch. Finally, on pre-Vista systems, it forces
        /// the PHP version to one of the two supported ends. A failure in the first pass shows a
        /// message box from the worker thread, logs the messages and rethrows, which ends the
        /// worker with an error.
        /// </summary>
        private void CheckIfConfFilesAreValid(Parser parse)
        {
            logger.Add2Log("I", "Checking configuration files variables.");
            SimpleLogger.Add2LogDirectly("mampPath: " + Settings.GetBaseMampPath());

            logger.Add2Log("I", "Base MAMP path is: " + Settings.GetBaseMampPath());


            //check and correct configuration
            bool changedPHPIniDir = false;
            try
            {
                // True means something was missing and had to be created, which by itself is a
                // reason to reconfigure below.
                if (parse.ConfirmPHPDirectoriesAndConfigurationsExist())
                {
                    changedPHPIniDir = true;
                    logger.Add2Log("I", "For php version there is missing php.ini configuration. Now system needs to reconfigure itself.");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("MAMP could not create configuration files for PHP version. Please check your configuration permissions and write rights and try again. MAMP will exit now.", "Saving configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                logger.Add2Log("E", "MAMP could not create configuration files for PHP version. Please check your configuration permissions and write rights and try again. MAMP will exit now.");
                if (e.Message != null)
                {
                    logger.Add2Log("E", e.Message);
                }

                if (e.InnerException != null)
                {
                    logger.Add2Log("E", e.InnerException.Message);
                }
                throw e;
            }

            if (IsAnySystemStateChanged(parse) || changedPHPIniDir)
            {
                logger.Add2Log("I", "System state changed. MAMP needs to reconfigure.");
                ReconfigureConfPaths(false);
            }

            // On pre-Vista systems the configured PHP version is kept only when it equals the min
            // or the max. For example, with min 7.4.1 and max 8.2.0, a configured 8.0.3 makes
            // ReconfigurePhpVersion write the max.
            if (!SytemInformation.GetOSDetails().VistaOrNewer)
            {
                logger.Add2Log("I", "This is old Win 5.x system");
                logger.Add2Log("I", "PHP version set in configuration: " + parse.GetPHPversion());
                logger.Add2Log("I", "PHP min version: " + parse.GetPhpMin());
                logger.Add2Log("I", "PHP max version: " + parse.GetPhpMax());
                if (parse.GetPHPversion() == parse.GetPhpMin() || parse.GetPHPversion() == parse.GetPhpMax()){
                    logger.Add2Log("I", "Current php version is valid for system: " + parse.GetPHPversion());
                }
                else{
                    logger.Add2Log("I", "Current php version is not compatible with Win 5.x version.Reconfiguring paths.");
                    ReconfigurePhpVersion();    
                }
            }
        }

        /// <summary>
        /// Returns true at the first sign that the configs no longer fit this install. The first
        /// check fails when ServerRoot does not start with the base path; the comparison is
        /// upper-cased, so c:\stack\bin\apache matches a base of C:\Stack\. The second fails when
        /// the configured PHP version folder is missing. The third fails when that version equals
        /// neither min nor max. It returns false only when all three checks pass.
        /// </summary>
        private bool IsAnySystemStateChanged(Parser parse)
        {
            string serverRootConf = parse.GetServerRootFromConf();
            logger.Add2Log("I", "Server root is: '" + serverRootConf + "'");
            if (!serverRootConf.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
            {
                SimpleLogger.Add2LogDirectly("Reconfiguring paths as serverroot is: " + serverRootConf);
                logger.Add2Log("I", "Reconfiguring paths as serverroot is: " + serverRootConf);
                return true;
            }

            //Check if PHP version is present, and this is causing crush
            SimpleLogger.Add2LogDirectly("Checking if current php version is valid.");
            logger.Add2Log("I", "Checking if current php version is valid.");
            if (!parse.DoesPHPVersionSetInConfigExists())
            {
                SimpleLogger.Add2LogDirectly("Current PHP Version does not exist: " + parse.GetPHPversion());
                logger.Add2Log("I", "Current PHP Version does not exist: " + parse.GetPHPversion());
                return true;
            }

            SimpleLogger.Add2LogDirectly("Now checking if current PHP Version is max or min php version:" + parse.GetPHPversion());
            logger.Add2Log("I", "Now checking if current PHP Version is max or min php version:" + parse.GetPHPversion());

            SimpleLogger.Add2LogDirectly("PHP Min Version is:" + parse.GetPhpMin());
            logger.Add2Log("I", "PHP Min Version is:" + parse.GetPhpMin());
            SimpleLogger.Add2LogDirectly("PHP Max Version is:" + parse.GetPhpMax());
            logger.Add2Log("I", "PHP Max Version is:" + parse.GetPhpMax());
            if (parse.GetPHPversion() != parse.GetPhpMin() && parse.GetPHPversion() != parse.GetPhpMax())
            {
                SimpleLogger.Add2LogDirectly("Need reconfiguration as current PHP Version is not Min or Max.");
                logger.Add2Log("I", "Need reconfiguration as current PHP Version is not Min or Max.");

                return true;
            }
            return false;
        }


        #region Initilization Interface and App
        /// <summary>
        /// It runs on the worker's pool thread, which has no synchronization context, so the awaits
        /// inside InitUISettings resume elsewhere and Wait cannot deadlock. Wait wraps any failure
        /// in an AggregateException, which is why the completion handler logs
        /// e.Error.InnerException for the real cause.
        /// </summary>
        private void InitilizeDataOnStart(Parser ParserConf)
        {
            // Init UI interface; waited for, so its errors fail the worker
            InitUISettings(ParserConf).Wait();
        }

        /// <summary>
        /// Runs on the UI thread. On error it only logs and warns, and the servers stay stopped;
        /// otherwise CheckAndStartApps binds data and may start them. The remaining steps run in
        /// both cases: enable the preferences and cloud buttons, listen to the Application event
        /// log, check the runtimes, start the services worker and fetch the banner. Last, a task
        /// probes connectivity and cloud state, and its continuation sets FinishedInitialization
        /// and hides the progress image.
        /// </summary>
        private void workerInitilizeUIData_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                logger.Add2Log("E", "Exception in initilizing UI interface data.");
                if (e.Error.Message != null)
                {
                    logger.Add2Log("E", e.Error.Message);
                }
                if (e.Error.InnerException != null)
                {
                    logger.Add2Log("E", e.Error.InnerException.ToString());
                }

                MessageBox.Show("MAMP has detected errors in configuration files. Please check logs for more details.", "Configuration", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                CheckAndStartApps(false);
            }

            logger.Add2Log("I", "Finished initilizing UI interface data.");
            btnPreferences.IsEnabled = true;
            btnCloud.IsEnabled = true;
            menuPreferences.IsEnabled = true;
            logger.Add2Log("I", "Enabled Preferences button.");

            try
            {
                logger.Add2Log("I", "Trying to start logging events for Windows events generated by MAMP PRO servers.");
                StartLoggingEvents();
            }
            catch (Exception)
            {
                logger.Add2Log("E", "Failed to start logging for events from Windows Events log.");
            }

            CheckVisualCPPRuntimes();
            workerCheckMAMPPROServices.RunWorkerAsync();

            // Init banner data
            InitilizeBannerData();
            logger.Add2Log("I", "Finished main app initialization.");

            // AddressChangedCallback is async void, so it is not awaited here; only the silent
            // integrity check is awaited. ContinueWith without options runs after success or fault
            // alike, so FinishedInitialization is set even when the cloud check throws.
            Task.Factory.StartNew(async () =>
            {
                AddressChangedCallback(null, null);
                await CheckAndUpdateCloudIntegrity(true);
                return;

            }).Unwrap().ContinueWith((cont) =>
            {
                FinishedInitialization = true;
                HideLoadingIndicatorUI();
            });
        }

        private string GetPROMySQLVersionAsText()
        {
            //get version from dll
            string mysqlbinversion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Settings.GetBaseMampPath() + "bin\\mysql\\bin\\mysqld.exe").ProductVersion;
            logger.Add2Log("I", "MySQL bin version: " + mysqlbinversion);
            try
            {
                int lastIndex = mysqlbinversion.LastIndexOf(".");
                return mysqlbinversion.Substring(0, lastIndex);
            }
            catch (Exception exc)
            {
                logger.Add2Log("E", "Error in fetching MySQL bin version.");
                logger.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(exc));
            }
            //fetch from data files
            return GetPROMySQLVersionAsTextDataFiles();
        }

        /// <summary>
        /// Turns the slashes of data.MySQLDbPath into backslashes and collapses doubled ones. It
        /// then looks for mysql_upgrade_info first and dbversion.txt second, and returns the file
        /// text as read. When neither file exists, it returns the fixed text 5.7.24.
        /// </summary>
        private string GetPROMySQLVersionAsTextDataFiles()
        {
            //Get MySQl version "5.6"
            string path = FileManager.ClearExcessBackSlashes(FileManager.ChangeSlashToBackSlash(data.MySQLDbPath) + "\\mysql_upgrade_info");
            if (FileManager.FileExists(path))
            {
                return FileManager.LoadTextFromFile(path);
            }
            else
            {
                path = FileManager.ClearExcessBackSlashes(FileManager.ChangeSlashToBackSlash(data.MySQLDbPath) + "\\dbversion.txt");
                if (FileManager.FileExists(path))
                {
                    return FileManager.LoadTextFromFile(path);
                }
            }
            return "5.7.24";
        }

        /// <summary>
        /// Downloads the banner JSON for the running version on a pool task, and the continuation
        /// runs on the context captured from the caller. On any exception the banner data is
        /// cleared and nothing is shown. Otherwise the data is stored and ShowBanner fetches the
        /// image; an empty download deserializes to null, which ShowBanner only logs.
        /// </summary>
        private void InitilizeBannerData()
        {
            BannerData bannerMetaData = null;
            Task.Factory.StartNew(() =>
            {
                FileDownloader fd = new FileDownloader();
                string bannerUrl = string.Format(Constants.urlBannerData, FileManager.GetMAMPFileVersionSmall(Assembly.GetExecutingAssembly()));
                logger.Add2Log("I", "Downloading banner metadata from : " + bannerUrl);
                string textBanner = fd.DownloadAsStringNonThread(bannerUrl);
                bannerMetaData = JsonConvert.DeserializeObject<BannerData>(textBanner);
            }).ContinueWith(continuation =>
            {
                if (continuation.Exception != null)
                {
                    logger.Add2Log("E", "Error in downloading banner metadata.");
                    data.bannerData = null;
                    return;
                }

                data.bannerData = bannerMetaData;
                ShowBanner(data.bannerData);

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Uses the German entry when the available language code is de and the English entry
        /// otherwise, taking the image URL and both button actions from it. The actions are
        /// replaced before the image download, so they change even if that download fails. The
        /// image is decoded at 200 pixels wide on a pool task. Only the raw bytes reach
        /// data.bannerByteArrayImage, and only when the task ended without an exception.
        /// </summary>
        private void ShowBanner(BannerData banner)
        {
            BitmapImage image = null;
            byte[] imageBytes = null;
            Task.Factory.StartNew(() =>
            {
                string url = string.Empty;
                if (banner != null)
                {
                    logger.Add2Log("I", "Downloading image banner.");
                    if (MAMP.Utility.Settings.GetCurrentLanguageCodeOnlyAvailable() == "de")
                    {
                        url = banner.de.current.imageUrl;
                        actionUpper = banner.de.current.actionTop;
                        actionLower = banner.de.current.actionLower;
                    }
                    else
                    {

                        url = banner.en.current.imageUrl;
                        actionUpper = banner.en.current.actionTop;
                        actionLower = banner.en.current.actionLower;
                    }

                    logger.Add2Log("I", "Image banner url:" + url);

                    FileDownloader fd = new FileDownloader();

                    imageBytes = fd.DoDownloadSynchronous(url);

                    logger.Add2Log("I", "Decoding image from byte array.");
                    MemoryStream ms = new MemoryStream(imageBytes);
                    image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.DecodePixelWidth = 200;
                    image.EndInit();
                }
                else
                {
                    logger.Add2Log("I", "Banner metadata is null. Please check current version and if internet connection is available.");
                }
            }).ContinueWith(continuation =>
            {
                if (continuation.Exception != null)
                {
                    logger.Add2Log("E", "There was an error in downloading or decoding image for banner.");
                    return;
                }
                if (imageBytes != null)
                {
                    data.bannerByteArrayImage = imageBytes;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Check ports and start apps
        /// </summary>
        private void CheckAndStartApps(bool restartAnyway = false)
        {
            logger.Add2Log("I", "Checking ports.");
            // These three delegates are stored in fields before anything starts. StartApps passes
            // the first two to CheckAllPorts, calls portCheckOKHandler directly when both servers
            // already run, and calls startFailed when its task faults. They are assigned only
            // here, so StartApps finds them only after this method has run once.
            portCheckOKHandler = new NetworkHelper.HandleRequest(PortChecksOK);
            portCheckFailedHandler = new NetworkHelper.HandleError(PortChecksFailed);
            startFailed = new NetworkHelper.HandleRequest(HideLoadingIndicatorUI);

            //Use only for notification
            try
            {
                // The result only adds a log line, and any exception is logged and ignored.
                if (Settings.IsProVersion())
                {
                    logger.Add2Log("I", "MAMP PRO also used on this computer.");
                }
            }
            catch (Exception e)
            {
                logger.Add2Log("E", "Problem with openening registry key.");
                logger.Add2Log("E", e.Message);
            }
            logger.Add2Log("I", "Start when MAMP start check.");

            //Move UI Data loading and form initilization to Dispatcher
            logger.Add2Log("I", "Set data to data context.");

            // Invoke makes the DataContext assignment and any server start happen on the UI
            // thread, even when the caller is a pool thread such as the port-warning retry or the
            // cloud restore.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.DataContext = data;
                PostDataContextInit(restartAnyway);
            }));
        }

        /// <summary>
        /// Starts the servers when the stored StartWhenMAMPStart setting is on or the caller forces
        /// it through startservers; otherwise it only hides the progress image. The registry values
        /// are written afterwards in every case except null data.
        /// </summary>
        private void PostDataContextInit(bool startservers = false)
        {
            if (data == null)
            {
                logger.Add2Log("E", "Data should not be null.");
                return;
            }

            if (data.StartWhenMAMPStart)
            {
                logger.Add2Log("I", "ShowLoadingIndicatorUI");
                ShowLoadingIndicatorUI();
                logger.Add2Log("I", "Starting MAMP server processes.");
                StartApps();
            }
            else
            {
                if (startservers)
                {
                    logger.Add2Log("I", "ShowLoadingIndicatorUI");
                    ShowLoadingIndicatorUI();
                    logger.Add2Log("I", "Starting MAMP server processes as befre were started.");
                    StartApps();
                }
                else
                {
                    HideLoadingIndicatorUI();
                }
            }

            //Reinit registry for started MAMP
            logger.Add2Log("I", "Init registry.");

            InitRegistry();
            logger.Add2Log("I", "Finished Init registry.");
        }

        /// <summary>
        /// Fills the shared settings object. It creates data if needed, loads the cloud settings
        /// (falling back to Dropbox when no provider loads), parses the Apache and MySQL ports,
        /// reads the Nginx port, copies the app settings, loads the PHP versions and picks the web
        /// server. A non-numeric Apache or MySQL port, or no web server, throws and fails start-up.
        /// An unreadable Nginx port is only logged.
        /// </summary>
        private async Task InitUISettings(Parser ParserConf)
        {
            logger.Add2Log("I", "Initilizing UI Settings from conf files.");
            // Init data
            if (data == null)
            {
                data = new MAMPSettings(HandleWebLinkOpening);
            }


            // Handle Cloud
            CloudController.OnProviderSwitched += CloudController_OnProviderSwitched;
            // The provider-switched handler is attached before LoadSettings and SetProvider run,
            // so a switch they cause is not missed.
            CloudController.LoadSettings();

            if (CloudController.Provider == null)
            {
                await CloudController.SetProvider(CloudProvider.Dropbox);
            }
            data.SelectedCloudProvder = CloudController.Provider.Type;


            Parser parse = ParserConf;
            if (parse == null)
            {
                logger.Add2Log("E", "General Exception! Parse object is null for MAMP Servers in InitUISet.!");
            }
            // doc root
            string docroot = parse.getDocumentRootFromConf();

            int apacheport = 80;
            // TryParse overwrites the starting value, so a failed parse would leave 0. The method
            // throws instead: a config value such as 80a stops start-up.
            if (int.TryParse(parse.getApachePortFromConf(), out apacheport))
            {
                logger.Add2Log("I", "Apache port for MAMP:" + apacheport.ToString());
            }
            else
            {
                logger.Add2Log("E", "There was an error in parsing configuration files for Apache: " + parse.getApachePortFromConf());
                throw new Exception("There was an error in parsing configuration files for Apache: " + parse.getApachePortFromConf());
            }

            // Mysql port for MAMP

            int mysqlport = 3306;

            if (int.TryParse(parse.GetMySQLPortFromConf(), out mysqlport))
            {
                logger.Add2Log("I", "MySQL port for MAMP:" + mysqlport.ToString());
            }
            else
            {
                logger.Add2Log("E", "There was an error in parsing configuration files for MySQL: " + parse.GetMySQLPortFromConf());
                throw new Exception("There was an error in parsing configuration files for MySQL: " + parse.GetMySQLPortFromConf());
            }


            int nginxport = 80;
            try
            {
                // Unlike the other two ports, this one is optional. An exception keeps the
                // starting 80, and every message in the exception chain is logged as one block.
                nginxport = parse.getNginxListenPort();
                logger.Add2Log("I", "Nginx port for MAMP from configuration file:" + nginxport.ToString());
            }
            catch (Exception e)
            {
                logger.Add2Log("E", "There was an error in parsing configuration files for Nginx!");
                StringBuilder sb = new StringBuilder();
                var args = FileManager.GetAllMessagesFromExceptionAndInnerException(e);
                foreach (var arg in args)
                {
                    sb.AppendLine(arg);
                }
                logger.Add2Log("E", sb.ToString());
            }



            string phpinidir = parse.GetPHPIniDirFromConf();
            string cachedir = parse.GetCacheversion().ToString();
            // For send to preferences
            data.apacheport = apacheport;
            data.mysqlport = mysqlport;
            data.nginxport = nginxport;
            // Convert.ToBoolean turns a null setting into false but throws on any text other than
            // true or false. These reads sit outside the try below, so a malformed flag fails
            // start-up.
            data.StartWhenMAMPStart = Convert.ToBoolean(Settings.ReadAppSetting("StartWhenMAMPStart"));
            data.StopWhenMAMPStop = Convert.ToBoolean(Settings.ReadAppSetting("StopWhenMAMPStop"));
            data.OpenStartPageOnMAMPStart = Convert.ToBoolean(Settings.ReadAppSetting("OpenStartPageOnMAMPStart"));
            data.CheckForMAMPPro = Convert.ToBoolean(Settings.ReadAppSetting("CheckForMAMPPro"));
            data.StartPageForMAMP = Settings.ReadAppSetting("StartPageForMAMP");
            data.WebServer = Settings.ReadAppSetting("WebServer");
            data.UpdateAccessRights = Convert.ToBoolean(Settings.ReadAppSetting("UpdateAccessRights"));
            WebStartHelper webstart = new WebStartHelper();

            // Init Cloud
            try
            {
                logger.Add2Log("I", "Initialize cloud option active.");
                // The cloud reads run in order inside one try. One bad value, for example
                // IsCloudActive set to yes, skips every later cloud setting and is only logged.
                data.IsCloudActive = Convert.ToBoolean(Settings.ReadAppSetting("IsCloudActive"));

                logger.Add2Log("I", "Initialize cloud database.");
                data.CloudDatabase = Settings.ReadAppSetting("CloudDatabase");

                logger.Add2Log("I", "Initialize cloud IsCloudEncrypted.");
                data.IsCloudEncrypted = Convert.ToBoolean(Settings.ReadAppSetting("IsCloudEncrypted"));

                logger.Add2Log("I", "Initialize cloud enc key.");
                data.CloudEncryptionKey = Settings.ReadAppSetting("CloudEncryptionKey");

                logger.Add2Log("I", "Initialize MyWebLink.");
                data.MyWebLink = Settings.ReadAppSetting("MyWebLink");

            }
            catch (Exception)
            {
                logger.Add2Log("E", "Missing app setting in initialize section.");
            }
            // Other
            data.MySQLDbPath = parse.GetMySQLDataDirFromConf();
            data.appversion = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());
            // PHPData and bannerData are cleared here; InitPHPData and the banner download rebuild
            // them.
            data.PHPData = null;
            data.bannerData = null;

            // Init php data
            InitPHPData(parse);

            // Init web server
            webServer = ChooseWebServer(data.WebServer, parse);
            // A null web server throws, so start-up ends on the error path and the servers are
            // never started with an unknown port.
            if (webServer == null)
            {
                logger.Add2Log("E", "General Exception! WebServer is null.");
                logger.Add2Log("E", "WebServer is:" + data.WebServer);
                throw new Exception("General Exception! WebServer is null.");
            }
            logger.Add2Log("I", "webServer port is: " + webServer.GetPort().ToString());


            //assignments
            data.DocumentRoot = docroot;
            // The handler is a static member of WindowBase, so it stays pointed at this window's
            // data for the rest of the run.
            WindowBase.handleMAMPSettings = new HandleReInitMAMPSettings(ReInitMAMPDataSettings);
            // Activation rechecks the license and may authenticate, so it comes after every other
            // field of data is set.
            if (data.IsCloudActive)
            {
                await SetCloudStatus();
            }

            //add to log
            logger.Add2Log("I", "Doc root:" + docroot);
            logger.Add2Log("I", "Apache port:" + apacheport.ToString());
            logger.Add2Log("I", "Mysql port is:" + mysqlport.ToString());
            logger.Add2Log("I", "Finished Initilizing UI Settings.");
        }

        /// <summary>
        /// Index 0 of PHPData is the engine's min version and index 1 its max. The configured
        /// version selects 0 only on an exact name match, so any other version, even one not
        /// installed, selects 1. The cache index is the position of the last cache unit of that
        /// version whose lowercased name equals the config's cache name. For example, units APC and
        /// OPcache with cache name opcache give 1, and no match leaves 0.
        /// </summary>
        private void InitPHPData(Parser parser)
        {
            this.phpEngine = new PHPEngine(parser);

            data.PHPData = new ObservableCollection<PHPVersionMAMP>();
            data.PHPData.Add(phpEngine.minphp);
            data.PHPData.Add(phpEngine.maxphp);

            string cachename = parser.GetCacheName();

            if (data.PHPData[0].name == parser.GetPHPversion())
            {
                data.PHPVersionID = 0;
            }
            else
            {
                data.PHPVersionID = 1;
            }

            data.PHPCacheID = 0;
            int cacheid = 0;

            foreach (var cacheunit in data.PHPData[data.PHPVersionID].CacheUnit)
            {
                if (cacheunit.name.ToLower() == cachename)
                {
                    data.PHPCacheID = cacheid;
                }
                cacheid++;
            }
        }

        /// <summary>
        /// Callable from pool threads as well as the UI thread, because the change goes through
        /// Dispatcher.Invoke. Errors while setting the visibility are ignored.
        /// </summary>
        private void ShowLoadingIndicatorUI()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    imgProgessStartStop.Visibility = System.Windows.Visibility.Visible;
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Hidden, not Collapsed, keeps the image's layout space, so the window does not shift when
        /// progress toggles.
        /// </summary>
        private void HideLoadingIndicatorUI()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    imgProgessStartStop.Visibility = System.Windows.Visibility.Hidden;
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Looks up the process holding the port on a pool task. When the blocked app is apache and
        /// the owner is httpd, or mysql and mysqld, it returns quietly and treats the port as taken
        /// by that same server. Other owners, including an empty name shown as UNKNOWN, lead to a
        /// modal warning on the UI thread whose retry calls CheckAndStartApps. Nginx on port 80
        /// always warns, because only those two app names are matched.
        /// </summary>
        private void PortChecksFailed(string app, int port)
        {
            logger.Add2Log("E", "Port is already used! Blocked app is: " + app + " and port: " + port.ToString());

            // Do this in background
            Task.Factory.StartNew<string>(() =>
            {
                return ProcessPortsUtility.GetProcessNameByUsedPort(port);
            }).ContinueWith((continuation) =>
            {
                var processNameUsingPort = continuation.Result;

                switch (app.ToLower())
                {
                    case "apache":
                        if (processNameUsingPort == "httpd")
                        {
                            return;
                        }
                        break;
                    case "mysql":
                        if (processNameUsingPort == "mysqld")
                        {
                            return;
                        }
                        break;
                }


                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    if (string.IsNullOrEmpty(processNameUsingPort))
                    {
                        processNameUsingPort = "UNKNOWN";
                    }

                    string message = string.Format(Properties.Resources.MAMP_PortUsed, app.ToUpper(), port.ToString(),
                        processNameUsingPort);
                    HideLoadingIndicatorUI();
                    if (finishedrequest != null)
                    {
                        finishedrequest();
                    }
                    PortsUsedWarning portsUsedWarning = new PortsUsedWarning(data, message, CheckAndStartApps, phpEngine, false, ParserConfiguration);
                    portsUsedWarning.ShowDialog();

                }));
            });
        }

        /// <summary>
        /// Writes two values under the path from GetRegistryPathForMamp: the registryIsFree key set
        /// to 1, and the base install path.
        /// </summary>
        private void InitRegistry()
        {
            MAMPLib.Settings.Settings.SetRegistryKey(MAMPLib.Settings.Settings.GetRegistryPathForMamp(), Constants.registryIsFree, "1");
            MAMPLib.Settings.Settings.SetRegistryKey(MAMPLib.Settings.Settings.GetRegistryPathForMamp(), Constants.registryMAMPPathKey, Settings.GetBaseMampPath());
        }
        #endregion

        /// <summary>
        /// Starts only when neither the web server nor a mysqld on the configured data folder is
        /// running. If either one runs, for example MySQL alone, the click stops everything. State
        /// 2 matches no wait condition, so that watcher re-enables the button only after its 10 s
        /// timeout, unless the start or stop watcher re-enables it first.
        /// </summary>
        private void StartStopButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeStartButtonEnabledState(2);

            if (webServer == null)
            {
                logger.Add2Log("E", "General exception, WebServer is null! Probably configuration is not valid?");
                MessageBox.Show("MAMP could not start servers as configuration is not valid. Please check logs for more details and after editing configuration restart MAMP.", "Server start", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if ((!webServer.IsRunning() && !ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf())))
            {
                StartApps();
            }
            else
            {
                TerminateActiveServers();
            }

        }

        /// <summary>
        /// Shows progress, marks the stop and starts a button watcher for the stopped state. It
        /// then hands the ports, the data folders and the credentials from
        /// GetMAMPPROProcessMySQLPassword to ProccessStartManager. finishedStopRequest and
        /// stoppedAllProcesses both hide the progress image, but only the second clears
        /// StoppingProcesses.
        /// </summary>
        private void TerminateActiveServers()
        {
            ShowLoadingIndicatorUI();
            StoppingProcesses = true;
            ChangeStartButtonEnabledState(1);

            MAMPPROProcessData mamppro = GetMAMPPROProcessMySQLPassword();
            ProccessStartManager proccessStartManager = new ProccessStartManager(finishedStopRequest, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf(), mamppro.port, mamppro.mysqlpass, Settings.GetAllUsersDBFolder());
            proccessStartManager.StopProcesses(stoppedAllProcesses, webServer);
        }

        private void finishedStopRequest()
        {
            HideLoadingIndicatorUI();
        }

        private void stoppedAllProcesses()
        {
            logger.Add2Log("I", "Stopped all processes is called.");
            HideLoadingIndicatorUI();
            StoppingProcesses = false;
        }

        /// <summary>
        /// Shows one on or off image per server. The MySQL check, repair and upgrade menu items are
        /// enabled only while MySQL shows as running. Names other than the two process constants
        /// change nothing.
        /// </summary>
        private void SwitchStatusLights(string app, bool activity)
        {
            if (activity)
            {
                if (app == Constants.PROC_APACHE)
                {
                    xmlApacheOn.Visibility = System.Windows.Visibility.Visible;
                    xmlApacheOff.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    xmlMySQLOn.Visibility = System.Windows.Visibility.Visible;
                    xmlMySQLOff.Visibility = System.Windows.Visibility.Collapsed;
                    Menu_MySQLCheck.IsEnabled = true;
                    Menu_MySQLRepair.IsEnabled = true;
                    Menu_MySQLUpgrade.IsEnabled = true;
                }
            }
            else
            {
                if (app == Constants.PROC_APACHE)
                {
                    xmlApacheOn.Visibility = System.Windows.Visibility.Collapsed;
                    xmlApacheOff.Visibility = System.Windows.Visibility.Visible;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    xmlMySQLOn.Visibility = System.Windows.Visibility.Collapsed;
                    xmlMySQLOff.Visibility = System.Windows.Visibility.Visible;
                    Menu_MySQLCheck.IsEnabled = false;
                    Menu_MySQLRepair.IsEnabled = false;
                    Menu_MySQLUpgrade.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// It is a problem that MySQL 5.5 is not compatible with MySQL 5.6. This check can lead to inconsistence. Better solution is to do advanced installation.
        /// </summary>
        protected void CheckMySQLIfFirstStart()
        {
            string password = string.Empty;
            // Called every second from the MySQL poll on the UI thread. It acts only while the
            // first-start flag is set, a mysqld on the configured data folder runs and start-up
            // has finished. The flag is cleared only inside the port branch below.
            if (ControlPanel.isMySQLFirstStart && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()) && this.FinishedInitialization)
            {
                MySQLUpgradeVersion();
                // We have do not want to get connection to MySQL sooner. At least make sure that MySQL is not busy with upgrade info
                if (data != null && data.mysqlport != 0)
                {
                    // A successful root login with the empty password means the password was never
                    // set, so it is changed to the default held in newpass. Any other outcome
                    // simply ends the first-start check.
                    bool isFirstConnection = TestMySQLConnection(password, data.mysqlport);
                    if (isFirstConnection)
                    {
                        //First start of MAMP or MAMP PRO
                        string newpass = "root";
                        ChangeMySQLPasswordOnServer("", newpass, data.mysqlport);
                        logger.Add2Log("I", "First check when MySQL password is updated from empty to default was success.");
                        isMySQLFirstStart = false;
                    }
                    else
                    {
                        isMySQLFirstStart = false;
                        logger.Add2Log("I", "First check when password is changed from empty to default was not success. Probably empty passowrd is now updated to default or new.");
                    }
                }
            }

        }

        /// <summary>
        /// Reads the version files again for each comparison, up to three times. A 5.5 result only
        /// warns. A 5.6 or unknown result asks whether to upgrade to 5.7 and opens the transfer
        /// window on yes. A 5.7 result does nothing.
        /// </summary>
        private void MySQLUpgradeVersion()
        {
            if (TryToGetMySQLVersionFromFiles() == MySQLVersion.Version55)
            {
                MessageBox.Show("MAMP PRO has detected version MySQL 5.5. Please install MAMP PRO 3.3.1 and upgrade to MySQL 5.6 before continuing. Thank you.", "MySQL version", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            if (TryToGetMySQLVersionFromFiles() == MySQLVersion.Version56 || TryToGetMySQLVersionFromFiles() == MySQLVersion.VersionUnknown)
            {
                logger.Add2Log("I", "Database version 5.6 upgrading to 5.7.");
                MessageBoxResult messageResult = MessageBox.Show("MySQL need to upgrade databases to version 5.7. It is highly recommended that you do upgrade process now. Would you continue with upgrade process now?", "MySQL upgrade", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                //preferences selected
                if (messageResult == MessageBoxResult.Yes)
                {
                    MySQLTransferDatabasesSimple mySQLTransferDatabasesSimple = new MySQLTransferDatabasesSimple(1, 2, 0, data, logger, null);
                    mySQLTransferDatabasesSimple.ShowDialog();
                }

            }
        }

        public static bool ChangeMySQLPasswordOnServer(string oldpassword, string password, int mysqlport)
        {
            try
            {
                MySQLDBConnection mysqlConnection = new MySQLDBConnection("127.0.0.1", "mysql", "root", oldpassword, mysqlport);
                string escapedPassword = (password ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                if (mysqlConnection.ExecuteSQLOnPHPInlineForUserPasswordChange("UPDATE mysql.user SET authentication_string = PASSWORD('" + escapedPassword + "'), password_expired = 'N' WHERE User = 'root' AND Host = 'localhost';"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Uses the port stored in data, and returns false when data is null or the login fails.
        /// </summary>
        public bool TestMySQLConnection(string password)
        {
            if (data != null)
            {
                MySQLDBConnection mysqlConnection = new MySQLDBConnection("localhost", "mysql", "root", password, data.mysqlport);
                if (mysqlConnection.TestConnection())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Test MySQL connection
        /// </summary>
        /// <param name="password"></param>
        /// <param name="mysqlport"></param>
        /// <returns></returns>
        public bool TestMySQLConnection(string password, int mysqlport)
        {
            // Unlike ChangeMySQLPasswordOnServer, this connects to localhost by name, and it needs
            // no data object.
            MySQLDBConnection mysqlConnection = new MySQLDBConnection("localhost", "mysql", "root", password, mysqlport);
            return mysqlConnection.TestConnection();
        }
        //  Delegate for setting text on UI.
        private delegate void TextSetterDelegate(TextBlock tb, string text);

        protected void TextSetter(TextBlock tb, string text)
        {
            tb.Text = text;
        }

        /// <summary>
        /// Runs on each tick of both polling threads. Either server running is enough for stop
        /// mode: the start item is disabled, the stop label and image show, and the start-page
        /// controls are enabled. With both stopped, the opposite set is shown. Nothing changes
        /// while webServer is null.
        /// </summary>
        private void ChangeStartButton()
        {
            if (webServer == null)
            {
                return;
            }

            if (webServer.IsRunning() || ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
            {
                mnuStart.IsEnabled = false;
                mnuStop.IsEnabled = true;
                lblStart.Text = Properties.Resources.ControlPanel_StopAll;
                xmlStartServers.Visibility = Visibility.Collapsed;
                xmlStopServers.Visibility = Visibility.Visible;
                xmlWebStart.Visibility = Visibility.Visible;
                xmlWebStartDisabled.Visibility = Visibility.Collapsed;
                butOpenStartPage.IsEnabled = true;
            }
            else
            {
                mnuStart.IsEnabled = true;
                mnuStop.IsEnabled = false;
                lblStart.Text = Properties.Resources.ControlPanel_StartAll;
                xmlStartServers.Visibility = Visibility.Visible;
                xmlStopServers.Visibility = Visibility.Collapsed;
                xmlWebStart.Visibility = Visibility.Collapsed;
                xmlWebStartDisabled.Visibility = Visibility.Visible;
                butOpenStartPage.IsEnabled = false;
            }
        }

        #region Background Thread in UI for Checking Apache and MySQL status

        /// <summary>
        /// Implement notification from background thread and output to UI Thread via Dispatcher.
        /// </summary>
        private void CheckAndNotifyFromBackground()
        {
            //Create new thread for checking and notifiying for Apache/Nginx
            threadApache = new Thread(() =>
            {

                // Each tick does its work inside Dispatcher.Invoke, which blocks this thread until
                // the UI thread has run it, and then sleeps 1 s. The null checks inside let the
                // loop idle until the worker has built the parser and the web server. The label
                // follows the chosen server, and the light is on when the web server runs or its
                // service is active.
                while (!IsClosing)
                {
                    xmlApacheOn.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null)
                        {
                            return;
                        }

                        if (webServer == null)
                        {
                            //Means that is not started on first place.
                            return;
                        }

                        //Apache interface change name in accordance with selected web server
                        if (webServer.GetName() == Constants.nginx_app)
                        {
                            lblApacheServer.Text = Properties.Resources.ControlPanel_Nginx;
                        }
                        else
                        {
                            lblApacheServer.Text = Properties.Resources.ControlPanel_Apache;
                        }

                        // First check running state and then check service
                        if (webServer.IsRunning() || ServiceHelper.IsServiceActive(Constants.apacheservicename))
                        {
                            SwitchStatusLights(Constants.PROC_APACHE, true);
                        }
                        else
                        {
                            SwitchStatusLights(Constants.PROC_APACHE, false);
                        }

                        ChangeStartButton();

                    }));

                    Thread.Sleep(1000);
                }
            });

            threadApache.Start();

            //Create new thread for checking and notifiying for MySQL
            threadMYSQL = new Thread(() =>
            {
                // Follows the same one-second pattern as the web server loop. MySQL counts as
                // running when a mysqld serves the all-users DB folder or the configured data
                // folder, or when the MySQL service is active; only then does the first-start
                // check run.
                while (!IsClosing)
                {
                    xmlMySQLOn.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null)
                        {
                            return;
                        }

                        // First check running state, then check service
                        if ((ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true,Settings.GetAllUsersDBFolder())
                            || ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf())
                            || ServiceHelper.IsServiceActive(Constants.mysqlservicename)))
                        {
                            SwitchStatusLights(Constants.PROC_MYSQL, true);
                            CheckMySQLIfFirstStart();
                        }
                        else
                        {
                            SwitchStatusLights(Constants.PROC_MYSQL, false);
                        }
                        ChangeStartButton();
                    }));
                    Thread.Sleep(1000);
                }
            });
            threadMYSQL.Start();

            // Create new thread for checking and manging Cloud data updating
            threadCloud = new Thread(async () =>
            {
                // The loop waits until the parser is ready and initialization has finished.
                while (!IsClosing)
                {
                    if (ParserConfiguration == null || !FinishedInitialization)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    try
                    {
                        // Blocked prompts keep this background check from opening message boxes. A
                        // full pass sleeps 10 s. Any exception during the pass sleeps 25 s before
                        // the next try, so a failing provider is polled less often.
                        await CheckAndUpdateCloudIntegrity(blockPrompts: true);
                        await UpdateCloudItemsList();
                        SwitchStatusCloud();
                        Thread.Sleep(10000);
                    }
                    catch
                    {
                        Thread.Sleep(25000);
                    }
                }
            });
            threadCloud.Start();
        }

        #endregion

        #region MAMP PRO MySQL data

        /// <summary>
        /// Reads a text file from the all-users DB folder. When the text is not empty, it is run
        /// through Conversions.basicconverttodecMySQL and split on |. The first part becomes
        /// mysqlpass and the second becomes the port, set only when it parses. Empty or missing
        /// text gives a default MAMPPROProcessData.
        /// </summary>
        private MAMPPROProcessData GetMAMPPROProcessMySQLPassword()
        {
            string serializedData = FileManager.LoadTextFromFile(Settings.GetAllUsersDBFolder() + "mydpltdataxcv.tmp");
            MAMPPROProcessData result = new MAMPPROProcessData();
            if (!string.IsNullOrEmpty(serializedData))
            {
                var mamppro = Conversions.basicconverttodecMySQL(serializedData).Split('|');
                result.mysqlpass = mamppro[0];
                int port = 0;
                if (!int.TryParse(mamppro[1], out port))
                {
                    logger.Add2Log("E", "Error in parsing port for MAMP PRO MySQL data.");
                }
                else
                {
                    result.port = port;
                }
            }
            return result;
        }
        #endregion

        #region Application and Window Actions
        /// <summary>
        /// When the web server and MySQL both run and StopWhenMAMPStop is on, the close is
        /// cancelled. The servers are then stopped with StopAllStatusThreads as the completion
        /// callback, which shuts the application down; here the literal 8889 and two nulls take the
        /// place of the data passed in TerminateActiveServers. Otherwise, or on any exception such
        /// as a null webServer, the application shuts down at once.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (webServer.IsRunning() && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()) && data.StopWhenMAMPStop)
                {
                    ShowLoadingIndicatorUI();
                    ProccessStartManager proccessStartManager = new ProccessStartManager(StopAllStatusThreads, data.mysqlport, ParserConfiguration
                        .GetMySQLDataDirFromConf(),8889,null,null);
                    proccessStartManager.StopProcesses(null, webServer);

                    //Cancel close application and waiting until processes are finished
                    e.Cancel = true;
                }
                else
                {
                    StopAllStatusThreads();
                }
            }
            catch (Exception exc)
            {

                logger.Add2Log("E", "Error in closing MAMP application.");
                logger.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(exc));
                logger.Add2Log("E", "Stopping all threads.");

                StopAllStatusThreads();
            }
            // Set after every path so the Apache, MySQL and cloud polling loops exit their next
            // iteration.
            IsClosing = true;
            logger.Add2Log("F", "Closing MAMP application.");
        }

        /// <summary>
        /// Only calls Application.Current.Shutdown on the UI thread and ignores every exception.
        /// The polling threads are ended through IsClosing, not here.
        /// </summary>
        private void StopAllStatusThreads()
        {
            try
            {
                //Shutdown application
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        Application.Current.Shutdown();
                    }
                    catch (Exception)
                    {
                    }
                }));


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the stop when StopWhenMAMPStop is on, then calls Shutdown right away without
        /// waiting for the stop callbacks.
        /// </summary>
        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            if (data.StopWhenMAMPStop)
            {
                TerminateActiveServers();
            }
            Application.Current.Shutdown();
        }

        private void OpenStartPageButton_Click(object sender, RoutedEventArgs e)
        {
            OpenWebStartPage();
        }

        /// <summary>
        /// Opens the modal preferences window with the shared data, the PHP engine, the parser and
        /// callbacks for restart, button state and cloud actions. areServersRunning is true only
        /// when both servers run. stoppingServers lets that window show this window's progress
        /// image. Any exception is shown in a message box.
        /// </summary>
        private void PreferencesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (webServer == null)
                {
                    logger.Add2Log("E", "General exception, WebServer is null! Probably configuration is not valid?");
                    MessageBox.Show("MAMP could not start servers as configuration is not valid. Please check logs for more details and after editing configuration restart MAMP.", "Server start", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                bool areServersRunning = webServer.IsRunning() && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true,ParserConfiguration.GetMySQLDataDirFromConf());
                Preferences pref = new Preferences(data, phpEngine, CheckAndStartApps, ChangeStartButtonEnabledState, areServersRunning, ParserConfiguration, Cloud_Register, Cloud_Register, Cloud_LearnMore, SetCloudStatus, this)
                {
                    Owner = this,
                    stoppingServers = ShowLoadingIndicatorUI
                };
                pref.ShowDialog();

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message,"Unknown Error");
            }
        }


        // Delegate implementation
        // For webstart button and preferenes we need start again without condition
        /// <summary>
        /// Start main apps after port checks and preference saving
        /// </summary>
        protected void PortChecksOK()
        {
            // Reached from CheckAllPorts when the ports are free, or directly from StartApps when
            // both servers already run. The web server is chosen again from data.WebServer so that
            // a preference change takes effect. ProccessStartManager reports back through
            // finishedStartRequest or ApacheStartException.
            logger.Add2Log("I", "Ports ok.");
            logger.Add2Log("I", "Starting all processes.");

            // If we are here we can start processess.
            //Get web server based on selection from settings
            webServer = ChooseWebServer(data.WebServer, ParserConfiguration);
            if (webServer == null)
            {
                logger.Add2Log("E", "WebServer is null on starting processes!");
            }

            MAMPPROProcessData mamppro = GetMAMPPROProcessMySQLPassword();
            ProccessStartManager proccessStartManager = new ProccessStartManager(finishedStartRequest, ApacheStartException, ParserConfiguration.GetMySQLDataDirFromConf(), mamppro.port, mamppro.mysqlpass, Settings.GetAllUsersDBFolder());
            proccessStartManager.StartProcesses(webServer);
        }

        /// <summary>
        /// Request after all servers are started
        /// </summary>
        private void finishedStartRequest()
        {
            logger.Add2Log("I", "Finished starting all processes.");
            if (AppStarted)
            {
                //only when program is first started test start page
                AppStarted = false;
                if (data.OpenStartPageOnMAMPStart)
                {
                    OpenWebStartPage();
                }
            }
            HideLoadingIndicatorUI();
        }

        /// <summary>
        /// Called from the start manager, so the message box and the hiding of the progress image
        /// go through Dispatcher.Invoke to the UI thread.
        /// </summary>
        private void ApacheStartException(Exception exc)
        {
            logger.Add2Log("E", "Starting process failed with Exception.");
            if (exc.Message != null)
            {
                logger.Add2Log("E", "Exception message:" + exc.Message);
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                logger.Add2Log("E", "Error in starting Apache.");
                logger.Add2Log("E", exc.Message);
                MessageBox.Show(exc.Message, Properties.Resources.MAMP_ErrorStart, MessageBoxButton.OK, MessageBoxImage.Warning);
                HideLoadingIndicatorUI();
            }));
        }


        private void OpenWebStartPage()
        {
            if (this.webServer == null)
            {
                return;
            }

            string port = ":" + this.webServer.GetPort().ToString();

            string address = data.StartPageForMAMP;
            //Check String
            if (!address.StartsWith("/"))
            {
                address = "/" + address;
            }

            string url = "http://localhost" + port + address;
            url = Settings.StartPageUpdateUrl(url);
            SimpleLogger.Add2LogDirectly("Opening start address on clicking WebStart: " + url);
            OpenDocumentOnSystem(url);
        }

        /// <summary>
        /// Opens a web page for the current language code. A failure, such as no default browser,
        /// is only logged.
        /// </summary>
        private void MoreInfoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                this.OpenDocumentOnSystemWithException("http://www.vendor.example/" + Settings.GetCurrentLanguageCodeGetDefault() + "/");
            }
            catch (Exception)
            {
                logger.Add2Log("E", "There was an error opening vendor.example site, maybe browser is not set? ");
            }

        }

        /// <summary>
        /// The three MySQL tool items differ only in the command passed to the same modal window.
        /// </summary>
        private void MenuItem_Click_MySQLVerify(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow mysqlcheckCommandWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.verify, data);
            mysqlcheckCommandWindow.ShowDialog();
        }

        private void MenuItem_Click_MySQLRepair(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow mysqlcheckCommandWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.repair, data);
            mysqlcheckCommandWindow.ShowDialog();
        }

        private void MenuItem_Click_MySQLUpgrade(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow mysqlcheckCommandWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.update, data);
            mysqlcheckCommandWindow.ShowDialog();
        }

        /// <summary>
        /// Manual trigger for the same path rewrite that start-up runs after detecting a moved
        /// install.
        /// </summary>
        private void ConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            ReconfigureConfPaths(false);
        }

        /// <summary>
        /// Rewrites the Apache, PHP, MySQL, alias, Python and Perl paths from the current base
        /// path, then persists them with one SaveChanges call at the end. It shows progress while
        /// running. It needs ParserConfiguration to be set, and it runs on the worker thread at
        /// start-up and on the UI thread from the menu.
        /// </summary>
        private void ReconfigureConfPaths(bool IsDynamic)
        {
            ShowLoadingIndicatorUI();
            string mampPath = Settings.GetBaseMampPath();
            Parser parser = this.ParserConfiguration;

            SimpleLogger.Add2LogDirectly("apache section reconfig!");
            parser.writeDocumentRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "htdocs"));
            parser.WriteServerRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\bin\\apache"));
            // With min 7.4.1 and max 8.2.0, a configured 8.2.0 is written back along with its ini
            // dir and extra libraries, while a configured 8.0.3 is replaced by GetCheckedPhpMax.
            if (parser.GetPHPversion() == parser.GetPhpMin() || parser.GetPHPversion() == parser.GetPhpMax())
            {
                parser.writePHPVersion(parser.GetPHPversion());
                parser.writePHPIniDir(parser.GetPHPversion());
                parser.writeAdditionalLibrariesToPHP(parser.GetPHPversion());
            }
            else
            {
                logger.Add2Log("<I>", "Set php version to current php max version:" + parser.GetCheckedPhpMax());
                parser.writePHPVersion(parser.GetCheckedPhpMax());
                parser.writePHPIniDir(parser.GetCheckedPhpMax());
                parser.writeAdditionalLibrariesToPHP(parser.GetCheckedPhpMax());
            }

            parser.WriteErrorLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\logs\\apache_error.log"));
            parser.WriteCustomLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "logs\\access.log"));

            SimpleLogger.Add2LogDirectly("PHP section reconfig!");
            parser.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "php_error.log"));

            string phpversion = parser.GetPHPversion();
            SimpleLogger.Add2LogDirectly("phpversion from config:" + phpversion);
            // Checked again after the rewrite above. When the version folder is missing, GetPhpMax
            // is used for the extension dir, and the version, ini dir and libraries are written a
            // second time.
            if (!parser.DoesPHPVersionSetInConfigExists())
            {
                phpversion = parser.GetPhpMax();
                SimpleLogger.Add2LogDirectly("phpversion does not exist, using version :" + phpversion);
                parser.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpversion + "\\ext\\"));

                parser.WritePHPSessionSavePathToConf((mampPath + "bin\\php\\sessions\\"));

                parser.writePHPVersion(phpversion);
                parser.writePHPIniDir(phpversion);
                parser.writeAdditionalLibrariesToPHP(phpversion);

            }
            else
            {
                parser.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpversion + "\\ext\\"));

                parser.WritePHPSessionSavePathToConf((mampPath + "bin\\php\\sessions\\"));


            }

            SimpleLogger.Add2LogDirectly("MySQL section reconfig!");
            parser.WriteMySQLLogErrorToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "mysql_error_log.err"));
            parser.WriteMySQLBaseDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\mysql\\"));

            parser.WriteMySQLDataDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "db\\mysql\\"));

            SimpleLogger.Add2LogDirectly("Aliases section reconfig!");
            parser.WriteMAMPAliasToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/MAMP/"));
            parser.WritePHPMyAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpMyAdmin/"), 0);
            parser.WritePHPMyAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpMyAdmin5/"), 5);

            parser.WriteSQLiteManagerPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/SQLiteManager/"));
            parser.WritephpLiteAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpLiteAdmin/"));


            SimpleLogger.Add2LogDirectly("phpmyadmin section reconfig!");
            parser.writePythonHomePath();
            parser.writePythonLibPath();
            parser.writePythonDllPath();
            parser.writePearlDllPath();

            SimpleLogger.Add2LogDirectly("python section reconfig!");

            // The MySQL port from the config is copied into both phpMyAdmin configs, selected by 0
            // and 5, so both tools reach the server on the same port.
            string portmysql = parser.GetMySQLPortFromConf();
            if (data == null)
            {
                SimpleLogger.Add2LogDirectly("data is null!!!");
            }

            SimpleLogger.Add2LogDirectly("portmysql!" + portmysql);
            parser.WritemySQLPortToPhpMyAdminConf(portmysql, 0);
            parser.WritemySQLPortToPhpMyAdminConf(portmysql, 5);

            parser.SaveChanges();

            HideLoadingIndicatorUI();
        }

        /// <summary>
        /// Pre-Vista variant. It switches to GetPhpMax and rewrites only the PHP-dependent entries,
        /// the phpMyAdmin ports and the Python and Perl paths, then saves. Here the error log file
        /// is named phperror.log, whereas ReconfigureConfPaths uses php_error.log.
        /// </summary>
        private void ReconfigurePhpVersion()
        {
            ShowLoadingIndicatorUI();
            string mampPath = Settings.GetBaseMampPath();
            Parser parser = this.ParserConfiguration;

            parser.writePHPVersion(parser.GetPhpMax());
            parser.writePHPIniDir(parser.GetPhpMax());
            parser.writeAdditionalLibrariesToPHP(parser.GetPhpMax());
            logger.Add2Log("I", "Saved php max version to config file.");

            parser.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "phperror.log"));
            string phpversion = parser.GetPhpMax();

            parser.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpversion + "\\ext\\"));
            parser.WritePHPSessionSavePathToConf((mampPath + "bin\\php\\sessions\\"));
            string portmysql = parser.GetMySQLPortFromConf();
            parser.WritemySQLPortToPhpMyAdminConf(portmysql, 0);
            parser.WritemySQLPortToPhpMyAdminConf(portmysql, 5);

            parser.writePythonHomePath();
            parser.writePythonLibPath();
            parser.writePythonDllPath();
            parser.writePearlDllPath();

            parser.SaveChanges();

            HideLoadingIndicatorUI();
        }

        /// <summary>
        /// Copies every property that AutoMapper maps from initData onto the existing data object
        /// instead of replacing it. The window's DataContext and its bindings therefore keep
        /// pointing at the same instance. The mapper configuration is rebuilt on each call.
        /// </summary>
        private void ReInitMAMPDataSettings(MAMPSettings initData)
        {
            //First we must init mapper configuration with static data
            var mapperConf = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<MAMPSettings, MAMPSettings>();
            });

            // mapper configuration instance create mapper
            var mapper = mapperConf.CreateMapper();

            //copy menu initilization data to form data
            mapper.Map(initData, data);
        }

        /// <summary>
        /// Start apps on btnStart button clicked and when StartWhenMAMPStart is set to True
        /// </summary>
        protected void StartApps()
        {
            try
            {

                // Creates the parser on a pool task if it is missing, then decides in a
                // continuation on the current synchronization context; without one,
                // FromCurrentSynchronizationContext throws and startFailed runs. An active service
                // only hides progress, and so does a web server plus a mysqld running on the
                // all-users DB folder. Both servers running on the configured data folder go
                // straight to PortChecksOK. Anything else runs the port check for the chosen web
                // server.
                ChangeStartButtonEnabledState(0);
                this.StoppingProcesses = false;
                // The port is captured now, so the later port check uses the value from the moment
                // the start was requested.
                int mysql = data.mysqlport;
                Task.Factory.StartNew(
                    () =>
                    {
                        if (ParserConfiguration == null)
                        {
                            ParserConfiguration = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath);
                        }
                    }).ContinueWith(continuation =>
                    {
                        if (continuation.Exception == null)
                        {
                            if (ServiceHelper.IsServiceActive(Constants.apacheservicename) || ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                            {
                                HideLoadingIndicatorUI();
                            }
                            else
                            {
                                //If they are started do not start them again.
                                if ((webServer != null && webServer.IsRunning()) && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()))
                                {
                                    HideLoadingIndicatorUI();
                                }
                                else if ((webServer != null && webServer.IsRunning()) && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
                                {
                                    logger.Add2Log("I", "WebServer and mysql are active.");
                                    //if webserver and mysql are active than ports are free, we can go on to starting
                                    if (portCheckOKHandler != null)
                                    {
                                        portCheckOKHandler();
                                    }
                                }
                                else
                                {
                                    logger.Add2Log("I", "WebServer or mysql are not active, checking ports.");
                                    //get new to be used web server check only running, no stopped ones
                                    IWebServer wserver = ChooseWebServer(data.WebServer, ParserConfiguration);
                                    CheckAllPorts ports = new CheckAllPorts(portCheckOKHandler, portCheckFailedHandler, wserver.GetPort(), mysql, wserver.GetName());
                                    ports.StartBasicCheckingPorts();
                                }
                            }
                        }
                        else
                        {
                            logger.Add2Log("E", "Exception in start apps.");

                            if (continuation.Exception.Message != null)
                            {
                                logger.Add2Log("E", "Exception on start apps:" + continuation.Exception.Message);
                            }
                            if (startFailed != null)
                            {
                                startFailed();
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception e)
            {
                logger.Add2Log("E", "Exception in start apps.");
                if (e.Message != null)
                {
                    logger.Add2Log("E", "Exception on start apps:" + e.Message);
                }
                if (startFailed != null)
                {
                    startFailed();
                }
            }

        }

        //Enable start button async.
        private void ChangeStartButtonEnabledState(int type)
        {
            //disable button
            Dispatcher.Invoke(new Action(() =>
            {
                // State 0 waits for both servers running, state 1 for both stopped, and any other
                // value for nothing. A watcher polls every 300 ms. The button is enabled again
                // when the state is reached or, at the latest, when the 10 s wait ends and the
                // outer task completes. State 0 finishes at once when the parser is missing, and
                // state 1 needs a non-null webServer to match.
                lblStartButton.IsEnabled = false;
            }));

            Task.Factory.StartNew(() =>
            {
                //timeout cancelation token
                CancellationTokenSource cts = new CancellationTokenSource();

                CancellationToken token = cts.Token;

                //update button after valid start / stop
                Task waitForState = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (type == 0)
                        {
                            //start
                            if (ParserConfiguration == null)
                            {
                                return;
                            }
                            if (webServer != null && webServer.IsRunning() && ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf()))
                            {
                                return;
                            }
                        }
                        else if (type == 1)
                        {
                            //stop
                            if (webServer != null && !webServer.IsRunning() && !ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf()))
                            {
                                return;
                            }
                        }
                        Thread.Sleep(300);
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }).ContinueWith((obj) =>
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            lblStartButton.IsEnabled = true;
                        }));

                    }, token);
                //if 10 seconds elapsed, maybe error in start.
                waitForState.Wait(10000);
                // Cancelling ends the watcher loop at its next 300 ms check. Because the inner
                // continuation was registered with the same token, that continuation is cancelled
                // too, and the outer continuation re-enables the button either way.
                if (!waitForState.IsCompleted)
                {
                    cts.Cancel();
                }
            }).ContinueWith(t =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    lblStartButton.IsEnabled = true;
                }));
            });
        }
        #endregion

        #region Helps
        /// <summary>
        /// Opens the local help page found under the base path in the language folder from
        /// GetCurrentLanguageCodeOnlyAvailable, in an 800 by 400 browser window.
        /// </summary>
        private void Menu_MAMPHelpClick(object sender, RoutedEventArgs e)
        {
            String PageLang = Settings.GetCurrentLanguageCodeOnlyAvailable();


            WebBrowserWindow wbrowser = new WebBrowserWindow(Properties.Resources.Menu_Help, Settings.GetBaseMampPath() + PageLang + "\\MAMP Help\\index.html", 800, 400);
            wbrowser.Show();
        }
        #endregion

        #region Check for MAMP PRO services Methods
        /// <summary>
        /// Builds a result from the two service checks: A for the Apache service and M for the
        /// MySQL service. Both active gives AM, and none gives an empty string.
        /// </summary>
        private void workerCheckMAMPProServices_DoWork(object sender, DoWorkEventArgs e)
        {
            string resultServices = string.Empty;
            if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
            {
                resultServices += "A";
            }
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                resultServices += "M";
            }
            e.Result = resultServices;
        }

        /// <summary>
        /// Runs on the UI thread. An empty or null result only logs. Otherwise the letters become a
        /// description, for example AM turns into both servers, and a warning asks the user to stop
        /// those services before using these servers.
        /// </summary>
        private void workerCheckMAMPProServices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string result = (string)e.Result;
            string serverResult = string.Empty;
            if (result == string.Empty || result == null)
            {
                logger.Add2Log("I", "MAMP checked MAMPPRO services are not active.");
            }
            else
            {
                if (result.Contains("A") && result.Contains("M"))
                {
                    serverResult = "Web Server service and MySQL";
                }
                else if (result.Contains("A"))
                {
                    serverResult = "Web Server service";
                }
                else if (result.Contains("M"))
                {
                    serverResult = "MySQL";
                }
                logger.Add2Log("E", "MAMP checked MAMPPRO service are active! Servers: " + serverResult + " " + result);
                MessageBox.Show("MAMP has detected that MAMPPRO services (" + serverResult + ") are active. Please exit MAMP and use MAMPPRO to stop services before using MAMP servers.", "MAMPPRO services active", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region Application Event log listening
        /// <summary>
        /// Start logging events on MAMP PRO services.
        /// </summary>
        private void StartLoggingEvents()
        {
            // Listens to the Application event log. EntryWritten fires only once
            // EnableRaisingEvents is true, and the caller catches any failure here.
            eventLog = new EventLog(Constants.eventLog_Application);
            if (eventLog == null)
            {
                logger.Add2Log("E", "Could not log events.");
                return;
            }
            logger.Add2Log("I", "Started logging events form Windows Application events generated  by MAMP PRO servers.");
            eventLog.EntryWritten += OnEntryWritten;
            eventLog.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Raised for every new Application entry. Only entries whose lowercased source equals the
        /// MySQL app constant or the Apache service constant are copied into the log as a block of
        /// fields.
        /// </summary>
        private void OnEntryWritten(object sender, EntryWrittenEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (e.Entry.Source.ToLower() == Constants.mysql_app || e.Entry.Source.ToLower() == Constants.eventLog_apacheservice)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(string.Empty);
                builder.AppendLine("******************New event received******************");
                builder.AppendLine("Message:" + e.Entry.Message);
                builder.AppendLine("MachineName:" + e.Entry.MachineName);
                builder.AppendLine("Source:" + e.Entry.Source);
                builder.AppendLine("Category:" + e.Entry.Category);
                builder.AppendLine("EntryType:" + Convert.ToString(e.Entry.EntryType));
                builder.AppendLine("EventID:" + e.Entry.EventID.ToString());
                builder.AppendLine("UserName:" + e.Entry.UserName);
                builder.AppendLine("TimeGenerated:" + e.Entry.TimeGenerated.ToShortTimeString());
                logger.Add2Log("I", builder.ToString());
            }
        }
        #endregion

        #region Check Visual C++ Runtimes runtimes
        /// <summary>
        /// Check VC runtimes 2010, 2012 and 2015
        /// </summary>
        private void CheckVisualCPPRuntimes()
        {
            // The runtime check runs on a pool task, and the reporting continuation on the UI
            // thread. VC++ 2012 and 2015 are reported and tested only on Vista or newer. A failed
            // result opens one error box per missing runtime, up to three in a row.
            logger.Add2Log("I", "Starting checking VC rutime versions.");
            Task<CheckVisualCppRuntimes>.Factory.StartNew(() =>
            {
                OSDetails os = SytemInformation.GetOSDetails();
                CheckVisualCppRuntimes check = new CheckVisualCppRuntimes(Settings.GetBaseMampPath(), os.VistaOrNewer);
                if (check.CheckIfAllRuntimesAreOk())
                {
                    logger.Add2Log("I", "Executed checking VC versions was success.");
                    logger.Add2Log("I", "VC2010 runtime:" + check.IsVC2010.ToString());
                    if (os.VistaOrNewer)
                    {
                        logger.Add2Log("I", "VC2012 runtime:" + check.IsVC2012.ToString());
                        logger.Add2Log("I", "VC2015 runtime:" + check.IsVC2015.ToString());
                    }
                }
                else
                {
                    logger.Add2Log("E", "Checking VC versions was not success.");
                }
                return check;

            }).ContinueWith((continuation) =>
            {
                //logging and error if failed
                if (continuation.Exception != null)
                {
                    logger.Add2Log("E", "VC runtimes tests failed with Exception from main class.");
                    return;
                }
                if (continuation.Result == null)
                {
                    logger.Add2Log("E", "VC runtimes tests produced null as result.");
                    return;
                }
                CheckVisualCppRuntimes result = continuation.Result;
                if (result.IsSuccess)
                {
                    logger.Add2Log("I", "VC runtimes tests were ok.");
                    return;
                }
                //logging and error if failed
                logger.Add2Log("E", "VC runtimes tests failed.");
                string msg = "System has detected corrupted VC version:";
                string msg2 = " Please exit application, reinstall VC runtime and run again.";
                if (!result.IsVC2010)
                {
                    //show error
                    MessageBox.Show(msg + " VC++ 2010." + msg2, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);

                }
                //if OS is Vista or newer, check for 2012 and 2015
                if (result.IsVistaOrNewer)
                {
                    if (!result.IsVC2012)
                    {
                        //show error
                        MessageBox.Show(msg + " VC++ 2012." + msg2, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                    if (!result.IsVC2015)
                    {
                        //show error
                        MessageBox.Show(msg + " VC++ 2015." + msg2, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region Link Actions
        /// <summary>
        /// Default banner actions. ShowBanner replaces them with the language-specific actions once
        /// banner metadata arrives.
        /// </summary>
        string actionUpper = Constants.TourWindowTourMAMPPro;
        string actionLower = @"https://www.youtube.com/user/vendorchannel/";
        /// <summary>
        /// The tour constant opens the tour window. Any other value is opened only when IsWebLink
        /// accepts it and is logged otherwise; DownButton_Click follows the same rule for the lower
        /// action.
        /// </summary>
        private void UpperButton_Click(object sender, RoutedEventArgs e)
        {
            if (actionUpper == Constants.TourWindowTourMAMPPro)
            {
                TourWindow tourWindow = new TourWindow();
                tourWindow.ShowDialog();
            }
            else if (IsWebLink(actionUpper))
            { 
                OpenDocumentOnSystem(actionUpper);
            }
            else
            {
                logger.Add2Log("E", "Banner action is not a web link: " + actionUpper);
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (actionLower == Constants.TourWindowTourMAMPPro)
            {
                TourWindow tourWindow = new TourWindow();
                tourWindow.ShowDialog();
            }
            else if (IsWebLink(actionLower))
            {
                OpenDocumentOnSystem(actionLower);
            }
            else
            {
                logger.Add2Log("E", "Banner action is not a web link: " + actionLower);
            }
        }

        /// <summary>
        /// Accepts only absolute http or https URIs. An https address passes, while an ftp address
        /// or a relative path such as docs/page fails.
        /// </summary>
        private static bool IsWebLink(string link)
        {
            return Uri.TryCreate(link, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        #endregion

        #region Cloud Methods

        /// <summary>
        /// Resets to the inactive look first, then applies the first matching state. No internet
        /// wins over everything. An active cloud with a bought or unexpired license shows as on. An
        /// unbought expired license shows the expired image. Connected but inactive and unexpired
        /// stays inactive.
        /// </summary>
        private void SwitchStatusCloud()
        {
            if (data == null)
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                Action showActive = () =>
                {
                    xmlCloudOn.Visibility = Visibility.Visible;
                    xmlCloudOff.Visibility = Visibility.Collapsed;
                    xmlCloudExpired.Visibility = Visibility.Collapsed;
                    lblCloudState.Text = "";
                };
                Action showInactive = () =>
                {
                    xmlCloudOn.Visibility = Visibility.Collapsed;
                    xmlCloudOff.Visibility = Visibility.Visible;
                    xmlCloudExpired.Visibility = Visibility.Collapsed;
                    lblCloudState.Text = "";
                };
                Action showExpired = () =>
                {
                    xmlCloudOn.Visibility = Visibility.Collapsed;
                    xmlCloudOff.Visibility = Visibility.Collapsed;
                    xmlCloudExpired.Visibility = Visibility.Visible;
                    lblCloudState.Text = Properties.Resources.Cloud_DemoExpired + " - ";
                };
                Action showNoInternet = () =>
                {
                    xmlCloudOn.Visibility = Visibility.Collapsed;
                    xmlCloudOff.Visibility = Visibility.Visible;
                    xmlCloudExpired.Visibility = Visibility.Collapsed;
                    lblCloudState.Text = Properties.Resources.Cloud_NoInternet + " - ";
                };

                showInactive();
                if (!data.IsInternetConnected)
                {
                    showNoInternet();
                }
                else if (data.IsCloudActive && (data.IsCloudBought || !data.IsCloudExpired))
                {
                    showActive();
                }
                else if (!data.IsCloudBought && data.IsCloudExpired)
                {
                    showExpired();
                }
            }));
        }

        /// <summary>
        /// Returns early without a provider or when the integrity check fails, which also covers no
        /// internet. Unless items are given, it lists the remote root recursively and keeps only
        /// the remote file names. data.CloudItems is replaced, with the change notice raised by
        /// hand, only when the count differs: 2 names before and 3 after update it, but 3 before
        /// and 3 different ones after leave it. Exceptions are ignored.
        /// </summary>
        public async Task UpdateCloudItemsList(List<CloudItem> items = null)
        {
            if (CloudController.Provider == null || !await CheckAndUpdateCloudIntegrity(true))
            {
                return;
            }

            try
            {
                int lastCount = data.CloudItems.Length;
                List<string> names = new List<string>();
                List<CloudItem> cloudItems = items ?? await CloudController.Provider.ListFiles("/", true);
                foreach (CloudItem item in cloudItems)
                {
                    names.Add(CloudProviderExtensions.GetRemoteFilename(item.Path));
                }
                if (lastCount != names.Count)
                {
                    data.CloudItems = names.ToArray();
                    data.RaisePropertyChanged("CloudItems");
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetCloudCancelButtonEnabled(bool enabled = false)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                Cloud_Cancel_Button.IsEnabled = enabled;
            }));
        }

        public void SetCloudLayerVisibility(bool visible = false)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                CloudPleaseWaitLayer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        public void SetCloudLayerMessage(string message = null)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                tbMessagesCloudLayer.Text = message ?? "Processing...";
            }));
        }

        /// <summary>
        /// Null, or a value outside 0 to 100 such as 150, switches the bar to indeterminate. A
        /// value of 42.5 shows as 42.5 out of 100.
        /// </summary>
        private void SetCloudProgress(decimal? percent = null)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (!percent.HasValue || percent.Value < 0 || percent.Value > 100)
                {
                    progressCloudOperations.IsIndeterminate = true;
                    return;
                }
                progressCloudOperations.IsIndeterminate = false;
                progressCloudOperations.Minimum = 0;
                progressCloudOperations.Maximum = 100;
                progressCloudOperations.Value = Math.Clamp((double)percent.Value, 0, 100);
            }));
        }

        /// <summary>
        /// Shows the serial dialog modally, then rereads the license state without prompts and
        /// returns whether the license is now bought.
        /// </summary>
        private async Task<bool> PromptCloudSerial()
        {
            Window serialWindow = new EnterSerialCloud(data);
            serialWindow.Owner = this;
            serialWindow.ShowDialog();
            await CheckAndUpdateCloudIntegrity(true);
            return data.IsCloudBought;
        }

        /// <summary>
        /// Gate for the cloud actions. Without internet it clears the active and connected flags,
        /// cancels operations, stops polling and returns false. Otherwise it maps the license state
        /// from StartOperation onto data. A registered license or an active trial returns true. An
        /// expired license deactivates and returns false. An available trial returns true only if
        /// the user accepts it and it starts. Any other state returns false without touching data.
        /// blockPrompts suppresses the message boxes.
        /// </summary>
        private async Task<bool> CheckAndUpdateCloudIntegrity(bool blockPrompts = false)
        {
            if (!await HasInternetConnection())
            {
                if (!blockPrompts)
                {
                    MessageBox.Show(Properties.Resources.MAMP_Cloud_NoInternet, "MAMP Cloud", MessageBoxButton.OK);
                }
                data.IsCloudActive = false;
                data.IsInternetConnected = false;
                SwitchStatusCloud();
                await CloudController.CancelOperations();
                await CloudController.PollingSession.Stop();
                return false;
            }

            data.IsInternetConnected = true;
            MAMPLib.Utility.ZendUnitTestTypes cloudState = MAMPLib.Utility.CloudTypeOperation.StartOperation();
            bool result = false;
            switch (cloudState)
            {
                case MAMPLib.Utility.ZendUnitTestTypes.TrialAvailable:
                    data.IsCloudActive = false;
                    data.IsCloudBought = false;
                    data.IsCloudExpired = false;
                    data.IsCloudTrialAvailable = true;
                    if (!blockPrompts)
                    {
                        if (MessageBox.Show(Properties.Resources.MAMP_Cloud_Trial, "MAMP Cloud", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
                            && MAMPLib.Utility.CloudTypeOperation.StartTrialCloud())
                        {
                            data.CloudDaysLeft = MAMPLib.Utility.CloudTypeOperation.DaysTrialLeft;
                            // ignoreCheck is false, so SetCloudStatus runs this check once more
                            // before connecting.
                            await SetCloudStatus(true, false);
                            result = true;
                        }
                    }
                    break;
                case MAMPLib.Utility.ZendUnitTestTypes.Registered:
                    data.IsCloudBought = true;
                    data.IsCloudExpired = false;
                    result = true;
                    break;
                case MAMPLib.Utility.ZendUnitTestTypes.TrialActive:
                    data.IsCloudBought = false;
                    data.IsCloudExpired = false;
                    data.IsCloudTrialAvailable = false;
                    data.CloudDaysLeft = MAMPLib.Utility.CloudTypeOperation.DaysTrialLeft;
                    result = true;
                    break;
                case MAMPLib.Utility.ZendUnitTestTypes.Expired:
                    data.IsCloudActive = false;
                    data.IsCloudBought = false;
                    data.IsCloudExpired = true;
                    data.IsCloudTrialAvailable = false;
                    if (!expiredPromptShown && !blockPrompts)
                    {
                        expiredPromptShown = true;
                        MessageBox.Show(Properties.Resources.MAMP_Cloud_Expired, "MAMP Cloud", MessageBoxButton.OK);
                        expiredPromptShown = false;
                    }
                    result = false;
                    break;
            }

            SwitchStatusCloud();
            return result;
        }

        /// <summary>
        /// Subscribes this window to the auth events of CloudController.Provider and to the file
        /// updates of its polling session. An auth cancel only clears IsCloudActive. SetCloudStatus
        /// removes the three named handlers before a provider is replaced.
        /// </summary>
        private void HandleCloudProviderChanged(IMAMPCloudProvider provider = null)
        {
            if (provider == null)
            {
                provider = CloudController.Provider;
            }
            CloudController.Provider.OnAuthCompleted += Provider_OnAuthCompleted;
            CloudController.PollingSession.OnFilesUpdated += Provider_OnFilesUpdated;
            CloudController.Provider.OnAuthFailed += Provider_OnAuthFailed;
            CloudController.Provider.OnAuthCancelled += ex =>
            {
                data.IsCloudActive = false;
            };
        }

        /// <summary>
        /// Unless ignoreCheck is set, the license check runs first and can end the call with false.
        /// Turning on runs in a task that creates a Dropbox provider when none exists. It marks the
        /// cloud active once logged in or authenticated, and otherwise turns the cloud off again;
        /// an exception there is logged and shown. Turning off stops polling, cancels operations,
        /// disconnects, detaches the handlers and creates a fresh provider of the same type, then
        /// clears IsCloudActive. The result is true whenever the check passed.
        /// </summary>
        public async Task<bool> SetCloudStatus(bool activate = true, bool ignoreCheck = false)
        {
            if (!ignoreCheck && !await CheckAndUpdateCloudIntegrity(false))
            {
                return false;
            }

            if (activate)
            {
                logger.Add2Log("I", "Turning On Cloud.");
                Exception lastError = null;
                // The blocking Wait and Result calls inside run on a pool thread, so the UI thread
                // is not held while the provider logs in.
                Task turnOnTask = new Task(async () =>
                {
                    try
                    {
                        if (CloudController.Provider == null)
                        {
                            CloudController.SetProvider(CloudProvider.Dropbox).Wait();
                        }
                        if (CloudController.Provider.IsLoggedIn().Result || CloudController.Provider.Auth().Result)
                        {
                            data.IsCloudActive = true;
                            await CheckAndUpdateCloudIntegrity(true);
                            return;
                        }
                        SetCloudStatus(false, true).Wait();
                    }
                    catch (Exception exc)
                    {
                        lastError = exc;
                    }
                });
                turnOnTask.Start();
                await turnOnTask;

                if (lastError != null)
                {
                    logger.Add2Log("I", "Cloud Failed to Start: \n" + lastError);
                    MessageBox.Show("Failed to start Cloud, see the Log for more information.", "MAMP Cloud", MessageBoxButton.OK);
                }
                else
                {
                    logger.Add2Log("I", "Cloud Started.");
                }
            }
            else
            {
                logger.Add2Log("I", "Turning Off Cloud.");
                if (CloudController.Provider != null)
                {
                    await CloudController.PollingSession.Stop();
                    logger.Add2Log("I", "Turning Off Cloud.");
                    await CloudController.CancelOperations();
                    logger.Add2Log("I", "All Cloud Operations Cancelled.");
                    await CloudController.Provider.Disconnect();
                    logger.Add2Log("I", "Cloud Disconnected.");
                    CloudController.Provider.OnAuthCompleted -= Provider_OnAuthCompleted;
                    CloudController.PollingSession.OnFilesUpdated -= Provider_OnFilesUpdated;
                    CloudController.Provider.OnAuthFailed -= Provider_OnAuthFailed;
                    // A new provider is left for the next turn-on; HandleCloudProviderChanged gives it
                    // its handlers.
                    await CloudController.SetProvider(CloudController.Provider.Type);
                }
                data.IsCloudActive = false;
                SwitchStatusCloud();
            }
            return true;
        }

        /// <summary>
        /// Needs a passing license check and an active cloud. It shows the wait layer, prepares the
        /// pack directory from data and the database named in CloudDatabase (none when empty),
        /// pauses polling and uploads a zip under LocalhostCloudName. On success the polling
        /// session is reset and the pack folder deleted. On failure the error is shown, and a
        /// locked file gets its own message. Past the setup step, polling resumes, the layer closes
        /// and the list refreshes on every path.
        /// </summary>
        public async Task UploadHost()
        {
            if (!await CheckAndUpdateCloudIntegrity(false) || !data.IsCloudActive)
            {
                return;
            }

            SetCloudCancelButtonEnabled(false);
            SetCloudProgress(null);
            SetCloudLayerVisibility(true);
            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Archiving);
            logger.Add2Log("I", "Upload Started.");

            string database = "";
            if (!string.IsNullOrEmpty(data.CloudDatabase))
            {
                database = data.CloudDatabase;
            }

            if (await CloudController.SetupPackDirectoryForUpload(data, database, message => SetCloudLayerMessage(message)))
            {
                await CloudController.PollingSession.Pause();
                logger.Add2Log("I", "Directory has been prepared for Upload.");
                SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Archiving);

                IMAMPUploadSession uploadSession = CloudController.Provider.CreateUploadSession();
                uploadSession.OnUploadProgressed += (session, p) => SetCloudProgress(p);

                // With encryption off, a set key still gives null, so the upload is plain. With
                // encryption on but an empty key, the result is also null.
                string encryptionKey = string.IsNullOrEmpty(data.CloudEncryptionKey) || !data.IsCloudEncrypted ? null : data.CloudEncryptionKey;
                Exception uploadError = await MAMPCloudZipperExtensions.ZippedUpload(uploadSession, CloudController.HostPackFolderPath, Constants.LocalhostCloudName, encryptionKey, () =>
                {
                    SetCloudProgress(0);
                    SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Uploading);
                    SetCloudCancelButtonEnabled(true);
                });

                if (uploadError != null)
                {
                    if (uploadError is UnauthorizedAccessException)
                    {
                        MessageBox.Show(Properties.Resources.Error_FileLocked, Properties.Resources.Error);
                    }
                    else
                    {
                        MessageBox.Show(uploadError.Message, Properties.Resources.Error, MessageBoxButton.OK);
                    }
                }
                else
                {
                    logger.Add2Log("I", "Archive Uploaded.");
                    SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Cleanup);
                    await CloudController.PollingSession.Reset();
                    FileManager.DeleteDirectory(CloudController.HostPackFolderPath);
                    logger.Add2Log("I", "Pack Directory deleted.");
                    SetCloudCancelButtonEnabled(false);
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.Unknown_Error, Properties.Resources.Error, MessageBoxButton.OK);
            }

            SetCloudProgress(100);
            await CloudController.PollingSession.Resume();
            SetCloudLayerVisibility(false);
            await UpdateCloudItemsList();
        }

        /// <summary>
        /// Needs a passing license check and an active cloud. It picks the encrypted or plain
        /// archive name from IsCloudEncrypted, builds the local pack folder, returns quietly when
        /// the remote file is missing, clears old temp files, then downloads and unzips into the
        /// pack folder. Unless the download was cancelled, a pool task imports the databases and
        /// the web server choice, backs up a non-empty document root, replaces the document root
        /// and restarts the servers when the web server changed. The pack folder is deleted at the
        /// end.
        /// </summary>
        public async Task DownloadHost()
        {
            if (!await CheckAndUpdateCloudIntegrity(false) || !data.IsCloudActive)
            {
                return;
            }

            SetCloudCancelButtonEnabled(false);
            IMAMPCloudProvider provider = CloudController.Provider;
            SetCloudLayerVisibility(true);
            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Checking);
            SetCloudProgress(null);
            logger.Add2Log("I", "Checking if Archive Exists remotely...");

            string remoteFile = "/" + (data.IsCloudEncrypted ? Constants.LocalhostCloudEncryptedName : Constants.LocalhostCloudName);
            string outputFolder = Settings.GetCurrentUserMAMPFreeCloudPackFolder();
            // Both trailing separators are ensured so that the file names below can be appended
            // directly. A base of D:\pack gives D:\pack\ followed by the archive folder and
            // another backslash.
            if (!outputFolder.EndsWith("\\"))
            {
                outputFolder += "\\";
            }
            outputFolder += Constants.MAMPCloudArchiveFolder;
            if (!outputFolder.EndsWith("\\"))
            {
                outputFolder += "\\";
            }

            string settingsFile = outputFolder + Constants.CloudSettingsFile;
            string versionFile = outputFolder + Constants.CloudVersionFile;
            string documentRootArchive = outputFolder + Constants.CloudDocumentRootZipFile;
            string databaseArchive = outputFolder + Constants.CloudDatabasesZipFile;
            Exception downloadError = null;

            await UpdateCloudItemsList();
            // A missing archive ends the call without a message; the list refresh above has
            // already run.
            if (!await provider.FileExistRemote(remoteFile))
            {
                SetCloudLayerVisibility(false);
                return;
            }

            logger.Add2Log("I", "Archive Exists remotely.");
            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_DeletingTemp);
            CloudController.ClearTempFiles();
            // The four extracted files are deleted before the folder is recreated, so files from
            // an earlier download cannot be imported again. A failure while recreating the folder
            // is ignored.
            foreach (string tempFile in new[] { settingsFile, versionFile, documentRootArchive, databaseArchive })
            {
                if (FileManager.FileExists(tempFile))
                {
                    FileManager.DeleteFile(tempFile);
                }
            }
            if (!Directory.Exists(data.DocumentRoot))
            {
                Directory.CreateDirectory(data.DocumentRoot);
            }
            if (Directory.Exists(outputFolder))
            {
                try
                {
                    Directory.Delete(outputFolder, true);
                    Directory.CreateDirectory(outputFolder);
                }
                catch
                {
                }
            }
            logger.Add2Log("I", "Deleted Temp Files.");

            SetCloudProgress(0);
            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Downloading);
            IMAMPDownloadSession downloadSession = CloudController.Provider.CreateDownloadSession();
            // At 100 the transfer is done but unpacking follows, so cancel is disabled and the bar
            // turns indeterminate.
            downloadSession.OnDownloadProgressed += (session, p) =>
            {
                SetCloudProgress(p);
                if (p == 100)
                {
                    SetCloudCancelButtonEnabled(false);
                    SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Unpacking);
                    SetCloudProgress(null);
                }
            };
            downloadSession.OnDownloadFailed += (session, error) =>
            {
                logger.Add2Log("E", error.ToString());
                Window errorWindow = new MessageBoxIconOkCancel(true, "See the log for more information.", string.Empty, "Unknown Download Error");
                errorWindow.Owner = this;
                errorWindow.ShowDialog();
            };
            SetCloudCancelButtonEnabled(true);

            string encryptionKey = string.IsNullOrEmpty(data.CloudEncryptionKey) || !data.IsCloudEncrypted ? null : data.CloudEncryptionKey;
            downloadError = await MAMPCloudZipperExtensions.ZippedDownload(downloadSession, remoteFile, outputFolder, encryptionKey, null);
            if (downloadError != null)
            {
                logger.Add2Log("E", downloadError.ToString());
                if (downloadError is UnauthorizedAccessException)
                {
                    MessageBox.Show(Properties.Resources.Error_FileLocked, Properties.Resources.Error);
                }
                else
                {
                    MessageBox.Show(downloadError.Message, Properties.Resources.Error);
                }
            }
            else
            {
                SetCloudCancelButtonEnabled(false);
            }

            SetCloudProgress(null);
            if (Directory.Exists(outputFolder))
            {
                SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Copying);
                // Only a cancellation skips the import. Other download errors still go on to it,
                // and each import step first checks for its own file or for a successful unzip.
                bool importData = !(downloadError is OperationCanceledException);
                if (importData)
                {
                    await Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            logger.Add2Log("I", "Download contains all required files.");
                            bool databaseImported = false;
                            if (FileManager.FileExists(databaseArchive))
                            {
                                SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Importing);
                                if (FileManager.ZipExtract(databaseArchive, outputFolder))
                                {
                                    string databasesFile = outputFolder + Constants.CloudDatabasesFile;
                                    // The dump is imported with the port and login that the save dumped it with.
                                    MySQLDBOperations operations = new MySQLDBOperations(data.mysqlport, "root");
                                    // A failed import stops the load before the document root is replaced.
                                    if (!operations.ImportMySQLDumpDatabases(databasesFile))
                                    {
                                        throw new Exception("Database import failed.");
                                    }
                                    logger.Add2Log("I", "Database Imported.");
                                    databaseImported = true;
                                }
                                else
                                {
                                    logger.Add2Log("E", "Failed to Database Extract Archive.");
                                }
                            }

                            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Importing_Settings);
                            string previousWebServer = data.WebServer;
                            if (File.Exists(settingsFile))
                            {
                                bool useNginx;
                                if (databaseImported)
                                {
                                    // The model type depends on whether the database was imported.
                                    // In both types, Nginx is chosen when Apache is not enabled or
                                    // Nginx is. For example, useWithApache true with useWithNginx
                                    // false keeps Apache, and both false picks Nginx.
                                    DropBoxModel cloudSettings = JsonConvert.DeserializeObject<DropBoxModel>(FileManager.LoadTextFromFile(settingsFile));
                                    useNginx = !cloudSettings.useWithApache || cloudSettings.useWithNginx;
                                }
                                else
                                {
                                    DropBoxModelNoDatabase cloudSettings = JsonConvert.DeserializeObject<DropBoxModelNoDatabase>(FileManager.LoadTextFromFile(settingsFile));
                                    useNginx = !cloudSettings.useWithApache || cloudSettings.useWithNginx;
                                }
                                data.WebServer = useNginx ? Constants.nginx_app : Constants.apache_app;
                            }

                            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_BackingUp);
                            // An empty document root is not backed up; any other one is passed to
                            // CreateBackup before it is replaced.
                            if (new DirectoryInfo(data.DocumentRoot).GetFileSystemInfos().Length != 0)
                            {
                                CloudController.CreateBackup(data.DocumentRoot);
                            }
                            SetCloudProgress(null);
                            logger.Add2Log("I", "Backup Created.");
                            Thread.Sleep(500);

                            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Copying);
                            string documentRootFolder = outputFolder + "documentRoot\\";
                            // The document root is deleted and recreated only when the archive
                            // unzips, so a bad archive leaves the current files in place.
                            if (FileManager.ZipExtract(documentRootArchive, documentRootFolder))
                            {
                                FileManager.DeleteDirectory(data.DocumentRoot);
                                FileManager.CreateDirectory(data.DocumentRoot);
                                if (!Directory.Exists(data.DocumentRoot))
                                {
                                    Directory.CreateDirectory(data.DocumentRoot);
                                }
                                if (Directory.Exists(data.DocumentRoot))
                                {
                                    FileManager.CopyAllFilesFromSourceToDestination(documentRootFolder, data.DocumentRoot, true);
                                }
                            }

                            // A changed web server needs a restart: stop, wait up to 10 s in 60 ms
                            // steps for the web server to stop, then call CheckAndStartApps(true)
                            // to force a start with the new choice. The inner task is waited on,
                            // so the restart finishes before the import task ends.
                            if (previousWebServer != data.WebServer)
                            {
                                SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Importing_Settings);
                                Task.Factory.StartNew(() =>
                                {
                                    TerminateActiveServers();
                                    DateTime timeout = DateTime.Now + TimeSpan.FromSeconds(10);
                                    while (DateTime.Now < timeout)
                                    {
                                        if (webServer == null || !webServer.IsRunning())
                                        {
                                            break;
                                        }
                                        Thread.Sleep(60);
                                    }
                                    CheckAndStartApps(true);
                                }).Wait();
                            }
                        }
                        catch (Exception exc)
                        {
                            // An IOException is reported as an invalid file name and an
                            // UnauthorizedAccessException as a locked file; other errors get a
                            // generic message.
                            logger.Add2Log("E", "Error Importing Cloud Data: \n" + exc);
                            if (exc is IOException)
                            {
                                MessageBox.Show(Properties.Resources.Error_InvalidFileName, Properties.Resources.Error);
                            }
                            else if (exc is UnauthorizedAccessException)
                            {
                                MessageBox.Show(Properties.Resources.Error_FileLocked, Properties.Resources.Error);
                            }
                            else
                            {
                                MessageBox.Show(Properties.Resources.CloudDownload_UnknownError, "MAMP Cloud");
                            }
                        }
                    });
                }

                try
                {
                    Directory.Delete(outputFolder, true);
                }
                catch
                {
                }
            }

            SetCloudProgress(100);
            SetCloudLayerVisibility(false);
        }

        /// <summary>
        /// Checks for both archive names, then deletes only the one that matches the current
        /// encryption setting. With encryption off and both present, only the plain archive is
        /// deleted. Polling is paused before deleting and reset only when something was deleted. At
        /// the end it is resumed and the list refreshed, even when nothing existed.
        /// </summary>
        public async Task DeleteRemote()
        {
            if (!await CheckAndUpdateCloudIntegrity(false) || !data.IsCloudActive || CloudController.Provider == null)
            {
                return;
            }

            SetCloudProgress(null);
            SetCloudLayerVisibility(true);
            SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_Checking);
            SetCloudProgress(30);

            string localHostName = "/" + Constants.LocalhostCloudName;
            string localHostEncryptedName = "/" + Constants.LocalhostCloudEncryptedName;
            bool normalArchiveExists = await CloudController.Provider.FileExistRemote(localHostName);
            logger.Add2Log("I", "Normal Archive Exists remotely.");
            bool encryptedArchiveExists = await CloudController.Provider.FileExistRemote(localHostEncryptedName);
            logger.Add2Log("I", "Encrypted Archive Exists remotely.");
            SetCloudProgress(50);

            if (normalArchiveExists || encryptedArchiveExists)
            {
                SetCloudLayerMessage(Properties.Resources.MAMP_Cloud_DeletingCloud);
                await CloudController.PollingSession.Pause();
                bool deleted = false;
                if (normalArchiveExists && !data.IsCloudEncrypted)
                {
                    await CloudController.Provider.DeleteOnCloud(localHostName);
                    logger.Add2Log("I", "Normal Archive has been deleted.");
                    deleted = true;
                }
                SetCloudProgress(75);
                if (encryptedArchiveExists && data.IsCloudEncrypted)
                {
                    await CloudController.Provider.DeleteOnCloud(localHostEncryptedName);
                    logger.Add2Log("I", "Encrypted Archive has been deleted.");
                    deleted = true;
                }
                if (deleted)
                {
                    await CloudController.PollingSession.Reset();
                }
            }

            SetCloudProgress(100);
            await CloudController.PollingSession.Resume();
            SetCloudLayerVisibility(false);
            await UpdateCloudItemsList();
        }

        /// <summary>
        /// One handler turns the cloud on or off. A null button, or one whose content equals the
        /// Cloud_TurnOn text, activates; any other content deactivates. Open callouts are closed
        /// first.
        /// </summary>
        private async void TurnOnCloud_Click(object sender, RoutedEventArgs e)
        {
            CalloutPopupService.CloseAll();
            System.Windows.Controls.Button button = (System.Windows.Controls.Button)sender;
            await SetCloudStatus(button == null || (string)button.Content == Properties.Resources.Cloud_TurnOn, false);
        }

        private async void CloudUpButton_Click(object sender, RoutedEventArgs e)
        {
            await UploadHost();
        }

        private async void CloudDownButton_Click(object sender, RoutedEventArgs e)
        {
            await DownloadHost();
        }

        /// <summary>
        /// After a silent license check, the display type decides the action: Registration prompts
        /// for a serial, and any other type uploads the host.
        /// </summary>
        private async void Cloud_Register(object sender, RoutedEventArgs e)
        {
            CalloutPopupService.CloseAll();
            await CheckAndUpdateCloudIntegrity(true);
            if (CloudHelpers.GetCloudDisplayType(data) == CloudDisplayType.Registration)
            {
                await PromptCloudSerial();
            }
            else
            {
                await UploadHost();
            }
        }

        /// <summary>
        /// Same display-type switch: Registration opens the store page, and any other type
        /// downloads the host.
        /// </summary>
        private async void Cloud_Buy(object sender, RoutedEventArgs e)
        {
            CalloutPopupService.CloseAll();
            await CheckAndUpdateCloudIntegrity(true);
            if (CloudHelpers.GetCloudDisplayType(data) == CloudDisplayType.Registration)
            {
                MenuCloudBuy_Click(null, null);
            }
            else
            {
                await DownloadHost();
            }
        }

        /// <summary>
        /// Activates when the clicked item's header equals the Cloud_StartUsing text and
        /// deactivates otherwise. Senders that are not menu items are ignored.
        /// </summary>
        private async void MenuCloudStart_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.MenuItem menuItem))
            {
                return;
            }
            await SetCloudStatus((string)menuItem.Header == Properties.Resources.Cloud_StartUsing, false);
        }

        /// <summary>
        /// Opens the German store page when the language code is de and the English one otherwise.
        /// </summary>
        private void MenuCloudBuy_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.GetCurrentLanguageCode() == "de")
            {
                OpenDocumentOnSystem("https://www.vendor.example/de/store/#518944");
                return;
            }
            OpenDocumentOnSystem("https://www.vendor.example/en/store/#518944");
        }

        private async void MenuCloudRegister_Click(object sender, RoutedEventArgs e)
        {
            await PromptCloudSerial();
        }

        private async void MenuCloudDelete_Click(object sender, RoutedEventArgs e)
        {
            await DeleteRemote();
        }

        private async void MenuCloudSave_Click(object sender, RoutedEventArgs e)
        {
            await UploadHost();
        }

        private async void MenuCloudLoad_Click(object sender, RoutedEventArgs e)
        {
            await DownloadHost();
        }

        private void MenuCloudLearn_Click(object sender, RoutedEventArgs e)
        {
            Cloud_LearnMore(null, null);
        }

        private void Cloud_LearnMore(object sender, RoutedEventArgs e)
        {
            if (Settings.GetCurrentLanguageCode() == "de")
            {
                OpenDocumentOnSystem("https://www.vendor.example/de/mamp/cloud/");
                return;
            }
            OpenDocumentOnSystem("https://www.vendor.example/en/mamp/cloud/");
        }

        /// <summary>
        /// Records the new provider type, then attaches this window's handlers and refreshes the
        /// list on a pool task. A null provider is ignored.
        /// </summary>
        private async void CloudController_OnProviderSwitched(IMAMPCloudProvider provider)
        {
            if (provider == null)
            {
                return;
            }
            data.SelectedCloudProvder = provider.Type;
            await Task.Factory.StartNew(() =>
            {
                HandleCloudProviderChanged(provider);
                UpdateCloudItemsList().Wait();
            });
        }

        /// <summary>
        /// Turns the cloud off when the provider reports no login. Otherwise it marks the cloud
        /// active and starts the polling session if it is stopped: every 10 s under an attached
        /// debugger and every 180 s otherwise. It then refreshes the list and blocks until that is
        /// done.
        /// </summary>
        private async void Provider_OnAuthCompleted()
        {
            if (!await CloudController.Provider.IsLoggedIn())
            {
                await SetCloudStatus(false, false);
                return;
            }

            data.IsCloudActive = true;
            if (CloudController.PollingSession != null && CloudController.PollingSession.Status == PollingSessionStatus.Stopped)
            {
                CloudController.PollingSession.PollingInterval = Debugger.IsAttached ? 10000 : 180000;
                await CloudController.PollingSession.Start(MAMPCloudZipperExtensions.PackFolder, "");
                logger.Add2Log("I", "Update Checker Started.");
            }
            UpdateCloudItemsList().Wait();
        }

        /// <summary>
        /// Handler for remote changes found by the polling session, which receives the returned
        /// flag. It returns false while the question dialog is open, when the cloud is inactive,
        /// before start-up has finished, or on any exception. It returns true without asking when
        /// deletions outnumber both changes and additions (for example 3 deleted, 1 changed, 2
        /// added), or when an archive name is among the changed or added files. Otherwise it asks
        /// on the UI thread and downloads on yes.
        /// </summary>
        private bool Provider_OnFilesUpdated(List<string> changed, List<string> added, List<string> deleted)
        {
            if (newFilesWindowShowing)
            {
                return false;
            }

            try
            {
                if (!data.IsCloudActive)
                {
                    return false;
                }

                UpdateCloudItemsList().Wait();
                if (deleted.Count > changed.Count && deleted.Count > added.Count)
                {
                    return true;
                }

                Func<string, bool> isCloudArchive = name => name.Contains(Constants.MAMPCloudArchiveFile) || name.Contains(Constants.LocalhostCloudEncryptedName);
                if (changed.Any(isCloudArchive) || added.Any(isCloudArchive))
                {
                    return true;
                }

                if (FinishedInitialization)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxGeneral question = new MessageBoxGeneral(true, Properties.Resources.Cloud_NewData_Caption, Properties.Resources.Cloud_NewData_Question, "Cloud");
                        question.Owner = this;
                        newFilesWindowShowing = true;
                        if (question.ShowDialog().HasValue && question.clickedYes)
                        {
                            CloudDownButton_Click(null, null);
                        }
                        newFilesWindowShowing = false;
                    }));
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Deactivates the cloud, logs and reports the failure, then refreshes the license view
        /// without further prompts.
        /// </summary>
        private async void Provider_OnAuthFailed(CloudAuthException error)
        {
            data.IsCloudActive = false;
            logger.Add2Log("E", error.ToString());
            MessageBox.Show(Properties.Resources.Cloud_AuthError, "MAMP Cloud");
            await CheckAndUpdateCloudIntegrity(true);
        }

        private void Button_Cloud_Click(object sender, RoutedEventArgs e)
        {
            ShowCallout();
        }

        private void Menu_MAMPAboutClick(object sender, RoutedEventArgs e)
        {
            Window aboutWindow = new About();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }

        private void SetSetiing_Click(object sender, RoutedEventArgs e)
        {
            MAMPLib.Settings.Settings.IsCloudRegistered();
        }

        private void ExitMenu_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The wait layer is hidden first, and then all cloud operations are cancelled.
        /// </summary>
        private async void CancelCloudOperation_Click(object sender, RoutedEventArgs e)
        {
            SetCloudLayerVisibility(false);
            await CloudController.CancelOperations();
        }

        private void HandleWebLinkOpening(string url)
        {
            // Before the web server is known (the settings are read at start-up) a relative link
            // cannot be made whole, and the start page keeps the link it has.
            if (webServer == null)
            {
                return;
            }
            // Otherwise the link is fixed against the web server and data, and the result is
            // handed to DoMatching.
            WebStartHelper webStartHelper = new WebStartHelper();
            webStartHelper.DoMatching(webStartHelper.FixLinkToMampWebLink(url, webServer, data));
        }

        /// <summary>
        /// Looks in the configured data folder for mysql_upgrade_info first and dbversion.txt
        /// second. The folder path must end with a separator, since the file names are appended
        /// directly; ReconfigureConfPaths writes it with one. A file that is found yields 5.6 or
        /// 5.7 when recognised and 5.5 for anything else, so dbversion.txt with unreadable text
        /// gives 5.5 and MySQLUpgradeVersion warns. Only when neither file exists is the result
        /// unknown.
        /// </summary>
        private MySQLVersion TryToGetMySQLVersionFromFiles()
        {
            // Get MySQl version $MAMP/db/mysql/mysql_upgrade_info
            string path = ParserConfiguration.GetMySQLDataDirFromConf() + "mysql_upgrade_info";
            if (FileManager.FileExists(path))
            {
                //compare mysql versions
                switch (CheckMySQLVersion(path))
                {
                    case MySQLVersion.Version56:
                        return MySQLVersion.Version56;
                    case MySQLVersion.Version57:
                        return MySQLVersion.Version57;
                    default:
                        return MySQLVersion.Version55;
                }
            }
            else
            {
                path = ParserConfiguration.GetMySQLDataDirFromConf() + "dbversion.txt";
                if (FileManager.FileExists(path))
                {
                    switch (CheckMySQLVersion(path))
                    {
                        case MySQLVersion.Version56:
                            return MySQLVersion.Version56;
                        case MySQLVersion.Version57:
                            return MySQLVersion.Version57;
                        default:
                            return MySQLVersion.Version55;
                    }
                }
            }
            return MySQLVersion.VersionUnknown;
        }

        /// <summary>
        /// Logs the file text and maps it through GetMySQLVersionFromUpgradeText, parsing the same
        /// text up to three times. Anything other than 5.5, 5.6 or 5.7 is unknown.
        /// </summary>
        private MySQLVersion CheckMySQLVersion(string path)
        {
            logger.Add2Log("I", "Cheking version with: " + path);
            string text = FileManager.LoadTextFromFile(path);
            logger.Add2Log("I", "Current MySQL version is: " + text);
            if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(text) == MySQLVersion.Version55)
            {
                return MySQLVersion.Version55;
            }
            else if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(text) == MySQLVersion.Version56)
            {
                return MySQLVersion.Version56;
            }
            else if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(text) == MySQLVersion.Version57)
            {
                return MySQLVersion.Version57;
            }
            else
            {
                return MySQLVersion.VersionUnknown;
            }
        }
        #endregion

        #region User Interface
        private void testPHPsett_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Created once in CreateCallouts. Each name says where the arrow sits, which is the side
        /// facing the cloud button.
        /// </summary>
        private RadCallout arrowOnTheTopCallout { get; set; }
        private RadCallout arrowOnTheBottomCallout { get; set; }
        private RadCallout arrowOnTheLeftCallout { get; set; }
        private RadCallout arrowOnTheRightCallout { get; set; }

        /// <summary>
        /// Places the popup below the button with the top-arrow callout by default. If it would
        /// pass the screen bottom, it goes above with the bottom-arrow callout. If it would pass
        /// the left edge, it goes to the right with the left-arrow callout. The right-edge test
        /// runs last and wins, placing the popup to the left. The chosen callout is bound to data
        /// and shown with auto-close and no animation.
        /// </summary>
        private void ShowCallout()
        {
            bool showCalloutAtTheBottom = CheckIfPopupExceedsBottomBoundary();
            bool showCalloutAtTheRight = CheckIfPopupExceedsRightBoundary();
            bool showCalloutAtTheLeft = CheckIfPopupExceedsLeftBoundary();
            
            var placement = showCalloutAtTheBottom ? PlacementMode.Top : PlacementMode.Bottom;
            var callout = showCalloutAtTheBottom ? arrowOnTheBottomCallout : arrowOnTheTopCallout;
            if (showCalloutAtTheLeft)
            {
                placement = PlacementMode.Right;
                callout = arrowOnTheLeftCallout;
            }
            if (showCalloutAtTheRight)
            {
                placement = PlacementMode.Left;
                callout = arrowOnTheRightCallout;
            }

            callout.DataContext = data;

            var calloutSettings = new CalloutPopupSettings
            {
                Placement = placement,
                AutoClose = true,
                ShowAnimationType = CalloutAnimation.None,
                CloseAnimationType = CalloutAnimation.None,
            };

            CalloutPopupService.Show(callout, btnCloud, calloutSettings);
        }

        /// <summary>
        /// PointToScreen gives device pixels, and TransformFromDevice turns them into
        /// device-independent units to match PrimaryScreenHeight. With a 300-unit popup, a button
        /// at y 700 that is 30 high needs 1030, which exceeds a 768-high screen, so the result is
        /// true.
        /// </summary>
        private bool CheckIfPopupExceedsBottomBoundary()
        {
            Point btnPosition = btnCloud.PointToScreen(new Point(0, 0));
            Point buttonPosition = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(btnPosition);

            double popupHeight = 300;

            double popupHeightCoordinate = buttonPosition.Y + btnCloud.ActualHeight + popupHeight;

            double deviceScreenHeight = SystemParameters.PrimaryScreenHeight;


            return deviceScreenHeight < popupHeightCoordinate;
        }

        /// <summary>
        /// Compares against 0: the button's left edge minus the 30-unit width and a 100-unit margin
        /// must stay on screen. A button at x 100 gives -30, so the result is true.
        /// </summary>
        private bool CheckIfPopupExceedsLeftBoundary()
        {
            Point btnPosition = btnCloud.PointToScreen(new Point(0, 0));
            Point buttonPosition = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(btnPosition);

            double popupWidth = 30;

            double popupWidthCoordinate = buttonPosition.X - popupWidth - 100;

            double deviceScreenWidth = 0;

            return deviceScreenWidth > popupWidthCoordinate;
        }

        /// <summary>
        /// Adds the button width, 30 and 100 to the left edge. A 40-wide button at x 1800 needs
        /// 1970, more than a 1920-wide screen, so the result is true.
        /// </summary>
        private bool CheckIfPopupExceedsRightBoundary()
        {
            Point btnPosition = btnCloud.PointToScreen(new Point(0, 0));
            Point buttonPosition = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(btnPosition);

            double popupWidth = 30;

            double popupWidthCoordinate = buttonPosition.X + btnCloud.ActualWidth + popupWidth + 100;

            double deviceScreenWidth = SystemParameters.PrimaryScreenWidth;

            return deviceScreenWidth < popupWidthCoordinate;
        }

        #endregion

        /// <summary>
        /// The last two handlers open fixed web pages through OpenDocumentOnSystem.
        /// </summary>
        private void MenuItem_UpgradeMampToMampPro(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("https://docs.vendor.example/en/MAMP-PRO-Windows/Installation/MAMP-MAMP-PRO-Upgrade/");
        }

        private void mamp_logo_button_Click(object sender, RoutedEventArgs e)
        {
            OpenDocumentOnSystem("https://vendor.example/");
        }
    }
}
