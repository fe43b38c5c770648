/*
 * Runs MySQL work through the bundled PHP interpreter rather than a database driver. The
 * constructors store the connection settings, and Initialize asks PHPSettings once for the PHP
 * version folder and ini path. Each query is placed into a MySQLiPHPConstants template with
 * string.Format, taking the password as {0}, the port as {1} and the query as {2}. The result then
 * runs in one of two ways: as an inline -r command whose printed output is parsed as JSON, or as a
 * saved .php file run with -f, which counts as a success when its output ends in OK.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MAMP.Utility
{
    internal class MySQLDBConnection
    {
        /// <summary>
        /// Host, database and user are stored here, but only password and port are formatted into
        /// the templates by the methods below.
        /// </summary>
        string server;

        string database;
        string uid;
        string password;
        private int port;

        /// <summary>
        /// Set once by Initialize and reused by every query method on this instance.
        /// </summary>
        private string phpversion { get; set; }
        private string phpIniPath { get; set; }

        private PHPSettings phpExec { get; set; }

        private string inisuffix = "";

        //Constructor
        public MySQLDBConnection(string host, string database, string user, string password, int mysqlport)
        {
            server = host;
            this.database = database;
            uid = user;
            this.password = password;
            this.port = mysqlport;
            // Initialize runs last in both constructors, so phpversion and phpIniPath are filled
            // before any query method can run.
            Initialize();
        }

        public MySQLDBConnection()
        {
            server = "127.0.0.1";
            port = 3306;
            database = "mysql";
            uid = "root";
            password = "";
            Initialize();
        }

        /// <summary>
        /// Only the constructors call this, so an existing instance keeps the PHP version and ini
        /// path it read at creation, even if the PHP settings change later.
        /// </summary>
        void Initialize()
        {
            SimpleLogger.Add2LogDirectly("Initialize PHP command MySQL interface.");
            this.phpExec = new PHPSettings();
            this.phpversion = this.phpExec.GetExecPHPVersion();
            this.phpIniPath = this.phpExec.GetExecPHPIni();
        }

        /// <summary>
        /// The GUID in the file name keeps concurrent calls from writing over each other's script.
        /// -f runs that file and -c picks the ini. True only when the script's output ends with OK.
        /// A failed save throws instead of returning false.
        /// </summary>
        public bool ExecuteSQLonPHPInlineCommand(string phpVer, string phpinline, string phpini)
        {
            SimpleLogger.Add2LogDirectly("Executing PHP file command .");

            var dir = Settings.GetCurrentUserExecutePHPFolder();
            // The folder string is joined without adding a separator, so it must already end with
            // one.
            var phpExecutingFile = dir + "file-" + System.Guid.NewGuid().ToString() + ".php";
            string output;
            if (FileManager.SaveTextToFile(phpExecutingFile, phpinline))
            {
                SimpleLogger.Add2LogDirectly("PHP command file execution from file.");
                output = ProcessStartHelper.DoShellExecuteCommandBlockingUIAsString(Settings.GetBaseMampPath(), "bin\\php\\" + phpVer + "\\php.exe", " -f \"" + phpExecutingFile + "\" -c \"" + phpini + "\"");
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not create php file for inline execution!");
                throw new Exception("Could not create php file for inline execution!");
            }

            // TrimEnd drops trailing whitespace and newlines before the check. For example,
            // "Connected\nOK\r\n" gives true, while "OK, done" gives false.
            return output.TrimEnd().EndsWith("OK");
        }

        public string ExecutePHPCommandOnFly(string phpVer , string phpcommands ,string phpini)
        {
            SimpleLogger.Add2LogDirectly("Executing php command on the fly.");
            // phpcommands is wrapped in double quotes after -r, so a double quote inside it would
            // end the argument early. The raw standard output is returned unparsed.
            return  ProcessStartHelper.DoShellExecuteCommandBlockingUIAsString(Settings.GetBaseMampPath(), "bin\\php\\" + phpVer + "\\php.exe", " -r \"" + phpcommands + "\" -c \"" + phpini + "\"");
        }

        //Test Connection
        public bool TestConnection() //this implentation just return ok
        {
            return true;
        }

        //open connection to database
        private bool OpenConnection() //this implentation just return ok
        {
            return true;
        }

        //Close connection
        private bool CloseConnection() //this implentation just return ok
        {
            return true;
        }


        //Select statement
        public DataTable SelectToDataTableShowDatabases()
        {
            var query = "show databases;";
            SimpleLogger.Add2LogDirectly("Executing show databases in script enviroment.");
            var dt = new DataTable();
            // The query fills slot {2} of a template that takes no database name.
            var phpcommands = string.Format(MAMP.Utility.MySQLModel.MySQLiPHPConstants.selectPHPNoDatabaseAsString, password, port.ToString(), query);
        
            var res = ExecutePHPCommandOnFly(phpversion, phpcommands, phpIniPath);
            // The output must be a JSON array of objects with a Database property. Empty output
            // deserializes to null, and non-JSON output throws from JsonConvert to the caller.
            var databases = JsonConvert.DeserializeObject<List<MySQLModel.MySQLDatabase>>(res);
            // On null, the table is returned with no columns at all, not an empty Database column.
            if (databases != null)
            {
                SimpleLogger.Add2LogDirectly("Databse list count: " + databases.Count);
                dt.Columns.Add("Database");
                // Each entry becomes one row, so the count logged above equals the row count.
                foreach (var item in databases)
                {
                    var row = dt.NewRow();
                    row["Database"] = item.Database;
                    dt.Rows.Add(row);
                }

          
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Databse list is null? MySQL not working?");
            }
            
            return dt;
        }

        public bool ExecuteSQLOnPHPInlineForUserPasswordChange(string query)
        {
            SimpleLogger.Add2LogDirectly("Executing query password change.");
            // The current password is used to connect, and this method does not replace the stored
            // password after the query runs.
            var phpScript = string.Format(MAMP.Utility.MySQLModel.MySQLiPHPConstants.selectPHPNoDatabaseChangeUserPassword,
                        password,
                        port.ToString(),
                        query
                        );

            // False when the script could not connect or the query failed. A script file that
            // cannot be saved reaches the caller as an exception.
            if (ExecuteSQLonPHPInlineCommand(phpversion, phpScript, phpIniPath))
                return true;

            return false;
        }
    }
}
