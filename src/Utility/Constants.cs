namespace MAMP.Utility
{
    /// <summary>
    /// Names shared across the program: paths relative to the install folder (each folder ends
    /// with a backslash), process, service and application names, and the directive prefixes the
    /// Parser looks for.
    /// </summary>
    public static class Constants
    {
        // Application and registry names
        public const string appName = "MAMP";
        public const string appNamePRO = appName + " PRO";
        public const string appSysTray = appName + "SysTray";
        public const string appServprocManagment = "servprocManagment" + appName;
        public const string companyName = "calmero";
        public const string registryCurrentUser = "HKEY_CURRENT_USER";
        public const string registrySoftwareBranch = "Software";
        public const string registryLanguage = "Language";
        public const string registryIsFree = "IsFree";
        public const string registryMAMPPathKey = "Path";
        public const string MAMPDefaultpath = @"C:\" + appName + @"\";
        public const string mampFreeLogFile = "mamp.log";

        // Servers: the web-server ids of the WebServer setting, process and folder names
        public const string apache_app = "apache";
        public const string nginx_app = "nginx";
        public const string mysql_app = "mysql";
        public const string APP_MYSQL = "mysql";
        public const string PROC_APACHE = "httpd";
        public const string PROC_MYSQL = "mysqld";
        public const string PROC_NGINX = "nginx";
        public const string PROC_PHP_CGI = "php-cgi";

        // Windows services and the event log
        public const string apacheservicename = appName + "Apache";
        public const string mysqlservicename = appName + "MySQL";
        public const string serviceNameMampDNS = appName + "DNS";
        public const string servicenamemamppro = appName + "PROService";
        public const string servicenameemailrelay = appName + "EmailRelay";
        public const string eventLog_Application = "Application";
        public static readonly string eventLog_apacheservice = apacheservicename.ToLower();

        // Paths relative to the install folder
        public const string mainconfPath = @"conf\";
        public const string mainlogsPath = @"logs\";
        public const string apacheconfpath = @"conf\apache\httpd.conf";
        public const string apacheconftemplatepath = @"conf\apache\httpd{0}.conf";
        public const string mysqlconfpath = @"conf\mysql\my.ini";
        public const string nginxConfPath = @"conf\nginx\nginx.conf";
        public const string mysqlfolder = @"bin\mysql\";
        public const string phpMyAdminFolder = @"bin\phpMyAdmin\";
        public const string phpMyAdmin5Folder = @"bin\phpMyAdmin5\";
        public const string apacheprocesspidpath = @"bin\apache\logs\httpd.pid";
        public const string NginxProcessPidPath = @"bin\nginx\logs\nginx.pid";
        public const string mysqlprocesspidpath = @"db\mysql\";
        public const string mysqlDbBackup = @"db\backup\";

        // MySQL data upgrade: {0} user (its password is the same after the first start), {1} port
        public const string mysqlCmdUpgradeMysqlCommand = "--host=127.0.0.1 --port={1} --user={0} --password={0} --force";
        public const string MySQLDBVersionFileNameSimple = "dbversion.txt";
        public const string MySQLVersion57 = "5.7";

        // Directive prefixes of nginx.conf, spaced as the shipped file lays them out
        public const string NginxPortListen = "listen       ";
        public const string NginxDocRootText = "root           ";
        public const string NginxPidPath = "pid        ";
        public const string NginxAccessLogPath = "access_log  ";
        public const string NginxErrorLogPath = "error_log  ";
        public const string NginxAliasDocRootPath = "alias ";
        public const string NginxPHPCGIPath = "fastcgi_pass ";

        // Apache LoadFile lines
        public const string LoadFileStatement = "LoadFile \"{0}\"";
        public const string PythonDllPathDirective = "LoadFile \"[^\"]*python[^\"]*\\.dll\"";
        public const string PerlDllPathDirective = "LoadFile \"[^\"]*perl[^\"]*\\.dll\"";

        // Cloud archive and its parts
        public const string CloudCacheDirectory = "cloudcache";
        public const string MAMPCloudArchiveFile = "localhost";
        public const string LocalhostCloudName = MAMPCloudArchiveFile + ".zip";
        public const string LocalhostCloudEncryptedName = MAMPCloudArchiveFile + ".encrypted.zip";
        public const string MAMPCloudArchiveFolder = @"archive\";
        public const string CloudSettingsFile = "settings.json";
        public const string CloudVersionFile = "version.txt";
        public const string CloudDocumentRootZipFile = "documentroot.zip";
        public const string CloudDatabasesZipFile = "databases.zip";
        public const string CloudDatabasesFile = "databases.sql";

        // Vendor site: banner data ({0} short program version), tour and the host that tells
        // whether the internet is reachable
        public const string mampdownloadsite = "www.vendor.example";
        public const string urlBannerData = "https://" + mampdownloadsite + "/banner/{0}/banner.json";
        public const string TourWindowURL = "https://" + mampdownloadsite + "/tour/";
        public const string TourWindowTourMAMPPro = "tour";
    }
}
