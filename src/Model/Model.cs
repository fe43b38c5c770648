/*
 * Holds the application's settings in three bindable classes that raise PropertyChanged so that
 * bound views refresh. Model keeps ports, startup options, dynamic-DNS credentials, PHP error and
 * log options, FastCGI, MySQL and SMTP values. Every Model setter except DataContextChangedState
 * and the three collection setters marks the model as changed before announcing its own property,
 * so a listener can tell that settings were edited. ModelEncryptionBox checks two code strings for
 * length and equality, and reports the problems through INotifyDataErrorInfo from a per-property
 * error dictionary. ModelPHPdata carries PHP version and cache lists together with the selected
 * IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using MAMP;

namespace MAMP.Model
{

    /// <summary>
    /// Each notifying setter runs three steps in the same order: store the value, set
    /// DataContextChangedState to true, then raise the property's own name. This means two
    /// PropertyChanged events arrive for every edit. No setter compares the old and new values, so
    /// assigning the same value again still marks the model changed and notifies. Nothing in this
    /// class resets the changed flag; it goes back to false only when a caller assigns false to
    /// DataContextChangedState.
    /// </summary>
    public class Model : INotifyPropertyChanged {

        /// <summary>
        /// Backing flag for DataContextChangedState; becomes true after the first notifying setter
        /// runs and stays true until it is explicitly cleared.
        /// </summary>
        private bool _dataContextChanged;

        //PHP
        private ObservableCollection<string> _phpCacheVersions;
        /// <summary>
        /// The backing collections are lazily created by their getters, so a reader never gets null
        /// even if nothing was assigned.
        /// </summary>
        private ObservableCollection<string> _phpVersions;
        private ObservableCollection<PHPVersion> _phpVersionsList;
        
        //MAMP
        private int _apacheport;
        /// <summary>
        /// Ports are plain ints with no range check in their setters; 0, negative values or values
        /// above 65535 are stored and announced like any other.
        /// </summary>
        private int _mysqlport;
        private int _sslport;

        private Boolean _SystemStartApacheMySQL;
        private Boolean _StartWhenMAMPStart;
        private Boolean _StopWhenMAMPStop;
        private Boolean _OpenStartPageOnMAMPStart;
        private String _logfilesdir;

        //WebServer DynDns
        private String _dyndnsusername;
        private String _dyndnspassword;
        
        //WebServer EasyDns
        private String _easydnsusername;
        private String _easydyndnspassword;

        //WebServer NoIp
        private String _noipusername;
        private String _noippassword;

        //php cache selection
        private int _phpCacheSelected;

        //php version selection
        private int _phpVersionSelected;

        private Boolean _phpErrorLog_startuperrors;

        //PHP-Error Log settings
        private Boolean _phpAllErrorsAndWarnings;
        private Boolean _PHPDispalyErrors;
        private Boolean _PHPDispalyWarnings;
        private Boolean _PHPDispalyNoticies;
        private Boolean _PHPDispalyOther;
        private string _PHPEnterOther;
        private Boolean _PHPDisplayTo;
        private Boolean _PHPLogTo;
        private string _logfilesPHP;

        //FastCGI values
        public Boolean _isFCGIModeEnabled;
        /// <summary>
        /// These two FastCGI fields are public, so writing them directly skips both PropertyChanged
        /// and the changed flag; only the properties further down notify.
        /// </summary>
        public Boolean _enableFCGIMode;

        //MySQL
        public Boolean _localmysqlonly;
        private string _mysqlerrorloglocation;

        //SMTP Settings
        private string _smtpdomain;
        /// <summary>
        /// The SMTP port is kept as text, so no numeric check happens here and an empty or
        /// non-numeric string is stored as given.
        /// </summary>
        private string _smtpport;
        private Boolean _authenticationsmtp;
        private string _usernamesmtp;
        private string _passwordsmtp;
        private Boolean _sslsmtp;

        //Logfiles
        private String _dnsservicelogfile;



        //start type defines how the service is started
        public int _DnsStartType;

        /// <summary>
        /// Occurs when objects last recorded value changes, and requests to be updated.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises its notification on every assignment, even when the value is already true.
        /// Because every other setter assigns true, listeners get a DataContextChangedState event
        /// on each edit, not just the first one.
        /// </summary>
        public Boolean DataContextChangedState
        {
            get { return _dataContextChanged; }
            set
            {
                _dataContextChanged = value;
                OnPropertyChanged("DataContextChangedState");
            }
        }
        /// <summary>
        /// The getter creates an empty collection on first read. The setter stores any value,
        /// including null, without raising PropertyChanged, so a bound view does not learn about a
        /// replaced collection on its own. If null is assigned, the next read creates a fresh empty
        /// collection.
        /// </summary>
        public ObservableCollection<string> PhpCacheVersions
        {
            get
            {
                if (_phpCacheVersions == null)
                    _phpCacheVersions = new ObservableCollection<string>();
                return _phpCacheVersions;
            }
            set
            {
                _phpCacheVersions = value;
            }
        }
        /// <summary>
        /// Same lazy-create and silent-set pattern as PhpCacheVersions; holds version names as
        /// plain strings.
        /// </summary>
        public ObservableCollection<string> PhpVersions
        {
            get
            {
                if (_phpVersions == null)
                    _phpVersions = new ObservableCollection<string>();
                return _phpVersions;
            }
            set
            {
                _phpVersions = value;
            }
        }
        /// <summary>
        /// Same pattern again, but holds PHPVersion objects instead of strings.
        /// </summary>
        public ObservableCollection<PHPVersion> phpVersionsList
        {
            get
            {
                if (_phpVersionsList == null)
                    _phpVersionsList = new ObservableCollection<PHPVersion>();
                return _phpVersionsList;
            }
            set
            {
                _phpVersionsList = value;
            }
        }
        /// <summary>
        /// Example: setting apacheport to 80 while it is already 80 still marks the model changed
        /// and raises both DataContextChangedState and apacheport.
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
                // Runs before the property's own notification, so a handler reacting to
                // "apacheport" already sees DataContextChangedState as true.
                DataContextChangedState = true;
                OnPropertyChanged("apacheport");
            }
        }
        public int mysqlport
        {
            get
            {
                return _mysqlport;
            }
            set
            {
                _mysqlport = value;
                DataContextChangedState = true;
                OnPropertyChanged("mysqlport");
            }
        }
        public int sslport
        {
            get
            {
                return _sslport;
            }
            set
            {
                _sslport = value;
                DataContextChangedState = true;
                OnPropertyChanged("sslport");
            }
        }
        public Boolean SystemStartApacheMySQL
        {
            get
            {
                return _SystemStartApacheMySQL;
            }
            set
            {
                _SystemStartApacheMySQL = value;
                DataContextChangedState = true;
                OnPropertyChanged("SystemStartApacheMySQL");
            }
        }
        public Boolean StartWhenMAMPStart
        {
            get
            {
                return _StartWhenMAMPStart;
            }
            set
            {
                _StartWhenMAMPStart = value;
                DataContextChangedState = true;
                OnPropertyChanged("StartWhenMAMPStart");
            }
        }
        public Boolean StopWhenMAMPStop
        {
            get
            {
                return _StopWhenMAMPStop;
            }
            set
            {
                _StopWhenMAMPStop = value;
                DataContextChangedState = true;
                OnPropertyChanged("StopWhenMAMPStop");
            }
        }
        public Boolean OpenStartPageOnMAMPStart
        {
            get
            {
                return _OpenStartPageOnMAMPStart;
            }
            set
            {
                _OpenStartPageOnMAMPStart = value;
                DataContextChangedState = true;
                OnPropertyChanged("OpenStartPageOnMAMPStart");
            }
        }
        public String logfilesdir
        {
            get
            {
                return _logfilesdir;
            }
            set
            {
                _logfilesdir = value;
                DataContextChangedState = true;
                OnPropertyChanged("logfilesdir");
            }
        }
        public String DynDNSUserName
        {
            get
            {
                return _dyndnsusername;
            }
            set
            {
                _dyndnsusername = value;
                DataContextChangedState = true;
                OnPropertyChanged("DynDNSUserName");
            }
        }
        public String DynDnsPassword
        {
            get
            {
                return _dyndnspassword;
            }
            set
            {
                _dyndnspassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("DynDnsPassword");
            }
        }
        public String EasyDynDnsUsername
        {
            get
            {
                return _easydnsusername;
            }
            set
            {
                _easydnsusername = value;
                DataContextChangedState = true;
                OnPropertyChanged("EasyDynDnsUsername");
            }
        }
        public String EasyDynDnsPassword
        {
            get
            {
                return _easydyndnspassword;
            }
            set
            {
                _easydyndnspassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("EasyDynDnsPassword");
            }
        }
        public String NoIpUsername
        {
            get
            {
                return _noipusername;
            }
            set
            {
                _noipusername = value;
                DataContextChangedState = true;
                OnPropertyChanged("NoIpUsername");
            }
        }
        public String NoIpPassword
        {
            get
            {
                return _noippassword;
            }
            set
            {
                _noippassword = value;
                DataContextChangedState = true;
                OnPropertyChanged("NoIpPassword");
            }
        }
        /// <summary>
        /// Stores an index or ID as given; no check ties it to the size of PhpCacheVersions.
        /// </summary>
        public int PhpCacheSelected
        {
            get
            {
                return _phpCacheSelected;
            }
            set
            {
                _phpCacheSelected = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpCacheSelected");
            }
        }
        /// <summary>
        /// Like PhpCacheSelected, nothing here checks the value against PhpVersions.
        /// </summary>
        public int PhpVersionSelected
        {
            get
            {
                return _phpVersionSelected;
            }
            set
            {
                _phpVersionSelected = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpVersionSelected");
            }
        }
        public Boolean PhpErrorLog_startuperrors
        {
            get
            {
                return _phpErrorLog_startuperrors;
            }
            set
            {
                _phpErrorLog_startuperrors = value;
                DataContextChangedState = true;
                OnPropertyChanged("PhpErrorLog_startuperrors");
            }
        }
        public Boolean PHPAllErrorsAndWarnings
        {
            get
            {
                return _phpAllErrorsAndWarnings;
            }
            set
            {
                _phpAllErrorsAndWarnings = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPAllErrorsAndWarnings");
            }
        }
        public Boolean PHPDispalyErrors
        {
            get
            {
                return _PHPDispalyErrors;
            }
            set
            {
                _PHPDispalyErrors = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyErrors");
            }
        }
        public Boolean PHPDispalyWarnings
        {
            get
            {
                return _PHPDispalyWarnings;
            }
            set
            {
                _PHPDispalyWarnings = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyWarnings");
            }
        }
        public Boolean PHPDispalyNoticies
        {
            get
            {
                return _PHPDispalyNoticies;
            }
            set
            {
                _PHPDispalyNoticies = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyNoticies");
            }
        }
        public Boolean PHPDispalyOther
        {
            get
            {
                return _PHPDispalyOther;
            }
            set
            {
                _PHPDispalyOther = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDispalyOther");
            }
        }
        public String PHPEnterOther
        {
            get
            {
                return _PHPEnterOther;
            }
            set
            {
                _PHPEnterOther = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPEnterOther");
            }
        }
        public Boolean PHPDisplayTo
        {
            get
            {
                return _PHPDisplayTo;
            }
            set
            {
                _PHPDisplayTo = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPDisplayTo");
            }
        }
        public Boolean PHPLogTo
        {
            get
            {
                return _PHPLogTo;
            }
            set
            {
                _PHPLogTo = value;
                DataContextChangedState = true;
                OnPropertyChanged("PHPLogTo");
            }
        }
        public String logfilesPHP
        {
            get
            {
                return _logfilesPHP;
            }
            set
            {
                _logfilesPHP = value;
                DataContextChangedState = true;
                OnPropertyChanged("logfilesPHP");
            }
        }
        /// <summary>
        /// Copies the new value into EnableFCGIMode through its property, so both flags end up
        /// equal. Example: assigning true raises DataContextChangedState, EnableFCGIMode,
        /// DataContextChangedState again, then IsFCGIModeEnabled, in that order. The link only goes
        /// one way: setting EnableFCGIMode alone leaves IsFCGIModeEnabled unchanged.
        /// </summary>
        public Boolean IsFCGIModeEnabled
        {
            get { return _isFCGIModeEnabled; }
            set
            {
                _isFCGIModeEnabled = value;
                // Goes through the property rather than the field, so EnableFCGIMode listeners are
                // notified too.
                EnableFCGIMode = _isFCGIModeEnabled;
                DataContextChangedState = true;
                OnPropertyChanged("IsFCGIModeEnabled");
            }
        }
        public Boolean EnableFCGIMode
        {
            get { return _enableFCGIMode; }
            set
            {
                _enableFCGIMode = value;
                DataContextChangedState = true;
                OnPropertyChanged("EnableFCGIMode");
            }
        }

        /// <summary>
        /// MySQL settings
        /// </summary>
        public Boolean localmysqlonly
        {
            get
            {
                return _localmysqlonly;
            }
            set
            {
                _localmysqlonly = value;
                DataContextChangedState = true;
                OnPropertyChanged("localmysqlonly");
            }
        }
        public string mysqlerrorloglocation
        {
            get
            {
                return _mysqlerrorloglocation;
            }
            set
            {
                _mysqlerrorloglocation = value;
                DataContextChangedState = true;
                OnPropertyChanged("mysqlerrorloglocation");
            }
        }

        /// <summary>
        /// DNS server settings
        /// </summary>
        public String dnsservicelogfile
        {
            get
            {
                return _dnsservicelogfile;
            }
            set
            {
                _dnsservicelogfile = value;
                DataContextChangedState = true;
                OnPropertyChanged("dnsservicelogfile");
            }
        }
        /// <summary>
        /// Any int is accepted; no range of start types is enforced here.
        /// </summary>
        public int DnsStartType
        {
            get
            {
                return _DnsStartType;
            }
            set
            {
                _DnsStartType = value;
                DataContextChangedState = true;
                OnPropertyChanged("DnsStartType");
            }
        }

        /// <summary>
        /// SMTP Settings
        /// </summary>
        public string smtpdomain
        {
            get
            {
                return _smtpdomain;
            }
            set
            {
                _smtpdomain = value;
                DataContextChangedState = true;
                OnPropertyChanged("smtpdomain");
            }
        }
        public string smtpport
        {
            get
            {
                return _smtpport;
            }
            set
            {
                _smtpport = value;
                DataContextChangedState = true;
                OnPropertyChanged("smtpport");
            }
        }
        public Boolean authenticationsmtp
        {
            get
            {
                return _authenticationsmtp;
            }
            set
            {
                _authenticationsmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("authenticationsmtp");
            }
        }
        public string usernamesmtp
        {
            get
            {
                return _usernamesmtp;
            }
            set
            {
                _usernamesmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("usernamesmtp");
            }
        }
        public string passwordsmtp
        {
            get
            {
                return _passwordsmtp;
            }
            set
            {
                _passwordsmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("passwordsmtp");
            }
        }
        public Boolean sslsmtp {
            get
            {
                return _sslsmtp;
            }
            set
            {
                _sslsmtp = value;
                DataContextChangedState = true;
                OnPropertyChanged("sslsmtp");
            }
        }

        /// <summary>
        /// Raises the change event
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(String name)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    //Validation
    public class ModelEncryptionBox : INotifyPropertyChanged, INotifyDataErrorInfo
    {

        /// <summary>
        /// Hold the two entered codes, which start as null, and the settings object passed to the
        /// constructor.
        /// </summary>
        private String _FirstCode;
        private String _SecondCode;
        private MAMPSettings _dataMAMP;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Setting FirstCode runs its checks in a fixed order: shorter than 16, then longer than
        /// 32, then different from SecondCode. The first check that fails replaces FirstCode's
        /// errors with a single message. If every check passes, the errors for both codes are
        /// cleared. A null value skips all the checks, so any earlier error for FirstCode stays in
        /// place. Example: a 20-character FirstCode while SecondCode is still null gets the match
        /// error.
        /// </summary>
        public string FirstCode
        {
            get { return _FirstCode; }
            set
            {
                _FirstCode = value;
                if (_FirstCode != null)
                {
                    // Length bounds are inclusive: 15 characters gives the minimum message, 33
                    // gives the maximum message, and 16 or 32 pass on to the match check.
                    if (_FirstCode.Length < 16)
                    {
                        List<string> propertyErrors = new List<string>();
                        propertyErrors.Add(Properties.Resources.Encryption_Min);
                        SetErrors("FirstCode", propertyErrors);
                    }
                    else if (_FirstCode.Length > 32)
                    {
                        List<string> propertyErrors = new List<string>();
                        propertyErrors.Add(Properties.Resources.Encryption_Max);
                        SetErrors("FirstCode", propertyErrors);
                    }
                    else if (_FirstCode != _SecondCode)
                    {
                        List<string> propertyErrors = new List<string>();
                        propertyErrors.Add(Properties.Resources.Encryption_Match);
                        SetErrors("FirstCode", propertyErrors);
                    }
                    else
                    {
                        ClearErrors("FirstCode");
                        // This branch is reached only when the two codes are equal, so
                        // SecondCode's error entry is cleared as well. That lets a matching pair
                        // validate cleanly no matter which box was typed in last.
                        if (_FirstCode == _SecondCode)
                        {
                            ClearErrors("SecondCode");
                        }
                    }
                }
                // Raised after validation, so ErrorsChanged for this property comes before its
                // PropertyChanged. It is raised even when the value is null.
                OnPropertyChanged("FirstCode");
            }
        }

        /// <summary>
        /// Mirrors FirstCode with the roles swapped. Example: FirstCode holds 20 characters with a
        /// match error, and SecondCode is then set to the same 20 characters. That reaches the else
        /// branch and clears both entries, leaving HasErrors false.
        /// </summary>
        public string SecondCode
        {
            get { return _SecondCode; }
            set
            {
                _SecondCode = value;
                if (_SecondCode != null)
                {
                    if (_SecondCode.Length < 16)
                    {
                        List<string> propertyErrors = new List<string>();
                        propertyErrors.Add(Properties.Resources.Encryption_Min);
                        SetErrors("SecondCode", propertyErrors);
                    }
                    else if (_SecondCode.Length > 32)
                    {
                        List<string> propertyErrors = new List<string>();
                        propertyErrors.Add(Properties.Resources.Encryption_Max);
                        SetErrors("SecondCode", propertyErrors);
                    }
                    else if (_FirstCode != _SecondCode)
                    {
                        List<string> propertyErrors = new List<string>();
                        propertyErrors.Add(Properties.Resources.Encryption_Match);
                        SetErrors("SecondCode", propertyErrors);
                    }
                    else
                    {
                        ClearErrors("SecondCode");
                        if (_FirstCode == _SecondCode)
                        {
                            ClearErrors("FirstCode");
                        }
                    }
                }
                OnPropertyChanged("SecondCode");
            }
        }

        /// <summary>
        /// Maps a property name to its list of messages. The setters only use the keys "FirstCode"
        /// and "SecondCode" and store one message each, so the map holds zero to two entries.
        /// </summary>
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        private int _NumberOfErrors;
        /// <summary>
        /// Counts properties that have errors, not individual messages. SetErrors and ClearErrors
        /// refresh it after every change to the dictionary.
        /// </summary>
        public int NumberOfErrors
        {
            get { return _NumberOfErrors; }
            set
            {
                _NumberOfErrors = value;
                OnPropertyChanged("NumberOfErrors");
            }
        }

        /// <summary>
        /// Assigning dataMAMP here raises PropertyChanged before anyone can subscribe, so that
        /// notification goes unseen. Both codes start as null with no errors.
        /// </summary>
        public ModelEncryptionBox(MAMPSettings data)
        {
            dataMAMP = data;
        }

        /// <summary>
        /// Stores the settings object passed in and notifies on replacement; none of the code
        /// validation here reads it.
        /// </summary>
        public MAMPSettings dataMAMP
        {
            get
            {
                return _dataMAMP;
            }
            set
            {
                _dataMAMP = value;
                OnPropertyChanged("dataMAMP");
            }
        }

        /// <summary>
        /// Raises the change event
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Removing first is needed because Dictionary.Add throws on a duplicate key. Removing a
        /// key that is absent simply returns false.
        /// </summary>
        private void SetErrors(string propertyName, List<string> propertyErrors)
        {
            // Clear any errors that already exist for this property
            errors.Remove(propertyName);

            // Add the list collection for the specified property
            this.errors.Add(propertyName, propertyErrors);

            // Updated before ErrorsChanged is raised, so handlers that read NumberOfErrors or
            // HasErrors see the new state.
            NumberOfErrors = errors.Count;
            // Raise the ErrorsChanged event.
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this,
                    new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// For a null or empty name, this returns the dictionary's Values, which is an enumerable
        /// of message lists rather than a flat list of strings. For a name with no entry, it
        /// returns null instead of an empty sequence.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            // Provide all the error collections.
            if (string.IsNullOrEmpty(propertyName))
            {
                return this.errors.Values;
            }

            if (this.errors.ContainsKey(propertyName))
            {
                return this.errors[propertyName];
            }

            return null;
        }

        /// <summary>
        /// Derived from the dictionary on every read. No PropertyChanged is raised for it, so
        /// consumers learn of changes through ErrorsChanged or NumberOfErrors.
        /// </summary>
        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }
        /// <summary>
        /// Raises ErrorsChanged and refreshes the count even when the property had no entry to
        /// remove.
        /// </summary>
        private void ClearErrors(string propertyName)
        {
            // Remove the error list for this property.
            errors.Remove(propertyName);

            NumberOfErrors = errors.Count;
            // Raise the ErrorsChanged event.
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Used for Model PHP
    /// </summary>
    public class ModelPHPdata : INotifyPropertyChanged
    {
        private ObservableCollection<PHPVersion> _phpVersions;
        /// <summary>
        /// Plain holder with no notification; a replaced collection is not announced to bindings.
        /// </summary>
        public ObservableCollection<PHPVersion> phpVersions
        {
            get
            {
                return _phpVersions;
            }
            set
            {
                _phpVersions = value;
            }
        }
        private ObservableCollection<PHPCacheVersions> _phpCaches;
       
        /// <summary>
        /// Same silent setter as phpVersions.
        /// </summary>
        public ObservableCollection<PHPCacheVersions> phpCaches
        {
            get
            {
                return _phpCaches;
            }
            set
            {
                _phpCaches = value;
            }                
        }
        private int _PHPCacheID;
        /// <summary>
        /// Unlike the Model setters, these ID setters notify but have no changed flag to mark.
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
                OnPropertyChanged("PHPCacheID");
            }
        }
        private int _PHPVersionID;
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
        /// Both collections start empty here, so they are non-null unless a caller later assigns
        /// null.
        /// </summary>
        public ModelPHPdata() 
        {
            phpVersions = new ObservableCollection<PHPVersion>();
            phpCaches = new ObservableCollection<PHPCacheVersions>();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
