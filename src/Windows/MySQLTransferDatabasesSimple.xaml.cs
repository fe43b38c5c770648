/*
 * Upgrades the bundled MySQL data folder from 5.6 to 5.7 in a window that starts the work by
 * itself once it is shown. The constructor accepts only the 1→2 transfer path and fills
 * targetDbVersions with the single target 2. DoTransfer works on a background task. It copies the
 * data folder to a timestamped backup, requires a pid file showing the server is running, runs
 * mysql_upgrade.exe and waits for it, then writes a version marker file. Status text reaches the
 * window's MAMPSettings through the DispatchOnMainThread overloads. A continuation on the UI
 * thread reports any failure and closes the window.
 */
using MAMP.Model;
using MAMP.Properties;
using MAMP.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static MAMP.Utility.ServiceHelper;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for MySQLTransferDatabasesSimple.xaml
    /// </summary>
    public partial class MySQLTransferDatabasesSimple : WindowBase
    {
        ICollection<string> allfilesCP;
        ICollection<string> allfoldersCP;
        private event EventHandler<ProcessEventArgs> SendChunckOfData;

        int TransferFrom;
        int TransferTo;
        int DbSelection;
        MAMPSettings data;
        Logger.LoggerToFile log;
        string sourceDbPath;
        List<int> targetDbVersions;
        string MAMPDbFolder;

        public MySQLTransferDatabasesSimple(int TransferFrom, int TransferTo,
            int DbSelection, MAMPSettings data, Logger.LoggerToFile log, string MAMPDbFolder)
        {
            InitializeComponent();
            this.TransferFrom = TransferFrom;
            this.TransferTo = TransferTo;
            this.DbSelection = DbSelection;
            this.data = data;
            this.log = log;

            targetDbVersions = new List<int>();
            this.MAMPDbFolder = MAMPDbFolder;
            // DataContext is data, so bindings in the window read the values that
            // DispatchOnMainThread writes into it.
            this.DataContext = data;

            // Only TransferFrom 1 with TransferTo 2 is allowed. Any other pair is logged and
            // throws from the constructor, so the window is never created for it.
            if (this.TransferFrom == 1 && this.TransferTo == 2)
            {
                targetDbVersions.Add(2);
                this.log.Add2Log("I", "Selected MySQL upgrade from 5.6 to 5.7.");
            }
            else
            {
                this.log.Add2Log("E", "Selected not allowed db upgrade paths.");
                throw new Exception("Selected not allowed db upgrade paths.");
            }

            // Chunks raised on this event are only written to the log, not shown in the window.
            SendChunckOfData += (source, args) =>
            {
                log.Add2Log("I", args.message);
            };
        }

        /// <summary>
        /// The transfer starts on its own once the window is first rendered; the Transfer button
        /// is disabled while it runs, and the window closes when it ends.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            DoTransfer();
        }

        private void Transfer_Click(object sender, RoutedEventArgs e)
        {
            // The only guard against a second concurrent run is the button being disabled at the
            // start of DoTransfer.
            DoTransfer();
        }

        public void DispatchOnMainThread(string text)
        {
            // Invoke blocks the background task until the UI thread has set the property, so
            // status messages are applied in the order they are sent.
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                data.TransferMessages = text;
            }));
        }

        public void DispatchOnMainThread(int dbversion)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                data.MySQLDBVersion = dbversion;
            }));
        }

        public void DoTransfer()
        {
            // The button is not re-enabled afterwards; the continuation closes the window instead.
            Transfer.IsEnabled = false;
            Task.Factory.StartNew(() =>
            {
                // This path is used both as the source to back up and as the
                // folder searched for pid files.
                string mysqlDataPath = Settings.GetBaseMampPath() + Constants.mysqlprocesspidpath;
                // After the constructor, targetDbVersions holds only 2, so this loop body runs
                // once.
                foreach (int item in targetDbVersions)
                {
                    string TargetDbPath = string.Empty;
                    string copyBackPath = string.Empty;

                    DispatchOnMainThread("Initializing database conversion...");

                    if (item == 2) //From 5.6 to 5.7
                    {
                        TargetDbPath = mysqlDataPath; //refers to target db path
                    }
                    else
                    {
                        // An exception thrown inside the task ends it and is reported by the
                        // continuation below.
                        throw new Exception("Only allowed to 2 type db.");
                    }

                    string sourceDbPath = mysqlDataPath;//refers to the source db location
                    // The backup is copied before mysql_upgrade runs, so it holds the data as it
                    // was before the upgrade.
                    copyBackPath = Settings.GetBaseMampPath() + Constants.mysqlDbBackup + FileManager.GetCurrentDateTimeStringFileName();
                    log.Add2Log("I", "Creating backup folder: " + copyBackPath);
                    if (!FileManager.DoesDirectoryExists(copyBackPath))
                    {
                        FileManager.CheckAndCreateDirectory(copyBackPath);
                    }
                    log.Add2Log("I", "Backing up databases folder: " + copyBackPath);
                    FileManager.CopyAllFilesFromSourceToDestination(sourceDbPath, copyBackPath);
                    log.Add2Log("I", "Backed up databases.");

                    string app = Constants.APP_MYSQL;
                    string path = FileManager.ChangeSlashToBackSlash(TargetDbPath);
                    List<string> files = null;
                    // The upgrade needs the running server; without its pid file the transfer
                    // stops with an error.
                    files = FileManager.GetAllFileNamesFromDirectoryWithFileMask(path, "*.pid");
                    if (files.Count < 1)
                    {
                        throw new Exception("MySQL is not running: no pid file in " + path);
                    }
                    string pidFile = string.Empty;
                    // With several pid files only an error line is logged, and the loop below
                    // leaves the last file name in pidFile.
                    if (files.Count > 1)
                    {
                        log.Add2Log("E", "More than one MySQL pid file in destination db folder?");
                    }
                    foreach (string file in files)
                    {
                        pidFile = file;
                        log.Add2Log("I", "MySQL PID file location is: " + pidFile);
                    }
                    string user = "root";

                    DispatchOnMainThread("Upgrading to new database version started.");
                    log.Add2Log("I", "Starting upgrade process.");
                    // The constant is formatted with {0} = "root" and {1} = the port, with a
                    // leading space as in the other command strings.
                    string command = " " + string.Format(Constants.mysqlCmdUpgradeMysqlCommand, user, data.mysqlport.ToString());
                    // The helper starts mysql_upgrade without waiting and returns its process id.
                    // No output or result callbacks are passed.
                    var id = ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(
                    Settings.GetBaseMampPath(),
                    "bin\\" + app + "\\bin\\mysql_upgrade.exe",
                    command,
                    null,
                    null,
                    null);
                    // The empty loop keeps polling IsProcessActive until the process is gone,
                    // which keeps this background thread busy until then.
                    while ((ProccessHelper.IsProcessActive(id)))
                    {
                    }
                    log.Add2Log("I", "Finished upgrade, Checking if mysqlupgrade is still active.");

                    DispatchOnMainThread("Writing MySQL version metadata...");
                    log.Add2Log("I", "Writing MySQL version metadata...");
                    if (item == 2)
                    {
                        // The version marker is written into the data folder itself, and only
                        // after mysql_upgrade has ended.
                        FileManager.SaveTextToFile(mysqlDataPath + Constants.MySQLDBVersionFileNameSimple, Constants.MySQLVersion57);
                    }
                    log.Add2Log("I", "Finished saving MySQL db version file.");
                }
                DispatchOnMainThread("Finished.");
                log.Add2Log("I", "Finished complete mySQL upgrade process.");


            }).ContinueWith((continuation) =>
            {
                // The continuation runs on the context captured when DoTransfer was called. From
                // OnContentRendered or the button that is the UI thread, so MessageBox and Close
                // run there.
                if (continuation.Exception != null)
                {
                    MessageBox.Show("There was an error in database upgrade. Please check log files.", "Upgrade stopped", MessageBoxButton.OK, MessageBoxImage.Error);
                    log.Add2Log("E", "There was an error in database upgrade. Please check log files.");
                    var builder = new StringBuilder();

                    // Messages from the exception and its inner exceptions are joined into one log
                    // entry, one per line.
                    foreach (var str in FileManager.GetAllMessagesFromExceptionAndInnerException(continuation.Exception))
                    {
                        builder.AppendLine(str);
                    }
                    log.Add2Log("E", builder.ToString());
                }
                // Close runs after success and after failure alike.
                Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
