/*
 * Starts and stops the WPF application. The constructor sets process-wide TLS and certificate
 * rules. OnStartup then does these steps in order: it loads the storage cache, reads the
 * /logenable switch and the registry language, and waits for other processes with the same name to
 * exit. It then creates the per-user folders and the Apache configuration, sets up the cloud
 * encryption delegates, and picks the first window through StartupUri. OnExit saves the cache,
 * then cancels and saves cloud work if a provider was set. An exception handler appends the
 * exception details to a log file but leaves the exception unhandled.
 */
using CloudProviders;
using Dropbox.Api;
using Logger;
using MAMP.Cloud;
using MAMP.Utility;
using MAMPLib.Utility;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ionic.Zip;

namespace MAMP
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared by startup and CheckAppStartSettings; the /logenable switch turns its output on
        /// through the static LoggerToFile.IsEnabled.
        /// </summary>
        LoggerToFile log = new LoggerToFile(Constants.mampFreeLogFile);

        public App()
        {
            // These settings apply to every later web request in the process: no Expect
            // 100-Continue round trip, TLS 1.2 only, and the extra certificate check in
            // ValidateServerCertificate.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        private async void InitializeCloud()
        {
            GlobalCloudConfig.CacheContainer = Constants.CloudCacheDirectory;
            GlobalCloudConfig.AppName = "MAMP";

            // Points to the folder that CheckAppStartSettings creates, which is why OnStartup runs
            // that method before this one.
            MAMPCloudZipperExtensions.PackFolder = Settings.GetCurrentUserMAMPFreeCloudPackFolder();
            
            // Both delegates turn the key into bytes the same way, through
            // Conversions.basicconverttodec and then UTF-8. So a given key yields identical bytes
            // for encryption and decryption.
            MAMPCloudZipperExtensions.DecryptionFunc = (zippath, zipout, key) => SEAUtilities.AESDecryptFile(zippath, zipout, System.Text.Encoding.UTF8.GetBytes(Conversions.basicconverttodec(key)), false);
            MAMPCloudZipperExtensions.EncryptionFunc = (zippath, zipout, key) => SEAUtilities.AESEncryptFile(zippath, zipout, System.Text.Encoding.UTF8.GetBytes(Conversions.basicconverttodec(key)), false);
        }

        private async Task ShutdownCloud()
        {
            // Provider is null when no cloud provider was set, and then there is nothing to cancel
            // or save.
            if (CloudController.Provider != null)
            {
                // Pending operations are cancelled before the settings are saved, so the saved
                // settings reflect the stopped state.
                await CloudController.CancelOperations();
                CloudController.SaveSettings();
            }
        }

        protected override async void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // The cache is saved synchronously, before the await on the cloud shutdown.
            Cache.Instance.Save();
            await ShutdownCloud();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Cache.Instance.Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\calmero\MAMP\storage.cache";
            // The cache is loaded first, before the logging switch, the language and the
            // single-instance check.
            Cache.Instance.Load();

            log.Add2Log("S", "MAMP started.");

            // Makes the legacy code-page encodings available to Encoding.GetEncoding, which .NET
            // Core does not provide by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            foreach (string s in Environment.GetCommandLineArgs())
            {
                // The switch is matched case-insensitively, and it enables both the file logger
                // and SimpleLogger.
                if (s.ToLower() == "/logenable")
                {
                    if (log != null) LoggerToFile.IsEnabled = true;
                    SimpleLogger.IsEnabled = true;
                }
            }

            var appRegistryPath = Constants.registrySoftwareBranch + @"\" + Constants.companyName + @"\" + Constants.appName + @"\";
            string language = MAMPLib.Settings.Settings.GetRegistryKey(Constants.registryCurrentUser + @"\" + appRegistryPath,
                Constants.registryLanguage);

            if (!String.IsNullOrEmpty(language))
            {
                try
                {
                    SimpleLogger.Add2LogDirectly("Language registry setting: " + language);
                    // An unknown culture name throws here, so the app keeps the system culture and
                    // only logs the error. Setting the Default* properties makes threads created
                    // later use the culture as well.
                    var culture = new CultureInfo(language);

                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                }
                catch (Exception)
                {
                    SimpleLogger.Add2LogDirectly("Error - Culture language is not set properly.");
                }
            }

            string thisprocessname = Process.GetCurrentProcess().ProcessName;
            log.Add2Log("I", "ProcessName: " + thisprocessname);

            bool wait = true;
            int loopCount = 0;

            // Checks up to 20 times, 500 ms apart, counting processes with this process's name. A
            // count of 1 means only this instance is running. Example: if the old instance exits
            // at 1.2 s, the checks at 0, 0.5 and 1.0 s still see 2, and the check at 1.5 s sees 1
            // and stops the loop.
            while (wait && loopCount < 20)
            {
                int processNameCount = Process.GetProcesses().Count(p => p.ProcessName == thisprocessname);
                if (processNameCount <= 1)
                {
                    log.Add2Log("I", "Only one instance of MAMP is running.");
                    wait = false;
                }

                if (wait)
                {
                    log.Add2Log("I", "Waiting for previous instance of MAMP to shutdown " + loopCount.ToString() + "...");
                    Thread.Sleep(500);
                }
                loopCount++;
            }
            // After 20 checks with another instance still present, the app exits with code 1
            // before any window is chosen.
            if (wait)
            {
                log.Add2Log("I", "Shutting down, multiple instances are not allowed.");
                Shutdown(1);
                return;
            }

            // Must run before InitializeCloud, which reads the cloud pack folder that this call
            // creates.
            CheckAppStartSettings();

            log.Add2Log("I", "Checking MAMP PRO.");
            // A missing setting (null) converts to false; text that is not a boolean throws
            // FormatException.
            var checkForPro = Convert.ToBoolean(Settings.ReadAppSetting("CheckForMAMPPro"));
            log.Add2Log("I", "Done reading app setting.");

            log.Add2Log("I", "Initializing Cloud...");
            InitializeCloud();
            log.Add2Log("I", "Cloud Initialized.");

            // If the PRO installation check succeeds, the launch dialog is shown; otherwise the
            // control panel is shown.
            if (checkForPro)
            {
                log.Add2Log("I", "Checking if PRO version is installed.");
                if (FileManager.CheckIfProIsInstalled())
                {
                    log.Add2Log("I", "Starting Launch MAMP or MAMP PRO dialog.");
                    StartupUri = new Uri(@"Windows\LaunchWindow.xaml", UriKind.Relative);
                    return;
                }
            }

            log.Add2Log("I", "Opening MAMP control panel.");
            StartupUri = new Uri(@"Windows\ControlPanel.xaml", UriKind.Relative);
        }

        private void CheckAppStartSettings()
        {
            // Each folder is created only if it is missing, so repeated starts leave existing
            // folders and their contents alone.
            if (!FileManager.DoesDirectoryExists(Settings.GetCurrentUserMAMPFreeFolder()))
            {
                log.Add2Log("I", "Create current user MAMP free folder.");
                FileManager.CreateDirectory(Settings.GetCurrentUserMAMPFreeFolder());
            }
            if (!FileManager.DoesDirectoryExists(Settings.GetCurrentUserMAMPFreeCloudPackFolder()))
            {
                log.Add2Log("I", "Create current user MAMP Cloud folder.");
                FileManager.CreateDirectory(Settings.GetCurrentUserMAMPFreeCloudPackFolder());
            }
            if (!FileManager.DoesDirectoryExists(Settings.GetCurrentUserExecutePHPFolder()))
            {
                log.Add2Log("I", "Create current user php execute scripts folder.");
                FileManager.CreateDirectory(Settings.GetCurrentUserExecutePHPFolder());
            }

            var updateConfigurations = new UpdateConfigurations(log);

            // A new Apache configuration is created only when the current one is not detected as
            // the 2.4 layout.
            if (!updateConfigurations.IsApache24Configuration())
            {
                updateConfigurations.CreateNewApache24Configuration();
            }
        }

        private void DispatcherUnhandledExceptionEventHandler(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The file name is appended without a separator, so the folder path must already end
            // with one.
            var logFilePath = Settings.GetGeneralMAMPLogsFolder() + "MampAppErr.log";

            if (e.Exception != null)
            {
                SimpleLogger.Add2LogDirectly(logFilePath, "\n----Exception------\n");
                SimpleLogger.Add2LogDirectly(logFilePath,e.Exception.Message);
            }
            if (e.Exception.InnerException != null)
            {
                SimpleLogger.Add2LogDirectly(logFilePath, "\n----InnerException------\n");
                SimpleLogger.Add2LogDirectly(logFilePath, e.Exception.InnerException.Message);
            }
            if (e.Exception.StackTrace != null)
            {
                SimpleLogger.Add2LogDirectly(logFilePath, "\n----Stack Trace------\n");
                SimpleLogger.Add2LogDirectly(logFilePath, e.Exception.StackTrace);
            }


            // Leaving Handled false lets WPF's default unhandled-exception behavior continue after
            // logging.
            e.Handled = false;
        }

        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            // A server certificate is accepted only when the chain, name and availability checks
            // reported no errors.
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
