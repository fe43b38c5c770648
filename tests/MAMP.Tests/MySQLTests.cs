/*
 * Runs the program's MySQL classes against a live server whose port comes from TEST_MYSQL_PORT.
 * The constructor resets the install files and links the program's PHP, php.ini and MySQL tool
 * paths to real files. Sql sends statements through the system mysql client, both to set up data
 * and to read back results, and fails the test on a nonzero exit. CloudTests builds an instance to
 * use the same port and helpers.
 */
using MAMP.Model;
using MAMP.Utility;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// The MySQL jobs against the MariaDB server that .ci/run starts on TEST_MYSQL_PORT, with root's
    /// password as the first start leaves it. The install's tool names are linked to Debian's programs.
    /// </summary>
    public class MySQLTests
    {
        /// <summary>
        /// This is root's password on the server; a test that changes it puts it back.
        /// </summary>
        const string Password = "root";
        internal readonly int Port;

        public MySQLTests()
        {
            Port = int.Parse(Environment.GetEnvironmentVariable("TEST_MYSQL_PORT") ?? throw new InvalidOperationException("TEST_MYSQL_PORT is not set: start MariaDB as .ci/run does."));
            Install.Reset();
            Link("bin\\php\\php5.5.38\\php.exe", "/usr/bin/php");
            // On Linux a backslash is an ordinary file-name character, so each link is one file in
            // the base folder named by the program's backslash path; this one points at the reset
            // install's php.ini, which is reached with slashes.
            Link("conf\\php5.5.38\\php.ini", Install.PathOf("conf/php5.5.38/php.ini"));
            foreach (string tool in new[] { "mysql", "mysqldump", "mysqlcheck" })
            {
                Link("bin\\mysql\\bin\\" + tool + ".exe", "/usr/bin/" + tool);
            }
            FileManager.CreateDirectory(Settings.GetCurrentUserExecutePHPFolder());
        }

        static void Link(string name, string target)
        {
            // File.Delete ignores a missing file, and CreateSymbolicLink fails when the name
            // already exists, so a link left by an earlier test is removed first.
            File.Delete(Settings.GetBaseMampPath() + name);
            File.CreateSymbolicLink(Settings.GetBaseMampPath() + name, target);
        }

        internal string Sql(string sql, string password = Password)
        {
            var psi = new ProcessStartInfo("/usr/bin/mysql") { RedirectStandardOutput = true };
            // --no-defaults skips option files, -N drops column names and -B gives tab-separated
            // rows; ArgumentList passes the SQL as one argument, so its quotes need no escaping.
            foreach (string arg in new[] { "--no-defaults", "-h127.0.0.1", "-P" + Port, "-uroot", "-p" + password, "-N", "-B", "-e", sql })
            {
                psi.ArgumentList.Add(arg);
            }
            using Process proc = Process.Start(psi);
            string output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            Assert.Equal(0, proc.ExitCode);
            return output;
        }

        [Fact]
        public void TheDatabaseListIsTheServers()
        {
            DataTable databases = new MySQLDBConnection("127.0.0.1", "mysql", "root", Password, Port).SelectToDataTableShowDatabases();

            Assert.Equal(Sql("SHOW DATABASES").Split('\n', StringSplitOptions.RemoveEmptyEntries), databases.Rows.Cast<DataRow>().Select(row => (string)row["Database"]));
        }

        [Fact]
        public void FirstStartSendsTheRootPasswordUpdate()
        {
            // Empties root's password, as at a first start, and logs every statement to
            // mysql.general_log, which is cleared first, so the sent UPDATE can be found.
            Sql("SET PASSWORD FOR root@localhost = PASSWORD(''); SET GLOBAL log_output = 'TABLE'; TRUNCATE mysql.general_log; SET GLOBAL general_log = 1;");
            try
            {
                // The call of ControlPanel.ChangeMySQLPasswordOnServer("", "root", port). This
                // server's mysql.user is a view that refuses the update, so it is reported as failed.
                string update = "UPDATE mysql.user SET authentication_string = PASSWORD('root'), password_expired = 'N' WHERE User = 'root' AND Host = 'localhost';";
                Assert.False(new MySQLDBConnection("127.0.0.1", "mysql", "root", "", Port).ExecuteSQLOnPHPInlineForUserPasswordChange(update));

                Assert.Contains(update.TrimEnd(';'), Sql("SELECT argument FROM mysql.general_log", ""));
            }
            finally
            {
                // Runs even when an assertion fails, restoring the password and switching the log
                // off.
                Sql("SET GLOBAL general_log = 0; SET PASSWORD FOR root@localhost = PASSWORD('" + Password + "');", "");
            }
        }

        [Fact]
        public void TheCheckCommandStreamsMysqlcheckLines()
        {
            var lines = new ConcurrentQueue<string>();
            var done = new ManualResetEventSlim();
            Exception error = null;

            string command = " " + string.Format(Settings.ReadAppSetting("CheckMysqlCommand"), Port);
            // Output lines are queued from the process's callbacks; either the result callback or
            // the error callback releases the wait.
            ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), "bin\\mysql\\bin\\mysqlcheck.exe", command,
                result => done.Set(), exc => { error = exc; done.Set(); }, (sender, args) => lines.Enqueue(args.message));

            Assert.True(done.Wait(TimeSpan.FromMinutes(2)));
            Assert.Null(error);
            // A line that starts with the table name mysql.db and ends in OK shows that the check
            // ran and its output was streamed.
            Assert.Contains(lines, line => line.StartsWith("mysql.db ") && line.EndsWith("OK"));
        }

        [Fact]
        public void TheDataVersionIsReadFromTheVersionFilesText()
        {
            // mysql_upgrade_info holds the server version; dbversion.txt what the 5.7 upgrade writes.
            Assert.Equal(MySQLVersion.Version55, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.5.62"));
            Assert.Equal(MySQLVersion.Version56, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.6.34"));
            Assert.Equal(MySQLVersion.Version57, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(Constants.MySQLVersion57));
            Assert.Equal(MySQLVersion.VersionUnknown, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("10.11.19-MariaDB"));
        }

        [Fact]
        public void ADownServerAWrongPasswordOrNoPhp55GiveNothing()
        {
            // Binding to port 0 takes a free port, and stopping at once leaves that port without a
            // listener, so connections to it fail.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int downPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // These failures give an empty table with no columns, an empty dump or false, rather
            // than an exception.
            Assert.Empty(new MySQLDBConnection("127.0.0.1", "mysql", "root", Password, downPort).SelectToDataTableShowDatabases().Columns);
            Assert.Empty(new MySQLDBConnection("127.0.0.1", "mysql", "root", "wrong", Port).SelectToDataTableShowDatabases().Columns);
            Assert.Equal("", new MySQLDBOperations(Port, "wrong").DoMySQLDumpDatabases("mysql"));
            Assert.False(new MySQLDBConnection("127.0.0.1", "mysql", "root", "wrong", Port).ExecuteSQLOnPHPInlineForUserPasswordChange("FLUSH PRIVILEGES;"));

            // Without the PHP 5.5 folder the connection's constructor throws exactly Exception,
            // which Assert.Throws requires; a later MySQLTests constructor restores the folder
            // through Install.Reset.
            Directory.Delete(Install.PathOf("bin/php/php5.5.38"), true);
            Assert.Throws<Exception>(() => new MySQLDBConnection("127.0.0.1", "mysql", "root", Password, Port));
        }
    }
}
