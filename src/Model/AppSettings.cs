namespace MAMP.Model
{
    using System.ComponentModel;

    /// <summary>
    /// Settings model bound to the settings views. Only properties with a backing field raise
    /// PropertyChanged and set ModelChanged. Auto-properties, such as the mail, dynamic DNS and PHP
    /// log settings, change silently and never mark the model as changed.
    /// </summary>
    public class AppSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// PHPCacheID and phpcache are stored independently. Neither setter touches the other, so a
        /// change to one leaves the other as it was.
        /// </summary>
        private int _PHPCacheID;

        /// <summary>
        /// PHPVersionID and phpversion are likewise independent; setting one does not update the
        /// other.
        /// </summary>
        private int _PHPVersionID;

        private string _serveradmin;

        private string _servername;

        private int _apacheport;

        private int _mysqlport;

        private int _sslport;

        private int _smtpRelayPort;

        private string _mysqlpassword;

        private string _DocumentRoot;

        private bool _SystemStartApacheMySQL;

        private bool _StartWhenMAMPStart;

        private bool _StopWhenMAMPStop;

        private bool _OpenStartPageOnMAMPStart;

        private bool _ClearLogsOnStartup;

        private bool _TrayStartOnSystemStart;

        private string _StartPageForMAMP;

        private bool _CheckForMAMPPro;

        private int _DnsUpdateInterval;

        /// <summary>
        /// This field is public, so writing it directly skips the AskToUpdate setter: no
        /// PropertyChanged is raised and ModelChanged is not set. The same holds for
        /// _InvalidDocumentRoot and _InvalidIPAddress.
        /// </summary>
        public bool _AskToUpdate;

        public bool _InvalidDocumentRoot;

        private bool _IsXDebugEnabled;

        public bool _InvalidIPAddress;

        private bool _IgnoreMAMPServers;

        private string _phpversion;

        private string _phpcache;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the constructor sets this to false, and OnPropertyChanged only ever sets it to
        /// true. The code that saves the settings is responsible for resetting it.
        /// </summary>
        public bool ModelChanged { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public AppSettings()
        {
            // Object initializers run after this constructor, so any notifying property set in an
            // initializer turns ModelChanged back to true. Callers that load stored values this
            // way need to clear the flag afterwards.
            ModelChanged = false;
        }

        /// <summary>
        /// id in db
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// true if the FCGI mode is enabled
        /// </summary>
        public bool IsFCGIModeEnabled { get; set; }

        /// <summary>
        /// if the Enable PHP FastCGI instead of Apache module (php_module) is enabled: Enable
        /// </summary>
        public bool EnableFCGIMode { get; set; }

        /// <summary>
        /// Selected PHP Cache Selected from DropdownList
        /// </summary>
        public int PHPCacheID
        {
            get
            {
                return _PHPCacheID;
            }

            set
            {
                _PHPCacheID = value;
                // The string must match the property name exactly, or bindings to this property
                // are not refreshed.
                OnPropertyChanged("PHPCacheID");
            }
        }

        /// <summary>
        /// Selected PHP Version Selected from Dropdownlist
        /// </summary>
        public int PHPVersionID
        {
            get
            {
                return _PHPVersionID;
            }

            set
            {
                _PHPVersionID = value;
                OnPropertyChanged("PHPVersionID");
            }
        }

        /// <summary>
        /// smtp domain for mails
        /// </summary>
        public string smtpdomain { get; set; }

        /// <summary>
        /// port for mails to use
        /// </summary>
        public string smtpport { get; set; }

        /// <summary>
        /// is smtp authentication enabled
        /// </summary>
        public bool smtpauthentication { get; set; }

        /// <summary>
        /// username for authentication
        /// </summary>
        public string smtpusername { get; set; }

        /// <summary>
        /// password for authentication
        /// </summary>
        public string smtppassword { get; set; }

        /// <summary>
        /// is ssl used to send mails
        /// </summary>
        public bool smtpssl { get; set; }

        /// <summary>
        /// logfile for mails to send
        /// </summary>
        public string smtplogfile { get; set; }

        /// <summary>
        /// log startup errors
        /// </summary>
        public bool PhpErrorLog_startuperrors { get; set; }

        /// <summary>
        /// log all errors and warnings
        /// </summary>
        public bool PHPAllErrorsAndWarnings { get; set; }

        /// <summary>
        /// log all errors
        /// </summary>
        public bool PHPDispalyErrors { get; set; }

        /// <summary>
        /// log all warnings
        /// </summary>
        public bool PHPDispalyWarnings { get; set; }

        /// <summary>
        /// log all notices
        /// </summary>
        public bool PHPDispalyNoticies { get; set; }

        /// <summary>
        /// log all other
        /// </summary>
        public bool PHPDispalyOther { get; set; }

        /// <summary>
        /// to customformat usefull for creating your own settings in php.ini
        /// </summary>
        public string PHPEnterOther { get; set; }

        /// <summary>
        /// log to smtpdomain
        /// </summary>
        public bool PHPDisplayTo { get; set; }

        /// <summary>
        /// log to logfilesPHP
        /// </summary>
        public bool PHPLogTo { get; set; }

        /// <summary>
        /// logfile to log to
        /// </summary>
        public string logfilesPHP { get; set; }

        /// <summary>
        /// username for dynDns service
        /// </summary>
        public string DynDNSUserName { get; set; }

        /// <summary>
        /// password for dyndns service
        /// </summary>
        public string DynDnsPassword { get; set; }

        /// <summary>
        /// username easydyndns
        /// </summary>
        public string EasyDynDnsUsername { get; set; }

        /// <summary>
        /// password for easydyndns
        /// </summary>
        public string EasyDynDnsPassword { get; set; }

        /// <summary>
        /// username for NoIP
        /// </summary>
        public string NoIpUsername { get; set; }

        /// <summary>
        /// password for NoIp
        /// </summary>
        public string NoIpPassword { get; set; }

        /// <summary>
        /// username/email for Dnsomatic service
        /// </summary>
        public string DnsOMaticUsername { get; set; }

        /// <summary>
        /// password for DnsOmatic Service
        /// </summary>
        public string DnsOMaticPassword { get; set; }

        /// <summary>
        /// admin email for apache
        /// </summary>
        public string serveradmin
        {
            get
            {
                return _serveradmin;
            }

            set
            {
                _serveradmin = value;
                OnPropertyChanged("serveradmin");
            }
        }

        /// <summary>
        /// serverrname and port online localhost:port
        /// </summary>
        public string servername
        {
            get
            {
                return _servername;
            }

            set
            {
                _servername = value;
                OnPropertyChanged("servername");
            }
        }

        /// <summary>
        /// port used by apache
        /// </summary>
        public int apacheport
        {
            get
            {
                return _apacheport;
            }

            set
            {
                _apacheport = value;
                OnPropertyChanged("apacheport");
            }
        }

        /// <summary>
        /// port used by mysql
        /// </summary>
        public int mysqlport
        {
            get
            {
                return _mysqlport;
            }

            set
            {
                _mysqlport = value;
                OnPropertyChanged("mysqlport");
            }
        }

        /// <summary>
        /// Port for SSL
        /// </summary>
        public int sslport
        {
            get
            {
                return _sslport;
            }

            set
            {
                _sslport = value;
                OnPropertyChanged("sslport");
            }
        }

        /// <summary>
        /// port for local smtp proxy
        /// </summary>
        public int smtpRelayPort
        {
            get
            {
                return _smtpRelayPort;
            }

            set
            {
                _smtpRelayPort = value;
                OnPropertyChanged("smtpRelayPort");
            }
        }

        /// <summary>
        /// password for mysql
        /// </summary>
        public string mysqlpassword
        {
            get
            {
                return _mysqlpassword;
            }

            set
            {
                _mysqlpassword = value;
                OnPropertyChanged("mysqlpassword");
            }
        }

        /// <summary>
        /// DocumentRoot
        /// </summary>
        public string DocumentRoot
        {
            get
            {
                return _DocumentRoot;
            }

            set
            {
                _DocumentRoot = value;
                OnPropertyChanged("DocumentRoot");
            }
        }

        /// <summary>
        /// start apache and mysql when os started
        /// </summary>
        public bool SystemStartApacheMySQL
        {
            get
            {
                return _SystemStartApacheMySQL;
            }

            set
            {
                _SystemStartApacheMySQL = value;
                OnPropertyChanged("SystemStartApacheMySQL");
            }
        }

        /// <summary>
        /// start apache and mysql when mamp is startet
        /// </summary>
        public bool StartWhenMAMPStart
        {
            get
            {
                return _StartWhenMAMPStart;
            }

            set
            {
                _StartWhenMAMPStart = value;
                OnPropertyChanged("StartWhenMAMPStart");
            }
        }

        /// <summary>
        /// stop apache and mysql when mamp is closed
        /// </summary>
        public bool StopWhenMAMPStop
        {
            get
            {
                return _StopWhenMAMPStop;
            }

            set
            {
                _StopWhenMAMPStop = value;
                OnPropertyChanged("StopWhenMAMPStop");
            }
        }

        /// <summary>
        /// open the start page in the browser when mamp is started
        /// </summary>
        public bool OpenStartPageOnMAMPStart
        {
            get
            {
                return _OpenStartPageOnMAMPStart;
            }

            set
            {
                _OpenStartPageOnMAMPStart = value;
                OnPropertyChanged("OpenStartPageOnMAMPStart");
            }
        }

        /// <summary>
        /// if this is true, the logfiles are cleared on startup
        /// </summary>
        public bool ClearLogsOnStartup
        {
            get
            {
                return _ClearLogsOnStartup;
            }

            set
            {
                _ClearLogsOnStartup = value;
                OnPropertyChanged("ClearLogsOnStartup");
            }
        }

        /// <summary>
        /// if true starts the mamp tray manager when the os was started
        /// </summary>
        public bool TrayStartOnSystemStart
        {
            get
            {
                return _TrayStartOnSystemStart;
            }

            set
            {
                _TrayStartOnSystemStart = value;
                OnPropertyChanged("TrayStartOnSystemStart");
            }
        }

        /// <summary>
        /// page to open on mamp start
        /// </summary>
        public string StartPageForMAMP
        {
            get
            {
                return _StartPageForMAMP;
            }

            set
            {
                _StartPageForMAMP = value;
                OnPropertyChanged("StartPageForMAMP");
            }
        }

        /// <summary>
        /// if true, check for mamp pro on mamp start
        /// </summary>
        public bool CheckForMAMPPro
        {
            get
            {
                return _CheckForMAMPPro;
            }

            set
            {
                _CheckForMAMPPro = value;
                OnPropertyChanged("CheckForMAMPPro");
            }
        }

        /// <summary>
        /// logdir for log files
        /// </summary>
        public string logfilesdir { get; set; }

        /// <summary>
        /// accept only local connect to mysql
        /// </summary>
        public bool localmysqlonly { get; set; }

        /// <summary>
        /// logfile for error and warnings in mysql
        /// </summary>
        public string mysqlerrorloglocation { get; set; }

        /// <summary>
        /// logfile for dns services
        /// </summary>
        public string dnsservicelogfile { get; set; }

        /// <summary>
        /// start type of the dns client
        /// </summary>
        public int DnsStartType { get; set; }

        /// <summary>
        /// dns update interval for dns client
        /// </summary>
        public int DnsUpdateInterval
        {
            get
            {
                return _DnsUpdateInterval;
            }

            set
            {
                _DnsUpdateInterval = value;
                OnPropertyChanged("DnsUpdateInterval");
            }
        }

        /// <summary>
        /// true ask to update mamp, otherwise update directly
        /// </summary>
        public bool AskToUpdate
        {
            get
            {
                return _AskToUpdate;
            }

            set
            {
                _AskToUpdate = value;
                OnPropertyChanged("AskToUpdate");
            }
        }

        /// <summary>
        /// is the document root directory valid? true invalid
        /// </summary>
        public bool InvalidDocumentRoot
        {
            get
            {
                return _InvalidDocumentRoot;
            }

            // Validation flags also go through OnPropertyChanged. Setting InvalidDocumentRoot or
            // InvalidIPAddress therefore marks the model as changed even though no setting was
            // edited.
            set
            {
                _InvalidDocumentRoot = value;
                OnPropertyChanged("InvalidDocumentRoot");
            }
        }

        /// <summary>
        /// true if xdebug is activated.
        /// </summary>
        public bool IsXDebugEnabled
        {
            get
            {
                return _IsXDebugEnabled;
            }

            set
            {
                _IsXDebugEnabled = value;
                OnPropertyChanged("IsXDebugEnabled");
            }
        }

        /// <summary>
        /// is the ipaddress valid? true invalid
        /// </summary>
        public bool InvalidIPAddress
        {
            get
            {
                return _InvalidIPAddress;
            }

            set
            {
                _InvalidIPAddress = value;
                OnPropertyChanged("InvalidIPAddress");
            }
        }

        /// <summary>
        /// true if other mamp servers are ignored
        /// </summary>
        public bool IgnoreMAMPServers
        {
            get
            {
                return _IgnoreMAMPServers;
            }

            set
            {
                _IgnoreMAMPServers = value;
                OnPropertyChanged("IgnoreMAMPServers");
            }
        }

        /// <summary>
        /// selected php version
        /// </summary>
        public string phpversion
        {
            get
            {
                return _phpversion;
            }

            set
            {
                _phpversion = value;
                OnPropertyChanged("phpversion");
            }
        }

        /// <summary>
        /// selected php cachdriver
        /// </summary>
        public string phpcache
        {
            get
            {
                return _phpcache;
            }

            set
            {
                _phpcache = value;
                OnPropertyChanged("phpcache");
            }
        }

        /// <summary>
        /// Notifies the UI for a property change and marks the model as changed
        /// </summary>
        /// <param name="name">Param of propertyname</param>
        protected void OnPropertyChanged(string name)
        {
            // ModelChanged is set before the event fires, so handlers that read it already see
            // true. It is set on every call, even when a property is given the value it already
            // had, because no setter compares the old and new values.
            ModelChanged = true;
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler is not null)
            {
                // Handlers run synchronously inside the setter, before the setter returns.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
