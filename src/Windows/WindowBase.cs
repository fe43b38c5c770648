/*
 * Serves as the common base for the app's MetroWindow windows. It holds server state that static
 * fields share across windows, such as the selected PHP version, the first-start flag and the
 * settings callback, plus per-window process handles, threads and a file logger. Construction
 * reads the command line to switch logging on and hooks Loaded so an owned window is centred over
 * its owner. The protected helpers launch programs, documents and URLs, mostly reporting failures
 * with a warning box rather than throwing. ChooseWebServer and OpenMAMPStartPage read data, so it
 * must be assigned before either is called.
 */
using MAMP.Interfaces;
using MAMP.Model;
using MAMP.UserControls;
using MAMP.Utility;
using MAMP.Validators;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace MAMP.Windows
{
    public class WindowBase : MetroWindow
    {
        /// <summary>
        /// Callback type used to pass a new settings object to whichever window registers for it
        /// through handleMAMPSettings.
        /// </summary>
        public delegate void HandleReInitMAMPSettings(MAMPSettings data);

        /// <summary>
        /// Static, so every window derived from this class reads and writes the same selection.
        /// </summary>
        protected static int intPHPVersionSelected = 0;

        protected MAMPSettings data { get; set; }

        protected static bool AppFirstStart = true;

        protected Thread threadApacheStart, threadMYSQLStart,
            threadConfigStart, threadOpenStartPage;

        protected Logger.LoggerToFile logger = new Logger.LoggerToFile("mampapp.log");

        protected Process procApache = null;
        protected Process procMysql = null;

        private static string valueMAMPPathPredefined = null;
        /// <summary>
        /// The getter overwrites the backing field with Constants.MAMPDefaultpath on every read, so
        /// it always returns that constant whatever was last assigned.
        /// </summary>
        protected static string MAMPPathPredefined
        {
            get
            {
                valueMAMPPathPredefined = Constants.MAMPDefaultpath;
                return valueMAMPPathPredefined;
            }
            set { valueMAMPPathPredefined = value; }
        }

        public int amper = 10;

        /// <summary>
        /// Stays null until ClearDictionary is called.
        /// </summary>
        protected Dictionary<string, string> dictChanges;

        protected Utility.NetworkHelper.HandleRequest portCheckOKHandler;
        protected Utility.NetworkHelper.HandleError portCheckFailedHandler;

        protected Utility.ServiceHelper.HandleRequest finishedrequest;
        protected Utility.NetworkHelper.HandleRequest startFailed;
        public Utility.NetworkHelper.HandleRequest stoppingServers;
        protected Utility.NetworkHelper.HandleRequest stoppingServersFinished;

        /// <summary>
        /// Static, so only one settings callback is registered across all windows, and the last
        /// assignment wins.
        /// </summary>
        protected static HandleReInitMAMPSettings handleMAMPSettings { get; set; }

        public static bool isDebugActive = false;

        private Parser _parserConfiguration = null;
        protected Parser ParserConfiguration { get { return _parserConfiguration; } set { _parserConfiguration = value; } }
        /// <summary>
        /// Sets process-wide flags: isDebugActive when a debugger is attached, and the static
        /// IsEnabled switches of both loggers when any argument equals /logenable, ignoring case.
        /// </summary>
        public WindowBase()
        {
            //check if the programm is being started with debug option
            if (System.Diagnostics.Debugger.IsAttached) isDebugActive = true;

            // The array's first element is the executable path, which never matches the switch.
            string[] stringArray = System.Environment.GetCommandLineArgs();

            foreach (string str in stringArray)
            {
                if (str.ToLower() == "/logenable")
                {
                    if (logger != null)
                        Logger.LoggerToFile.IsEnabled = true;
                    Utility.SimpleLogger.IsEnabled = true;
                }
            }
            // Centring waits for Loaded because Owner and the window's final Height and Width are
            // set by then.
            this.Loaded += WindowBase_Loaded;
        }

        /// <summary>
        /// When the Window is loaded we set its Top and Left properties make it be at the muddle of its Owner Window  
        /// Note : For child window, it will take its parent window. The control we will get calculates the top and left
        /// getting into account that is child window if it is child window it will get parent window the control will do all the job
        /// Ex: 
        /// Main Window (Parent) -> Child Window 1 (Child)
        /// Child Window 1 (Parent) -> Child Window 2 (Child)
        /// Now If the main window is moved by user then Child Window 1 will move perfectly center since MainWindow is its parent but for
        /// Child Window 2 it will center it to Child Window 1 since it is already moved to center of Main Window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an owner the window keeps the position WPF gives it.
            if (this.Owner == null)
                return;

            try
            {
                double? ownerTop = null;
                double? ownerLeft = null;
                if (this.Owner is MetroWindow)
                {
                    MetroWindow win = this.Owner as MetroWindow;
                    ownerTop = win.Top;
                    ownerLeft = win.Left;
                }
                else
                {
                    if ((this.Owner is Window) == true)
                    {
                        Window win = this.Owner as Window;
                        ownerTop = win.Top;
                        ownerLeft = win.Left;
                    }
                }
                if (ownerTop.HasValue && ownerLeft.HasValue)
                {
                    // Example: an owner at Top 100 with Height 600 and this window's Height 400
                    // gives Top = 100 + (600 − 400) / 2 = 200.
                    this.Top = ownerTop.Value + (this.Owner.Height - this.Height) / 2;
                    this.Left = ownerLeft.Value + (this.Owner.Width - this.Width) / 2;
                }
            }
            catch
            {

            }
        }

        public void ClearDictionary()
        {
            dictChanges = new Dictionary<string, string>();
        }

        protected void TerminateAllProcessesByName(string ProcessName)
        {

            // Kills every running process with this name. GetProcessesByName returns an empty
            // array when nothing matches, so the loop then does nothing.
            Process[] processes = Process.GetProcessesByName(ProcessName);
            if (processes != null && processes.Length >= 1
                && processes[0] != null)
            {
                for (int i = 0; i < processes.Length; i++)
                {
                    processes[i].Kill();
                }
            }
        }

        protected string GetBaseMampPath()
        {
            // Normally the folder holding the running assembly, returned without a trailing
            // backslash.
            string pathMamp = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            if (Debugger.IsAttached)
            {
                // Under a debugger the path is fixed and ends with a backslash, so callers that
                // join paths must handle both forms.
                pathMamp = @"C:\MAMP\";
            }
            return pathMamp;

        }

        private void DoShellExecuteCommand(string filename, string arguments)
        {
            string pathMamp = GetBaseMampPath();

            // Makes sure exactly one separator sits between the base folder and filename.
            if (!pathMamp.EndsWith(@"\"))
            {
                pathMamp = pathMamp + @"\";
            }

            // here we spawn the apache process each in its own thread
            var doWork = new ThreadStart(() =>
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = pathMamp + filename;
                    startInfo.Arguments = arguments;
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = false;
                    startInfo.Verb = "runas";
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    procApache = Process.Start(startInfo);
                }
                catch (Exception ex) { }
            });

            Thread t1 = new Thread(doWork);
            t1.Start();
        }

        protected void OpenMAMPStartPage()
        {
            string strApachePort = ":" + data.apacheport.ToString();
            Process.Start(new ProcessStartInfo()
            {
                FileName = "http://localhost" + strApachePort + "/MAMP/",
                UseShellExecute = true
            });
        }

        protected void OpenExeOnSystem(string page)
        {
            try
            {
                Process.Start(page);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open: " + page,
                                "Opening",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Shell execution opens the file or URL with whatever application the system associates
        /// with it. Failures show a warning instead of propagating.
        /// </summary>
        protected void OpenDocumentOnSystem(string page)
        {
            try
            {
                Process.Start(new ProcessStartInfo()
                {
                    FileName = page,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open: " + page,
                                "Opening",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Starts the given executable with the /launcherstart switch and returns true once
        /// Process.Start succeeds. On any exception it shows a warning, logs the full exception
        /// chain and returns false.
        /// </summary>
        protected bool OpenProcessOnSystem(string page)
        {
            try
            {
                string arguments = string.Empty;
                // The check is a case-sensitive substring test on the whole current command line,
                // so /logenable is forwarded to the child process.
                if(Environment.CommandLine.Contains("logenable")
                    )
                {
                    arguments = " /logenable";
                }

                Process.Start(new ProcessStartInfo()
                {
                    FileName = page,
                    Arguments = " /launcherstart" + arguments
                }
                );
                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("We could not start process. Please check your logs and try again.",
                                "Launcher",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                logger.Add2Log("E", $"Launcher exception:" + FileManager.GetAllMessagesFromExceptionAndInnerException(exc));
            }

            return false;
        }

        /// <summary>
        /// Failures show a warning and are written straight to SimpleLogger.
        /// </summary>
        protected void OpenNotepad(string file)
        {
            try
            {
                Process.Start("notepad.exe", file);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open: " + file,
                                "Opening",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                SimpleLogger.Add2LogDirectly("Error - could not open log file with path: " + file);
            }
        }

        /// <summary>
        /// Unlike OpenDocumentOnSystem, a failure propagates to the caller instead of showing a
        /// message box.
        /// </summary>
        protected void OpenDocumentOnSystemWithException(string page)
        {
            try
            {
                Process.Start(new ProcessStartInfo()
                {
                    FileName = page,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds an nginx server object when serverName equals Constants.nginx_app. Every other
        /// name yields an Apache server on data.apacheport.
        /// </summary>
        protected IWebServer ChooseWebServer(string serverName, Parser parse)
        {
            IWebServer webServer = null;

            if (serverName == Constants.nginx_app)
            {
                // The listen port and PHP version come from the parsed configuration. The php.ini
                // path is the base folder, then Constants.mainconfPath, then that version, with
                // doubled backslashes collapsed.
                int listenPort = parse.getNginxListenPort();
                string PHPVersion = parse.GetPHPversion();
                webServer = new NginxWebServer("127.0.0.1", listenPort, 9100, PHPVersion,
                    FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() +
                    Constants.mainconfPath + PHPVersion + "\\php.ini"));
            }
            else
            {
                webServer = new ApacheWebServer(data.apacheport);
            }
            return webServer;
        }

        /// <summary>
        /// Copies the current Apache configuration to a timestamped file named from
        /// Constants.apacheconftemplatepath, overwriting any file already there. It logs only when
        /// the copy succeeds.
        /// </summary>
        protected void BackupApacheConfFile()
        {
            string filePotentialToBackUp = Settings.GetBaseMampPath() + Constants.apacheconfpath;
            // The stamp puts the day before the month; for example, 5 March 2024 at 14:07:09
            // becomes -2024-05-03-14-07-09.
            string fileTemplate = Settings.GetBaseMampPath() + string.Format(Constants.apacheconftemplatepath, DateTime.Now.ToString("-yyyy-dd-MM-HH-mm-ss"));
            if (FileManager.CopyFile(filePotentialToBackUp, fileTemplate, true))
            {
                logger.Add2Log("I", "Backuped old Apache configuration in: " + fileTemplate);
            }
        }
    }
}
