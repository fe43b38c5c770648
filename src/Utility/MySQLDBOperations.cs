/*
 * Wraps the bundled mysqldump.exe and mysql.exe to back up and restore databases as root, using
 * the port and password fixed at construction. A dump returns the tool's output as a string. An
 * import can go two ways: hand the file to RunMySql and judge the exit code, or start mysql.exe
 * with a shell-style "<" redirect in its arguments.
 */
using Ionic.Zip;
using System.Linq;

namespace MAMP.Utility
{
    public class MySQLDBOperations
    {
        int mysqlport;
        string mysqlpassword;

        public MySQLDBOperations(int mysqlport, string mysqlpassword)
        {
            this.mysqlport = mysqlport;
            this.mysqlpassword = mysqlpassword;
        }


        public string DoMySQLDumpDatabases(string databases)
        {
            // databases is a space-separated name list placed after --databases. For example,
            // "shop blog" yields "--databases  shop blog  ", and the extra spaces are harmless to
            // the argument split.
            string parameters = string.Format("-uroot -p{0} -P{1} --databases {2} ", this.mysqlpassword, this.mysqlport,
                      " " + databases + " ");
            // The whole dump comes back as one string, so its size is held in memory.
            return ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseMampPath(), Constants.mysqlfolder + "bin\\mysqldump.exe", parameters);
        }

        /// <summary>
        /// A non-zero result from RunMySql is logged as a failed import and gives false.
        /// </summary>
        public bool ImportMySQLDumpDatabases(string databaseImportFile)
        {
            string mysqlpath = Settings.GetBaseMampPath() + Constants.mysqlfolder + "bin\\mysql.exe";
            // RunMySql gets localhost, the stored port, root, the password, an empty string and
            // the file path. Only an exit code of 0 counts as success.
            if (ProcessStartHelper.RunMySql("localhost", this.mysqlport, "root", this.mysqlpassword, "", databaseImportFile, mysqlpath) != 0)
            {
                SimpleLogger.Add2LogDirectly("Error - no import of databases from import file from cloud.");
                return false;
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Imported databases from import file from cloud.");
            }

            return true;
        }

        public bool ImportMySQLDumpDatabasesRedirectInput(string databaseImportFile)
        {
            string parameters = string.Format(" -uroot -p{0} -P{1} < \"{2}\" ", this.mysqlpassword, this.mysqlport, databaseImportFile);
            ProcessStartHelper.DoShellExecuteCommandNonThreadRedirInput(Settings.GetBaseMampPath(), Constants.mysqlfolder + "bin\\mysql.exe", parameters);
            
            // Returns true whatever mysql does, because the helper's result is not read.
            return true;
        }


    }
}
