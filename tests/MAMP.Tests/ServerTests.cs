/*
 * Starts, stops and checks the servers through ProccessStartManager, the IWebServer classes,
 * CheckAllPorts and ProcessStartHelper. Shell scripts written at the install's program paths take
 * the place of the binaries. Each script records its arguments beside itself, may write the pid
 * file the code reads, and then execs a symlink to /bin/sleep named after the server, so lookups
 * by process name find it. Tests wait on callbacks through ManualResetEventSlim or
 * TaskCompletionSource, or poll with Until. Each test begins with the pid files removed, and the
 * class is limited to Linux by the shell scripts and Unix file modes.
 */
using MAMP.Interfaces;
using MAMP.Utility;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// Start, stop and status of the servers, the port check and the start page. Shell scripts
    /// under the install's program names (spelled as the code spells them) stand in for the
    /// servers: each records its arguments in "name.args", writes its pid file and goes on as a
    /// sleeping process under the server's process name.
    /// </summary>
    [SupportedOSPlatform("linux")]
    public class ServerTests
    {
        /// <summary>
        /// Program paths spelled with backslashes as the code under test builds them; StandIn
        /// writes each script at Install.Base plus this text.
        /// </summary>
        private const string PhpCgi = "bin\\php\\php8.2.0\\php-cgi.exe";
        private const string Nginx = "bin\\nginx\\nginx.exe";
        private const string Mysqld = "\\bin\\mysql\\bin\\mysqld.exe";
        private const string Mysqladmin = "\\bin\\mysql\\bin\\mysqladmin.exe";
        /// <summary>
        /// Pid files the code reads to judge whether Apache, nginx and MySQL run.
        /// </summary>
        private static readonly string ApachePid = Install.PathOf(Constants.apacheprocesspidpath);
        private static readonly string NginxPid = Install.PathOf(Constants.NginxProcessPidPath);
        private static readonly string MysqlPid = Install.PathOf(Constants.mysqlprocesspidpath + "mysqld.pid");

        public ServerTests()
        {
            Install.Reset();
            // Makes each pid folder and deletes any pid file left over, so no server counts as
            // running from an earlier test.
            foreach (var pid in new[] { ApachePid, NginxPid, MysqlPid })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pid));
                File.Delete(pid);
            }
        }

        /// <summary>
        /// A link to sleep under a process name; name may lie in a sub-folder of standin/.
        /// </summary>
        private static string Named(string name)
        {
            string link = Install.PathOf("standin/" + name);
            Directory.CreateDirectory(Path.GetDirectoryName(link));
            // The link is made once and reused. A process started through it runs sleep but
            // carries the link's file name, which is what the process-name checks match.
            if (!File.Exists(link))
            {
                File.CreateSymbolicLink(link, "/bin/sleep");
            }
            return link;
        }

        private static void StandIn(string installName, string body)
        {
            string path = Install.Base + installName;
            // The script prints all its arguments as one line to its own path plus .args, using
            // $0, and then runs body. The owner read, write and execute mode lets it be started.
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"$*\" > \"$0.args\"\n" + body + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        private static string Args(string installName)
        {
            // Trim drops the newline that printf writes after the arguments.
            return File.ReadAllText(Install.Base + installName + ".args").Trim();
        }

        private static bool Until(Func<bool> condition)
        {
            // Polls at most 50 times with 100 ms sleeps, about five seconds. The condition is
            // tested once more after the loop, so a state reached during the last sleep still
            // counts.
            for (int i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        private static bool MySqlRunning()
        {
            // Whether a process runs under the MySQL process name, as the code judges it; the
            // pid-file test shows that a pid file without a number makes this false even with
            // mysqld running.
            return ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, null);
        }

        [Fact]
        public void StartRunsNginxPhpAndMySqlAndStopEndsThemThenCallsBack()
        {
            // The nginx script path runs through this folder, so it is created before StandIn
            // writes there.
            Directory.CreateDirectory(Install.Base + "bin\\nginx\\");
            // Records PHP_FCGI_MAX_REQUESTS in a .env file, so the test sees the environment
            // php-cgi was started with.
            StandIn(PhpCgi, "echo \"$PHP_FCGI_MAX_REQUESTS\" > \"$0.env\"\nexec '" + Named("php-cgi") + "' 60");
            // Called with -s stop, the script kills the pid in the nginx pid file. Otherwise it
            // writes its own pid and execs the sleeping nginx; exec keeps that pid, so the pid
            // file names the running process.
            StandIn(Nginx, "case \"$*\" in *'-s stop'*) kill $(cat '" + NginxPid + "'); exit;; esac\necho $$ > '" + NginxPid + "'\nexec '" + Named("nginx") + "' 60");
            StandIn(Mysqld, "echo $$ > '" + MysqlPid + "'\nexec '" + Named("mysqld") + "' 60");
            // The mysqladmin script ends MySQL by killing the pid in the mysqld pid file.
            StandIn(Mysqladmin, "kill $(cat '" + MysqlPid + "')");

            // The web server as WindowBase.ChooseWebServer builds it for Nginx.
            Parser parser = new Parser(Install.Base + Constants.apacheconfpath, Install.Base + Constants.mysqlconfpath);
            string phpIni = FileManager.ClearExcessBackSlashes(Install.Base + Constants.mainconfPath + parser.GetPHPversion() + "\\php.ini");
            IWebServer web = new NginxWebServer("127.0.0.1", parser.getNginxListenPort(), 9100, parser.GetPHPversion(), phpIni);

            using var started = new ManualResetEventSlim();
            Exception failure = null;
            // The first callback reports a finished start and the second an error, which must stay
            // null for the whole test.
            new ProccessStartManager(started.Set, e => failure = e).StartProcesses(web);
            Assert.True(started.Wait(10000));
            Assert.True(Until(() => web.IsRunning() && MySqlRunning()));
            Assert.Equal("-b 127.0.0.1:9100 -c " + phpIni, Args(PhpCgi));
            // No request limit, so php-cgi does not end after its default 500 requests.
            Assert.Equal("0", File.ReadAllText(Install.Base + PhpCgi + ".env").Trim());
            // nginx gets its config path with forward slashes, while mysqld gets my.ini with the
            // backslashes of the install path.
            Assert.Equal("-c " + FileManager.ChangeBackSlashToSlash(Install.Base + "conf/nginx/nginx.conf"), Args(Nginx));
            Assert.Equal("--defaults-file=" + Install.Base + "conf\\mysql\\my.ini", Args(Mysqld));

            using var stopped = new ManualResetEventSlim();
            // This manager is built with port 3307, which fills the StopMysqlCommand format that
            // becomes mysqladmin's arguments.
            new ProccessStartManager(() => { }, 3307, null).StopProcesses(stopped.Set, web);
            Assert.True(stopped.Wait(30000));
            Assert.Equal("-s stop -c " + FileManager.ChangeBackSlashToSlash(Install.Base + "conf/nginx/nginx.conf"), Args(Nginx));
            Assert.Equal(string.Format(Settings.ReadAppSetting("StopMysqlCommand"), 3307), Args(Mysqladmin));
            Assert.True(Until(() => !web.IsRunning()));
            Assert.False(MySqlRunning());
            Assert.Null(failure);
        }

        [Fact]
        public void ApacheRunsByItsPidFileAndStopEndsItThenCallsBack()
        {
            Process httpd = Process.Start(Named("httpd"), "60");
            IWebServer apache = new ApacheWebServer(8888);
            // A sleeping httpd alone is not enough to count as running; Apache counts as running
            // only once its pid file holds that process id, even with CRLF after the number.
            Assert.False(apache.IsRunning());
            File.WriteAllText(ApachePid, httpd.Id + "\r\n");
            Assert.True(apache.IsRunning());

            using var stopped = new ManualResetEventSlim();
            new ProccessStartManager(() => { }, 3307, null).StopProcesses(stopped.Set, apache);
            Assert.True(stopped.Wait(15000));
            Assert.True(httpd.WaitForExit(5000));
            Assert.False(apache.IsRunning());
        }

        [Fact]
        public void PortCheckReportsATakenWebServerPortAndPassesFreeOnes()
        {
            // Port 0 lets the system pick a free port, and the listener keeps it taken while the
            // first check runs.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string failedApp = null;
            bool ok = false;
            NetworkHelper.HandleError failed = (app, p) => failedApp = app + ":" + p;

            // Web server port first, MySQL port second, web server name last. A taken web port
            // reaches the failure handler as nginx plus the port, and the success callback must
            // not run.
            new CheckAllPorts(() => ok = true, failed, port, port + 1, Constants.nginx_app).StartBasicCheckingPorts();
            Assert.Equal(Constants.nginx_app + ":" + port, failedApp);
            Assert.False(ok);

            listener.Stop();
            failedApp = null;
            new CheckAllPorts(() => ok = true, failed, port, port + 1, Constants.nginx_app).StartBasicCheckingPorts();
            Assert.True(ok);
            Assert.Null(failedApp);
        }

        [Fact]
        public void StartPageIsTheWebServerPortWithTheStartPageSettingAndLanguage()
        {
            var culture = CultureInfo.CurrentUICulture;
            // The UI culture is switched to German and restored in finally, so later tests keep
            // their own culture.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // ControlPanel.OpenWebStartPage's address.
                IWebServer web = new ApacheWebServer(8888);
                // The address joins localhost, the web server's port and the StartPageForMAMP
                // setting, and StartPageUpdateUrl adds the language: de-DE gives language=de.
                string url = Settings.StartPageUpdateUrl("http://localhost" + ":" + web.GetPort() + Settings.ReadAppSetting("StartPageForMAMP"));
                Assert.Equal("http://localhost:8888/MAMP/?language=de", url);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void FavouriteLinkIsSavedAndWrittenIntoTheStartPage()
        {
            // WebStartHelper reads the start page by the path as the code spells it.
            string index = Settings.GetBaseMampPath() + @"bin\mamp\index.php";
            // A minimal start page holding only the $myFavLink line that the helper rewrites.
            File.WriteAllText(index, "<ul>\n\t\t\t\t\t\t\t<?php $myFavLink=''; if($myFavLink!='') { echo $myFavLink; } ?>\n</ul>\n");
            // The saved link setting is put back in finally.
            string before = Settings.ReadAppSetting("MyWebLink");
            IWebServer web = new ApacheWebServer(8888);
            try
            {
                // The control panel's HandleWebLinkOpening.
                MAMP.Model.MAMPSettings data = null;
                // data is declared before the call because the callback refers to it, and a lambda
                // cannot use a variable inside its own initializer. Setting MyWebLink runs the
                // callback, which makes the full link from the web server's port and writes it
                // into the start page with DoMatching.
                data = new MAMP.Model.MAMPSettings(url => new MAMP.Helpers.WebStartHelper().DoMatching(new MAMP.Helpers.WebStartHelper().FixLinkToMampWebLink(url, web, data)));
                data.MyWebLink = "it's/";

                Assert.Equal("it's/", Settings.ReadAppSetting("MyWebLink"));
                Assert.Contains("$myFavLink='http://localhost:8888/it\\'s/'; if($myFavLink!='')", File.ReadAllText(index));
                Assert.Equal("http://localhost:8888/it's/", new MAMP.Helpers.WebStartHelper().GetCurrentMyWebLink());

                // A start page saved with Windows line endings.
                File.WriteAllText(index, File.ReadAllText(index).Replace("\n", "\r\n"));
                // DoMatching still finds the line with CRLF endings and returns true when it
                // rewrote it.
                Assert.True(new MAMP.Helpers.WebStartHelper().DoMatching("http://localhost:8888/"));
                Assert.Equal("http://localhost:8888/", new MAMP.Helpers.WebStartHelper().GetCurrentMyWebLink());
            }
            finally
            {
                Settings.SaveAppSetting("MyWebLink", before);
            }
        }

        [Fact]
        public void OlderApacheConfigurationIsBackedUpAndGetsThePhpModuleForApache24()
        {
            string conf = Install.PathOf(Constants.apacheconfpath);
            // Turning apache2_4.dll into apache2_2.dll makes the config read as an older one.
            File.WriteAllText(conf, File.ReadAllText(conf).Replace("apache2_4.dll", "apache2_2.dll"));
            var update = new UpdateConfigurations(new Logger.LoggerToFile(Constants.mampFreeLogFile));
            Assert.False(update.IsApache24Configuration());

            // Writes the php_module line for php8.2.0 and leaves exactly one file matching
            // httpd-*.conf in conf/apache.
            update.CreateNewApache24Configuration();
            Assert.True(update.IsApache24Configuration());
            Assert.Contains("LoadModule php_module \"" + Install.Base + "bin\\php\\php8.2.0\\php8apache2_4.dll\"", Install.Read(Constants.apacheconfpath));
            Assert.Single(Directory.GetFiles(Install.PathOf("conf/apache"), "httpd-*.conf"));
        }

        [Fact]
        public void WithoutANumberInItsPidFileNoServerCountsAsRunning()
        {
            Process httpd = Process.Start(Named("httpd"), "60");
            Process mysqld = Process.Start(Named("mysqld"), "60");
            try
            {
                // Both servers run under their names, yet without a pid file neither counts as
                // running.
                Assert.False(new ApacheWebServer(8888).IsRunning());
                Assert.False(MySqlRunning());

                File.WriteAllText(ApachePid, "starting");
                File.WriteAllText(MysqlPid, "");
                // Text or an empty file in place of a number gives -1 as the process id, and both
                // servers still count as stopped.
                Assert.Equal(-1, ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
                Assert.False(new ApacheWebServer(8888).IsRunning());
                Assert.False(MySqlRunning());
            }
            finally
            {
                httpd.Kill();
                mysqld.Kill();
            }
        }

        [Fact]
        public void BusyMySqlPortIsReportedAsMySql()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string failedApp = null;
            // The taken port is passed second this time, so the failure names MySQL even though
            // the web server is Apache.
            new CheckAllPorts(() => { }, (app, p) => failedApp = app + ":" + p, port + 1, port, Constants.apache_app).StartBasicCheckingPorts();
            listener.Stop();
            Assert.Equal(Constants.APP_MYSQL + ":" + port, failedApp);
        }

        [Fact]
        public async Task ApacheThatCannotStartIsReportedToTheStartErrorHandler()
        {
            var result = new TaskCompletionSource<Exception>();
            // The start fails for Apache and reaches the error handler as a Win32Exception; the
            // ten-second limit turns a lost callback into a failure instead of a hang.
            new ProccessStartManager(() => result.TrySetResult(null), e => result.TrySetResult(e)).StartProcesses(new ApacheWebServer(8888));
            Assert.IsType<Win32Exception>(await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task MySqlThatCannotStartIsReportedToTheStartErrorHandler()
        {
            // mysqld is deleted while Apache counts as running through its pid file, so the start
            // goes on to MySQL and fails there.
            File.Delete(Install.Base + Mysqld);
            Process httpd = Process.Start(Named("httpd"), "60");
            File.WriteAllText(ApachePid, httpd.Id.ToString());
            try
            {
                var result = new TaskCompletionSource<Exception>();
                new ProccessStartManager(() => result.TrySetResult(null), e => result.TrySetResult(e)).StartProcesses(new ApacheWebServer(8888));
                Assert.IsType<Win32Exception>(await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                httpd.Kill();
            }
        }

        [Fact]
        public async Task NginxThatCannotStartIsReportedToTheStartErrorHandler()
        {
            // Without php-cgi the nginx start fails, and that error reaches the same handler.
            File.Delete(Install.Base + PhpCgi);
            var result = new TaskCompletionSource<Exception>();
            new ProccessStartManager(() => result.TrySetResult(null), e => result.TrySetResult(e)).StartProcesses(new NginxWebServer("127.0.0.1", 8080, 9100, "php8.2.0", "php.ini"));
            Assert.IsType<Win32Exception>(await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AWebServerThatIsAlreadyRunningGoesOnToTheNextStepOnStart()
        {
            Process httpd = Process.Start(Named("httpd"), "60");
            Process nginx = Process.Start(Named("nginx"), "60");
            // A sleeping php-cgi is started as well for the nginx case.
            Process phpCgi = Process.Start(Named("php-cgi"), "60");
            File.WriteAllText(ApachePid, httpd.Id.ToString());
            File.WriteAllText(NginxPid, nginx.Id.ToString());
            try
            {
                foreach (IWebServer web in new IWebServer[] { new ApacheWebServer(8888), new NginxWebServer("127.0.0.1", 8080, 9100, "php8.2.0", "php.ini") })
                {
                    bool next = false;
                    web.SetNextProgramEntity(() => next = true);
                    // Each server finds its pid-file process running and calls the next step
                    // during StartProcesses; the server's name serves as the assert message.
                    web.StartProcesses();
                    Assert.True(next, web.GetName());
                }
            }
            finally
            {
                httpd.Kill();
                nginx.Kill();
                phpCgi.Kill();
            }
        }

        [Fact]
        public void APhpIniPathWithASpaceReachesPhpCgiWhole()
        {
            Directory.CreateDirectory(Install.Base + "bin\\nginx\\");
            string ini = Install.Base + PhpCgi + ".ini";
            // Any old .ini file is removed, so only this run's output can satisfy the wait.
            File.Delete(ini);
            // The arguments are -b, the address, -c and the ini path, so $4 is the path. Written
            // to .ini, it must match whole, space included, which shows it arrived as one
            // argument.
            StandIn(PhpCgi, "printf '%s' \"$4\" > \"$0.ini\"");
            StandIn(Nginx, "");
            string phpIni = Install.Base + "conf/php 8.2.0/php.ini";
            new NginxWebServer("127.0.0.1", 8080, 9100, "php8.2.0", phpIni).StartProcesses();
            // Waits for a non-empty file, since the file can exist before printf has written to
            // it.
            Assert.True(Until(() => File.Exists(ini) && File.ReadAllText(ini) != ""));
            Assert.Equal(phpIni, File.ReadAllText(ini));
        }

        [Fact]
        public async Task AToolThatEndsAtOnceStillGivesItsOutput()
        {
            StandIn("tool", "echo out");
            // Each of the three helpers runs a hundred times, and every run must return the full
            // output with its newline although the tool ends at once.
            for (int i = 0; i < 100; i++)
            {
                Assert.Equal("out\n", ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Install.Base, "tool", ""));
                Assert.Equal("out\n", ProcessStartHelper.DoShellExecuteCommandBlockingUIAsString(Install.Base, "tool", ""));
                var result = new TaskCompletionSource<string>();
                ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(Install.Base, "tool", "", r => result.TrySetResult(r), e => result.TrySetException(e));
                Assert.Equal("out\n", await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public async Task MuchErrorTextBeforeTheOutputDoesNotHoldUpTheTool()
        {
            // The tool writes 200000 bytes to standard error before its output. If that stream
            // were not read, the tool would block on the full pipe and the ten-second limit would
            // fail the test.
            StandIn("tool", "yes oops | head -c 200000 >&2\necho out");
            Assert.Equal("out\n", await Task.Run(() => ProcessStartHelper.DoShellExecuteCommandBlockingUIAsString(Install.Base, "tool", "")).WaitAsync(TimeSpan.FromSeconds(10)));
            var result = new TaskCompletionSource<string>();
            ProcessStartHelper.DoShellExecuteCommandErrorResultHandler(Install.Base, "tool", "", r => result.TrySetResult(r), e => result.TrySetException(e));
            Assert.Equal("out\n", await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task AToolWithoutErrorTextSucceedsAndOneWithErrorTextFails()
        {
            StandIn("tool", "echo out");
            var result = new TaskCompletionSource<string>();
            // The output goes to the result callback.
            ProcessStartHelper.DoShellExecuteCommandWaitForOutput(Install.Base, "tool", "", null, r => result.TrySetResult(r), e => result.TrySetException(e));
            Assert.Equal("out", (await result.Task.WaitAsync(TimeSpan.FromSeconds(10))).Trim());
            var failed = new TaskCompletionSource<Exception>();
            // The error callback must not run for a tool that writes nothing to standard error;
            // three quiet seconds count as no error.
            ProcessStartHelper.DoShellExecuteCommandRequestErrorOrGetOutput(Install.Base, "tool", "", false, null, null, e => failed.TrySetResult(e));
            Assert.False(failed.Task.Wait(3000));

            StandIn("tool", "echo oops >&2");
            failed = new TaskCompletionSource<Exception>();
            ProcessStartHelper.DoShellExecuteCommandRequestErrorOrGetOutput(Install.Base, "tool", "", false, null, null, e => failed.TrySetResult(e));
            // Text on standard error becomes the message of the exception passed to the error
            // callback.
            Assert.Equal("oops", (await failed.Task.WaitAsync(TimeSpan.FromSeconds(15))).Message.Trim());
        }
    }
}
