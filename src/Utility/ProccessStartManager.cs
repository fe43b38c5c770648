/*
 * Starts and stops a web server and a MySQL server as a chain of callbacks, and also offers static
 * methods that kill processes by name. Starting goes StartProcesses → BackgroundWorker →
 * StartApache → StartMySQL → finishedrequest. Any exception on the worker thread comes back as the
 * worker result and goes to simpleExceptionHandler. Stopping runs StopServices on a new thread,
 * then StopApache → StopMySQL → MySQLStoppped, which calls finishedrequest and then
 * continuehandler. The shared request field holds whichever step is chained next, and webServer
 * must be set by StartProcesses or StopProcesses before either chain runs.
 */
using System;
using System.ComponentModel;
using System.Threading;
using MAMP.Interfaces;

namespace MAMP.Utility;

public class ProccessStartManager
{
    #region private fields

    /// <summary>
    /// The step handed to the web server to run next: StartApache sets it to StartMySQL, StopApache
    /// to StopMySQL, and StopMySQL to MySQLStoppped, so the most recent assignment decides the
    /// callback.
    /// </summary>
    private ServiceHelper.HandleRequest request;
    /// <summary>
    /// Called when MySQL is found running or has just started, and again at the end of the stop
    /// chain; each call site checks it for null first.
    /// </summary>
    public ServiceHelper.HandleRequest finishedrequest;
    public static ServiceHelper.HandleErrorRequest exceptionHandler;

    /// <summary>
    /// One worker per manager; BackgroundWorker.RunWorkerAsync throws InvalidOperationException
    /// while the worker is busy, so StartProcesses cannot be called again until the previous DoWork
    /// has returned.
    /// </summary>
    private readonly BackgroundWorker workerServicesStart;

    /// <summary>
    /// Set only by the second constructor; the first leaves it at the int default of 0, which
    /// StopMySQL then formats into its stop command.
    /// </summary>
    private readonly int mysqlport;

    #endregion

    /// <summary>
    /// Receives start errors from the worker and from the web server; only the first constructor
    /// sets it, so with the second one errors are dropped unless a caller assigns it.
    /// </summary>
    public ServiceHelper.HandleErrorRequest simpleExceptionHandler { get; set; }

    private readonly string mySQLDataDir;
    /// <summary>
    /// Used only in StopMySQL's second branch, where mysqld is found running against the all-users
    /// database folder; defaults to 8889.
    /// </summary>
    private readonly int proMySQLPort;
    private readonly string proMySQLPass;
    private readonly string proMySQLDbDir;

    private IWebServer webServer;
    /// <summary>
    /// Set by StopProcesses and called last in MySQLStoppped, after finishedrequest.
    /// </summary>
    private ServiceHelper.HandleRequest continuehandler;

    /// <summary>
    /// Wires the worker events so a start can be queued later through StartProcesses.
    /// </summary>
    public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest,
                                ServiceHelper.HandleErrorRequest exceptionHandler, string mySQLDataDir = null,
                                int proMySQLPort = 8889, string proMySQLPass = null, string proMySQLDbDir = null)
    {
        this.finishedrequest = finishedrequest;
        simpleExceptionHandler = exceptionHandler;
        this.mySQLDataDir = mySQLDataDir;
        this.proMySQLPort = proMySQLPort;
        this.proMySQLPass = proMySQLPass;
        this.proMySQLDbDir = proMySQLDbDir;

        workerServicesStart = new BackgroundWorker();
        workerServicesStart.DoWork += workerServicesStart_DoWork;
        workerServicesStart.RunWorkerCompleted += workerServicesStart_RunWorkerCompleted;
    }

    /// <summary>
    /// Same wiring as the first constructor, but takes the port used to stop MySQL and leaves
    /// simpleExceptionHandler unset.
    /// </summary>
    public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, int mysqlport,
                                string mySQLDataDir = null, int proMySQLPort = 8889,
                                string proMySQLPass = null, string proMySQLDbDir = null)
    {
        this.finishedrequest = finishedrequest;
        this.mySQLDataDir = mySQLDataDir;
        this.proMySQLPort = proMySQLPort;
        this.proMySQLPass = proMySQLPass;
        this.proMySQLDbDir = proMySQLDbDir;

        workerServicesStart = new BackgroundWorker();
        workerServicesStart.DoWork += workerServicesStart_DoWork;
        workerServicesStart.RunWorkerCompleted += workerServicesStart_RunWorkerCompleted;
        this.mysqlport = mysqlport;
    }

    /// <summary>
    /// Runs on a thread-pool thread. Returning the exception as e.Result instead of rethrowing lets
    /// RunWorkerCompleted inspect it. "OK" only means StartApache returned without throwing.
    /// </summary>
    private void workerServicesStart_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            SimpleLogger.Add2LogDirectly("Starting Apache.");
            StartApache();
            e.Result = "OK";
        }
        catch (Exception e1)
        {
            e1.Message.ToString();
            e.Result = e1;
            return;
        }
    }

    /// <summary>
    /// An "OK" result is ignored here, because a finished start is signalled separately through
    /// finishedrequest.
    /// </summary>
    private void workerServicesStart_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (e.Result is Exception && simpleExceptionHandler != null)
        {
            simpleExceptionHandler((Exception)e.Result);
        }
    }

    /// <summary>
    /// The server must be stored before the worker starts, because StartApache reads the field on
    /// the worker thread.
    /// </summary>
    public void StartProcesses(IWebServer webServer)
    {
        this.webServer = webServer;
        SimpleLogger.Add2LogDirectly("Starting processes in ProcessStartManager.");
        workerServicesStart.RunWorkerAsync();
    }

    private void StopServices()
    {
        // If any of the five services is active, they are stopped in a fixed order. A false return
        // skips the remaining services and does not call StopAllMAMProcesses from here. The
        // handler given to ServiceStop launches the external stop tool, and that tool's callbacks
        // lead on to StopAllMAMProcesses.
        if (ServiceHelper.IsServiceActive(Constants.apacheservicename)
            || ServiceHelper.IsServiceActive(Constants.mysqlservicename)
            || ServiceHelper.IsServiceActive(Constants.serviceNameMampDNS)
            || ServiceHelper.IsServiceActive(Constants.servicenamemamppro)
            || ServiceHelper.IsServiceActive(Constants.servicenameemailrelay))
        {
            if (
                !ServiceHelper.ServiceStop(Constants.apacheservicename, null,
                    ServicesCouldNotBeStoppedExceptionHandler))
            {
                return;
            }
            if (
                !ServiceHelper.ServiceStop(Constants.mysqlservicename, null, ServicesCouldNotBeStoppedExceptionHandler))
            {
                return;
            }
            if (
                !ServiceHelper.ServiceStop(Constants.serviceNameMampDNS, null,
                    ServicesCouldNotBeStoppedExceptionHandler))
            {
                return;
            }
            if (
                !ServiceHelper.ServiceStop(Constants.servicenamemamppro, null,
                    ServicesCouldNotBeStoppedExceptionHandler))
            {
                return;
            }
            if (
                !ServiceHelper.ServiceStop(Constants.servicenameemailrelay, null,
                    ServicesCouldNotBeStoppedExceptionHandler))
            {
                return;
            }
        }
        // Reached when no service was active or all five stops returned true.
        StopAllMAMProcesses();
    }

    private void ServicesCouldNotBeStopped()
    {
        StartExternalStopServices();
    }

    private void ServicesCouldNotBeStoppedExceptionHandler(Exception exc)
    {
        StartExternalStopServices();
    }

    /// <summary>
    /// Runs the external tool from the base path with no arguments. Both the success callback and
    /// the parameterless error callback lead to StopAllMAMProcesses, so the stop chain goes on
    /// either way.
    /// </summary>
    private void StartExternalStopServices()
    {
        ProcessStartHelper.DoShellExecuteCommandWithErrorHandlerBlockUIShowWindow(
            Settings.GetBaseMampPath(),
            "servprocManagmentMAMP.exe", "", StopAllMAMProcesses, mysqlnotstarted);
    }

    private void StopAllMAMProcesses()
    {
        StopApache();
    }

    /// <summary>
    /// This parameterless overload serves as the error callback for the external stop tool. It is
    /// different from the Exception overload, which only logs.
    /// </summary>
    private void mysqlnotstarted()
    {
        StopAllMAMProcesses();
    }

    /// <summary>
    /// Returns at once. The stop chain runs on a new thread, so request may be invoked on that
    /// thread or on whatever thread the web server's callbacks use.
    /// </summary>
    public void StopProcesses(ServiceHelper.HandleRequest request, IWebServer server)
    {
        webServer = server;
        continuehandler = request;
        var thread = new Thread(() =>
        {
            StopServices();
        });
        thread.Start();
    }

    private void StartApache()
    {
        // Registered before the start call so the server can invoke StartMySQL once it has
        // started.
        request = StartMySQL;
        if (webServer == null)
        {
            SimpleLogger.Add2LogDirectly("Error - WebServer is null in Apache start!.");
        }
        webServer.SetNextProgramEntity(request);
        // Only these two server types receive the error forwarder; other IWebServer
        // implementations get none.
        if (webServer is ApacheWebServer)
        {
            ((ApacheWebServer)webServer).simpleExceptionHandler = apachenotstarted;
        }
        else if (webServer is NginxWebServer)
        {
            ((NginxWebServer)webServer).simpleExceptionHandler = apachenotstarted;
        }
        // A server that is already running is not restarted, and MySQL is started directly on the
        // worker thread.
        if (!webServer.IsRunning())
        {
            webServer.StartProcesses();
        }
        else
        {
            StartMySQL();
        }
    }

    private void apachenotstarted(Exception e)
    {
        if (simpleExceptionHandler != null)
        {
            simpleExceptionHandler(e);
        }
    }

    private void apachestarted(int ProcID)
    {
        WaitForApacheChild(Constants.PROC_APACHE, ProcID);
    }

    /// <summary>
    /// Polls up to 10 times, one second apart (about 10 seconds), for a child of the given parent
    /// id, throws if it is still missing, and otherwise starts MySQL.
    /// </summary>
    private async void WaitForApacheChild(string processName, int ProcID)
    {
        for (var i = 0; i < 10; i++)
        {
            if (ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
            {
                break;
            }
            Thread.Sleep(1000);
        }
        if (!ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
        {
            throw new Exception("Could not wait for starting of Apache child. Apache parent process id is: " + ProcID);
        }
        ProccessHelper.GetChildProcessFromActiveMemory(Constants.PROC_APACHE, ProcID);
        StartMySQL();
    }

    private void apachestartedresult(string strRes)
    {
        StartMySQL();
    }

    private void StartMySQL()
    {
        SimpleLogger.Add2LogDirectly("Starting MySQL in Process Start Manager.");
        // Only a mysqld tied to mySQLDataDir counts as already running. In that case nothing is
        // launched and finishedrequest is called at once.
        if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
        {
            // The --defaults-file path is quoted so a base path with spaces stays one argument. On
            // success mysqlstarted calls finishedrequest; on error mysqlnotstarted only logs.
            ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(Settings.GetBaseMampPath(),
                                                                     @"\bin\mysql\bin\mysqld.exe",
                                                                     "--defaults-file=\"" + Settings.GetBaseMampPath() +
                                                                     Constants.mainconfPath + "mysql\\my.ini\"",
                                                                     mysqlstarted, mysqlnotstarted);
        }
        else
        {
            //exec request
            if (finishedrequest != null)
            {
                SimpleLogger.Add2LogDirectly("Finished request in MySQL is ok.");
                finishedrequest();
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Error - Finished request in MySQL is null!!");
            }
        }
        // Written right after the launch call, before mysqlstarted has necessarily run.
        SimpleLogger.Add2LogDirectly("Finished starting processes in StartMySQL.");
    }

    /// <summary>
    /// Only logs, so neither finishedrequest nor simpleExceptionHandler is called when mysqld fails
    /// to launch.
    /// </summary>
    private void mysqlnotstarted(Exception e)
    {
        SimpleLogger.Add2LogDirectly("Error - mysql not started in StartMySQL.");
    }

    private void mysqlstarted(int ProcID)
    {
        SimpleLogger.Add2LogDirectly("Mysql has started.");
        if (finishedrequest != null)
        {
            finishedrequest();
        }
    }

    private void StopApache()
    {
        // Chains StopMySQL to run after the web server has stopped.
        request = StopMySQL;
        webServer.SetNextProgramEntity(request);
        webServer.StopProcesses();
    }

    private void StopMySQL()
    {
        SimpleLogger.Add2LogDirectly("Stoppping mysql process with mysqladmin.");
        request = MySQLStoppped;
        // Three cases: mysqld on mySQLDataDir is stopped with the configured command, mysqld on
        // the all-users folder with root and the stored password, and if neither runs the chain
        // goes straight on to MySQLStoppped.
        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
        {
            // mysqlport fills {0} of the StopMysqlCommand setting. For example, a setting
            // "--port={0} shutdown" with port 3306 gives " --port=3306 shutdown".
            var param = " " + String.Format(Settings.ReadAppSetting("StopMysqlCommand"), mysqlport);
            ProcessStartHelper.DoShellExecuteCommandWithErrorHandler(Settings.GetBaseMampPath(),
                                                                     @"\bin\mysql\bin\mysqladmin.exe",
                                                                     param,
                                                                     request, mysqlnotstopped);
        }
        else if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true,
                                                      Settings.GetAllUsersDBFolder()))
        {
            // A null password becomes empty, and double quotes are backslash-escaped so the value
            // stays inside the quoted argument. For example, ab"c with port 8889 gives
            // --password="ab\"c" --port=8889.
            var param = " " +
                        String.Format(@"--user=root --password=""{0}"" --port={1} shutdown",
                                      (proMySQLPass ?? "").Replace("\"", "\\\""),
                                      proMySQLPort);
            ProcessStartHelper.DoShellExecuteCommandWithErrorHandler(Settings.GetBaseMampPath(),
                                                                     @"\bin\mysql\bin\mysqladmin.exe",
                                                                     param,
                                                                     request, mysqlnotstopped);
        }
        else
        {
            request();
        }
    }

    /// <summary>
    /// A failed shutdown still continues to MySQLStoppped, so finishedrequest and continuehandler
    /// still run.
    /// </summary>
    private void mysqlnotstopped()
    {
        SimpleLogger.Add2LogDirectly("MySQL did not stop.");
        SimpleLogger.Add2LogDirectly("Please check your configuration and try again..");
        SimpleLogger.Add2LogDirectly("Please also check if you use proper root passowrd if you have changed default.");
        MySQLStoppped();
    }

    private void MySQLStoppped()
    {
        SimpleLogger.Add2LogDirectly("MySQL stopped. Checking if mysql is still active by name.");
        // Waits up to 10 seconds for the mysqld tied to mySQLDataDir to leave. Both handlers run
        // afterwards whether or not it has gone; a process still running is only logged.
        for (var i = 0; i < 10; i++)
        {
            if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
            {
                break;
            }
            Thread.Sleep(1000);
        }
        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, mySQLDataDir))
        {
            SimpleLogger.Add2LogDirectly("MySQL did not stopped in requested time. Please try again later..");
        }
        if (finishedrequest != null)
        {
            finishedrequest();
        }
        if (continuehandler != null)
        {
            continuehandler();
        }
    }

    //lastresort! Only to shutdown MAMP if MAMP does not want to shutdown
    public static void StopAllMAMPExesBlockUI()
    {
        // Kills every process, with its children, under each of four names in turn.
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.appName))
        {
            ProccessHelper.KillProcessAndChildren(c);
            SimpleLogger.Add2LogDirectly("killing mamp: " + c);
        }
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.appNamePRO))
        {
            ProccessHelper.KillProcessAndChildren(c);
            SimpleLogger.Add2LogDirectly("killing mampPRO: " + c);
        }
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.appSysTray))
        {
            ProccessHelper.KillProcessAndChildren(c);
            SimpleLogger.Add2LogDirectly("killing systray: " + c);
        }
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.appServprocManagment))
        {
            ProccessHelper.KillProcessAndChildren(c);
            SimpleLogger.Add2LogDirectly("killing appServprocManagment: " + c);
        }
    }

    /// <summary>
    /// First runs StopAllMAMPExesBlockUI. Then it kills the latest Apache process tree, asks
    /// mysqladmin to shut down with root/root on the given port, and finally kills any remaining
    /// Apache and mysqld processes by name.
    /// </summary>
    public static void StopAllMAMPFreeProcessesBlockUI(int mysqlport)
    {
        StopAllMAMPExesBlockUI();
        //for free version only killing apache and mysql should work ..
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.appSysTray))
        {
            ProccessHelper.KillProcessAndChildren(c);
        }
        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE))
        //in case apache handle can be openned to shutdown
        {
            ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
        }
        // For example, mysqlport 3306 gives "--user=root --password=root --port=3306 shutdown".
        var param = String.Format(@"--user=root --password=root --port={0} shutdown", mysqlport.ToString());
        ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseMampPath(),
                                                                    @"\bin\mysql\bin\mysqladmin.exe",
                                                                    param);
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE))
        {
            ProccessHelper.KillProcessAndChildren(c);
        }
        foreach (var c in ProccessHelper.GetProccessIDsByName(Constants.PROC_MYSQL))
        {
            ProccessHelper.KillProcessAndChildren(c);
        }
    }

    public static void StopAllMAMPFreeProcessesBlockUISimple()
    {
        // Kills only the most recent Apache and mysqld process trees, each only when a process of
        // that name is active.
        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE))
        //in case apache handle can be openned to shutdown
        {
            ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
        }
        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL))
        {
            ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_MYSQL));
        }
    }
}
