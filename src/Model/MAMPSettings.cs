/*
 * Serves as the bindable model for MAMP's main window, mixing saved settings with runtime status
 * such as the running state, cloud subscription flags, MySQL version data and banner content. Most
 * setters store the value and call OnPropertyChanged, which sorts each property name into one of
 * two dirty flags, or neither, before raising PropertyChanged. A few setters go further:
 * IsCloudActive and MyWebLink write to Settings.SaveAppSetting, MyWebLink also hands the new link
 * to an optional callback, and setting IsCloudExpired to true clears IsCloudTrialAvailable. Equals
 * compares a fixed subset of settings against another instance, so callers can tell whether the
 * user-facing configuration differs.
 */
namespace MAMP.Model
{
    using MAMP.Utility;

    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using static MAMP.Utility.NetworkHelper;

    public class MAMPSettings : INotifyPropertyChanged, IEquatable<MAMPSettings>
    {
        /// <summary>
        /// Callback that SaveWebApps invokes with the new web link; it stays null when the
        /// parameterless constructor is used, and then only the setting is saved.
        /// </summary>
        private HandleRequestWithStringParam handleForWebLink;

        private int _PHPCacheID;

        private int _PHPVersionID;

        private int _apacheport;
        private int _mysqlport;
        private int _nginxport;
        private string _DocumentRoot;
        /// <summary>
        /// Starts as an empty array rather than null, so bindings and callers can enumerate
        /// CloudItems before anything is assigned.
        /// </summary>
        private string[] _CloudItems = Enumerable.Empty<string>().ToArray();
        private bool _SystemStartApacheMySQL;
        private bool _StartWhenMAMPStart;
        private bool _StopWhenMAMPStop;
        private bool _OpenStartPageOnMAMPStart;
        private bool _CheckForMAMPPro;
        private bool _IsMenuVisibile;
        private bool _IsMySQLActiveProcess;
        private string _StartPageForMAMP;
        private string _StopMysqlCommand;
        private string _CheckMysqlCommand;
        private string _RepairMysqlCommand;
        private string _UpgradeMysqlCommand;
        private string _PHPMin;
        private string _PHPMax;
        private string _appversion;
        private bool _IsRunning;
        private string _WebServer;
        private bool _UpdateAccessRights;
        private string _TransferMessages;
        /// <summary>
        /// Defaults to true, so a trial counts as available until IsCloudExpired is set to true or
        /// this property is set directly.
        /// </summary>
        private bool _IsCloudTrialAvailable = true;
        private int _MySQLOldDBVersion;
        private int _MySQLDBVersion;
        private string _MySQLDbVersionAsText;
        private string _MySQLDbPath;
        private BannerData _bannerData;
        private byte[] _bannerByteArrayImage;
        private CloudProviders.CloudProvider _selectedCloudProvider;
        private bool _IsCloudActive;
        private bool _IsCloudBought;
        private bool _IsCloudExpired;
        private string _CloudDatabase;
        private int _CloudDaysLeft;
        private bool _IsCloudEncrypted;
        private string _CloudEncryptionKey;
        private bool _IsInternetConnected;
        /// <summary>
        /// Public field: assigning it directly skips the PropertyChanged notification that the
        /// Databases setter raises.
        /// </summary>
        public ObservableCollection<string> _Databases;
        private string _MyWebLink;
        private double _PopUpHorizontalOffset;
        private bool _IsFinishedInitialization;
        /// <summary>
        /// Public field: assigning it directly skips the CollectionChanged rewiring in the
        /// CloudFiles setter, so the old collection keeps its handler and the new one gets none.
        /// </summary>
        public ObservableCollection<Dropbox.Api.Files.Metadata> _CloudFiles;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        /// <summary>
        /// Set to true by OnPropertyChanged for every name that is neither a basic setting nor a
        /// runtime-status name; within this class only the constructor sets it back to false.
        /// </summary>
        public bool ModelChanged { get; set; }

        /// <summary>
        /// Set to true by OnPropertyChanged only for the start/stop, start-page, MAMP Pro check and
        /// cloud configuration names; within this class only the constructor clears it.
        /// </summary>
        public bool BasicSettingsChanged { get; set; }

        #endregion Properties

        #region Contructors

        public MAMPSettings()
        {
            ModelChanged = false;
            BasicSettingsChanged = false;

            // The getter creates the collection, so this subscribes to the initial instance. The
            // setter moves the handler to a collection assigned later.
            CloudFiles.CollectionChanged += CloudFiles_CollectionChanged;
        }
        /// <summary>
        /// Any add, remove or reset in CloudFiles raises "CloudFiles", and because that name is not
        /// excluded in OnPropertyChanged, it also sets ModelChanged to true.
        /// </summary>
        private void CloudFiles_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CloudFiles");
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the flags are cleared and the CloudFiles
        /// subscription exists before the callback is stored.
        /// </summary>
        public MAMPSettings(HandleRequestWithStringParam handleForWebLink) : this()
        {
            this.handleForWebLink = handleForWebLink;
        }
        #endregion

        #region Properties
        public long id { get; set; }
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
        /// These auto-properties raise no PropertyChanged and never touch ModelChanged, so changes
        /// to them are invisible to bindings and to the dirty flags.
        /// </summary>
        public string serveradmin { get; set; }
        public string servername { get; set; }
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
        public int nginxport
        {
            get
            {
                return _nginxport;
            }
            set
            {
                _nginxport = value;
                OnPropertyChanged("nginxport");
            }
        }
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

        public bool IsMenuVisibile
        {
            get
            {
                return _IsMenuVisibile;
            }
            set
            {
                _IsMenuVisibile = value;
                OnPropertyChanged("IsMenuVisibile");
            }
        }

        /// <summary>
        /// true, if mysql has some action, init with false.
        /// </summary>
        public bool IsMySQLActiveProcess
        {
            get
            {
                return _IsMySQLActiveProcess;
            }
            set
            {
                _IsMySQLActiveProcess = value;
                OnPropertyChanged("IsMySQLActiveProcess");
            }
        }
        /// <summary>
        /// Auto-properties with no notification, like serveradmin and servername; assigning them
        /// does not mark the model as changed.
        /// </summary>
        public string logfilesdir { get; set; }
        public string mysqlerrorloglocation { get; set; }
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
        public string StopMysqlCommand
        {
            get
            {
                return _StopMysqlCommand;
            }
            set
            {
                _StopMysqlCommand = value;
                OnPropertyChanged("StopMysqlCommand");
            }
        }
        public string CheckMysqlCommand
        {
            get
            {
                return _CheckMysqlCommand;
            }
            set
            {
                _CheckMysqlCommand = value;
                OnPropertyChanged("CheckMysqlCommand");
            }
        }
        public string RepairMysqlCommand
        {
            get
            {
                return _RepairMysqlCommand;
            }
            set
            {
                _RepairMysqlCommand = value;
                OnPropertyChanged("RepairMysqlCommand");
            }
        }

        public string UpgradeMysqlCommand
        {
            get
            {
                return _UpgradeMysqlCommand;
            }
            set
            {
                _UpgradeMysqlCommand = value;
                OnPropertyChanged("UpgradeMysqlCommand");
            }
        }
        public string PHPMin
        {
            get
            {
                return _PHPMin;
            }
            set
            {
                _PHPMin = value;
                OnPropertyChanged("PHPMin");
            }
        }
        public string PHPMax
        {
            get
            {
                return _PHPMax;
            }
            set
            {
                _PHPMax = value;
                OnPropertyChanged("PHPMax");
            }
        }
        public string appversion
        {
            get
            {
                return _appversion;
            }
            set
            {
                _appversion = value;
                OnPropertyChanged("appversion");
            }
        }

        /// <summary>
        /// true if mamp is running
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }

            // Raises "IsRunning", which OnPropertyChanged excludes from both dirty flags, so
            // toggling the running state does not count as a settings edit.
            set
            {
                _IsRunning = value;
                OnPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// aktueller weberserver
        /// </summary>
        public string WebServer
        {
            get
            {
                return _WebServer;
            }

            set
            {
                _WebServer = value;
                OnPropertyChanged("WebServer");
            }
        }

        public bool UpdateAccessRights
        {
            get
            {
                return _UpdateAccessRights;
            }

            set
            {
                _UpdateAccessRights = value;
                OnPropertyChanged("UpdateAccessRights");
            }
        }

        /// <summary>
        /// binded an die Message der Animation, nachdem die Datenbank transfer ist
        /// </summary>
        public string TransferMessages
        {
            get
            {
                return _TransferMessages;
            }

            set
            {
                _TransferMessages = value;
                OnPropertyChanged("TransferMessages");
            }
        }

        /// <summary>
        /// Original MySQL DB Version. If 0 then MySQL DB is initial
        /// </summary>
        public int MySQLOldDBVersion
        {
            get
            {
                return _MySQLOldDBVersion;
            }

            set
            {
                _MySQLOldDBVersion = value;
                OnPropertyChanged("MySQLOldDBVersion");
            }
        }
        /// <summary>
        /// Aktuelle MySQL Version / DB Version
        /// </summary>
        public int MySQLDBVersion
        {
            get
            {
                return _MySQLDBVersion;
            }

            set
            {
                _MySQLDBVersion = value;
                OnPropertyChanged("MySQLDBVersion");
            }
        }

        public string MySQLDbVersionAsText
        {
            get
            {
                return _MySQLDbVersionAsText;
            }

            set
            {
                _MySQLDbVersionAsText = value;
                OnPropertyChanged("MySQLDbVersionAsText");
            }
        }

        public string MySQLDbPath
        {
            get
            {
                return _MySQLDbPath;
            }

            set
            {
                _MySQLDbPath = value;
                OnPropertyChanged("MySQLDbPath");
            }
        }

        public BannerData bannerData
        {
            get
            {
                return _bannerData;
            }

            set
            {
                _bannerData = value;
                OnPropertyChanged("bannerData");
            }
        }

        public byte[] bannerByteArrayImage
        {
            get
            {
                return _bannerByteArrayImage;
            }

            set
            {
                _bannerByteArrayImage = value;
                OnPropertyChanged("bannerByteArrayImage");
            }
        }

        /// <summary>
        /// selected provider, used only for saving last user settings, can not change.
        /// </summary>
        public CloudProviders.CloudProvider SelectedCloudProvder
        {
            get
            {
                return _selectedCloudProvider;
            }

            set
            {
                _selectedCloudProvider = value;
                OnPropertyChanged("SelectedCloudProvder");
            }
        }

        /// <summary>
        /// name of selected database which could be synced
        /// </summary>
        public string[] CloudItems
        {
            get
            {
                return _CloudItems;
            }

            // Only replacing the whole array notifies; changing an element of the existing array
            // in place raises nothing.
            set
            {
                _CloudItems = value;
                OnPropertyChanged("CloudItems");
            }
        }

        /// <summary>
        /// true if  clouddb should sync
        /// </summary>
        public bool IsCloudActive
        {
            get
            {
                return _IsCloudActive;
            }

            // Guards on a real change, so assigning the current value neither notifies nor writes
            // the setting again; a change sets BasicSettingsChanged rather than ModelChanged.
            set
            {
                if (_IsCloudActive != value)
                {
                    _IsCloudActive = value;
                    OnPropertyChanged("IsCloudActive");
                    // The value is persisted right after notification, so it is saved
                    // independently of any later save of the whole model.
                    SaveLocalProperties();
                }
            }
        }

        /// <summary>
        /// true if user bought a subscription
        /// </summary>
        public bool IsCloudBought
        {
            get
            {
                return _IsCloudBought;
            }

            // "IsCloudBought" is in OnPropertyChanged's exclusion list, so subscription updates
            // from outside do not set either dirty flag.
            set
            {
                _IsCloudBought = value;
                OnPropertyChanged("IsCloudBought");
            }
        }

        /// <summary>
        /// true if user bought no subscription and days are used
        /// </summary>
        public bool IsCloudExpired
        {
            get
            {
                return _IsCloudExpired;
            }

            set
            {
                _IsCloudExpired = value;

                // Only true cascades: setting IsCloudExpired to true sets IsCloudTrialAvailable to
                // false, and that notification fires before "IsCloudExpired". Setting
                // IsCloudExpired to false leaves the trial flag as it is.
                if (value == true)
                {
                    IsCloudTrialAvailable = false;
                }
                OnPropertyChanged("IsCloudExpired");
            }
        }

        /// <summary>
        /// true if user bought no subscription and trialperiod available
        /// </summary>
        public bool IsCloudTrialAvailable
        {
            get
            {
                return _IsCloudTrialAvailable;
            }

            set
            {
                _IsCloudTrialAvailable = value;

                OnPropertyChanged("IsCloudTrialAvailable");
            }
        }

        /// <summary>
        /// database synced with the cloud
        /// </summary>
        public string CloudDatabase
        {
            get
            {
                return _CloudDatabase;
            }

            set
            {
                _CloudDatabase = value;
                OnPropertyChanged("CloudDatabase");
            }
        }

        public int CloudDaysLeft
        {
            get
            {
                return _CloudDaysLeft;
            }

            // "CloudDaysLeft" is excluded from both dirty flags, so refreshing the remaining days
            // does not mark the settings as edited.
            set
            {
                _CloudDaysLeft = value;
                OnPropertyChanged("CloudDaysLeft");
            }
        }

        public bool IsCloudEncrypted
        {
            get
            {
                return _IsCloudEncrypted;
            }

            set
            {
                _IsCloudEncrypted = value;
                OnPropertyChanged("IsCloudEncrypted");
                // "CloudItems" is raised as well, so anything bound to CloudItems re-reads it when
                // encryption toggles. That second name is not excluded in OnPropertyChanged, so it
                // also sets ModelChanged, in addition to the BasicSettingsChanged set by
                // "IsCloudEncrypted".
                OnPropertyChanged("CloudItems");
            }
        }

        public string CloudEncryptionKey
        {
            get
            {
                return _CloudEncryptionKey;
            }

            set
            {
                _CloudEncryptionKey = value;
                OnPropertyChanged("CloudEncryptionKey");
            }
        }

        public bool IsInternetConnected
        {
            get
            {
                return _IsInternetConnected;
            }

            set
            {
                // Notifies only on an actual change, and the name is excluded from both dirty
                // flags, so repeated connectivity checks produce no events and no dirty state.
                if (_IsInternetConnected != value)
                {
                    _IsInternetConnected = value;
                    OnPropertyChanged("IsInternetConnected");
                }
            }
        }

        public ObservableCollection<string> Databases
        {
            get
            {
                // Lazily creates an empty collection on first read, and again after null has been
                // assigned, so readers never get null; this creation raises no notification.
                if (_Databases == null)
                {
                    _Databases = new ObservableCollection<string>();
                }

                return _Databases;
            }

            set
            {
                // Accepts null; the next read then replaces it with a fresh empty collection.
                // Unlike CloudFiles, no collection event is wired here, so item changes do not set
                // ModelChanged.
                _Databases = value;
                OnPropertyChanged("Databases");
            }
        }

        /// <summary>
        /// Model data for the PHP Version Listbox
        /// </summary>
        public ObservableCollection<PHPVersionMAMP> PHPData { get; set; }

        /// <summary>
        /// weblink to webserver
        /// </summary>
        public string MyWebLink
        {
            get
            {
                return _MyWebLink;
            }

            set
            {
                // Runs on every assignment, even when the value is unchanged, so each set persists
                // the link and calls the callback again.
                _MyWebLink = value;
                OnPropertyChanged("MyWebLink");

                // Notification comes first, then the value is saved and forwarded, so bindings see
                // the new link before the callback runs.
                SaveWebApps(_MyWebLink);
            }
        }

        /// <summary>
        /// Horizontal offset of PopHost
        /// </summary>
        public double PopUpHorizontalOffset
        {
            get
            {
                return _PopUpHorizontalOffset;
            }

            set
            {
                _PopUpHorizontalOffset = value;
                OnPropertyChanged("PopUpHorizontalOffset");
            }
        }

        /// <summary>
        /// true, if initialization is finished
        /// </summary>
        public bool IsFinishedInitialization
        {
            get
            {
                return _IsFinishedInitialization;
            }

            set
            {
                // Notifies only on a real change; unlike the connectivity flag, this name is not
                // excluded, so the first change to true sets ModelChanged.
                if (_IsFinishedInitialization != value)
                {
                    _IsFinishedInitialization = value;
                    OnPropertyChanged("IsFinishedInitialization");
                }
            }
        }
        /// <summary>
        /// Alle Dateien aus Dropbox/MAMP Ordner
        /// </summary>
        public ObservableCollection<Dropbox.Api.Files.Metadata> CloudFiles
        {
            get
            {
                // Lazily creates an empty collection; the constructor's read of this property
                // creates the instance it subscribes to.
                if (_CloudFiles == null)
                {
                    _CloudFiles = new ObservableCollection<Dropbox.Api.Files.Metadata>();
                }

                return _CloudFiles;
            }

            set
            {
                if (_CloudFiles != null)
                {
                    // Detaching from the previous collection stops its later changes from raising
                    // "CloudFiles" on this model.
                    _CloudFiles.CollectionChanged -= CloudFiles_CollectionChanged;
                }
                _CloudFiles = value;
                if (_CloudFiles != null)
                {
                    // Null is accepted without subscribing; the next getter call then creates a
                    // fresh collection with no handler attached.
                    _CloudFiles.CollectionChanged += CloudFiles_CollectionChanged;
                }
                // Raised after the handler has moved, so listeners that react by reading
                // CloudFiles see the new collection, already wired.
                OnPropertyChanged("CloudFiles");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Notifies the UI for a property change
        /// </summary>
        /// <param name="name">Param of propertyname</param>
        public void RaisePropertyChanged(string name)
        {
            // A null, empty or whitespace name is dropped: no flag is set and no event is raised,
            // so this entry point cannot send a blank-name PropertyChanged, which WPF bindings
            // would read as every property changing.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            OnPropertyChanged(name);
        }

        /// <summary>
        /// Notifies the UI for a property change
        /// </summary>
        /// <param name="name">Param of propertyname</param>
        protected void OnPropertyChanged(string name)
        {
            // Sorts names into three groups. For example, "IsCloudActive" sets only
            // BasicSettingsChanged, "apacheport" sets only ModelChanged, and "IsRunning" sets
            // neither. "IsCloudKeyOnDesktop" and "IsCloudUsed" are matched as string literals, so
            // callers can raise them through RaisePropertyChanged.
            if (name == nameof(StartWhenMAMPStart) || name == nameof(StopWhenMAMPStop) || name == nameof(OpenStartPageOnMAMPStart) ||
                name == nameof(CheckForMAMPPro) || name == nameof(IsCloudActive) || name == nameof(CloudDatabase) ||
                name == nameof(IsCloudEncrypted) || name == nameof(CloudEncryptionKey) || name == "IsCloudKeyOnDesktop")
            {
                BasicSettingsChanged = true;
            }
            else if (name != nameof(IsRunning) && name != nameof(IsCloudBought) && name != nameof(IsCloudExpired) &&
              name != nameof(CloudDaysLeft) && name != "IsCloudUsed" && name != nameof(IsInternetConnected))
            {
                // Any name not listed above, including names of properties that do not exist,
                // falls through to here and marks the model as changed.
                ModelChanged = true;
            }

            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler is not null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Compares only the seventeen listed properties; others such as IsRunning, serveradmin,
        /// the MySQL commands, CloudItems and banner data are ignored. Two instances that differ
        /// only in IsRunning therefore compare equal.
        /// </summary>
        public bool Equals(MAMPSettings modeldata)
        {
            // String properties are compared with ==, which is ordinal and case-sensitive, and
            // treats two nulls as equal; for example, "C:\htdocs" and "c:\htdocs" as DocumentRoot
            // make the result false.
            if (apacheport == modeldata.apacheport &&
               nginxport == modeldata.nginxport &&
               mysqlport == modeldata.mysqlport &&
               StartWhenMAMPStart == modeldata.StartWhenMAMPStart &&
               StopWhenMAMPStop == modeldata.StopWhenMAMPStop &&
               CheckForMAMPPro == modeldata.CheckForMAMPPro &&
               OpenStartPageOnMAMPStart == modeldata.OpenStartPageOnMAMPStart &&
               StartPageForMAMP == modeldata.StartPageForMAMP &&
               PHPVersionID == modeldata.PHPVersionID &&
               PHPCacheID == modeldata.PHPCacheID &&
               DocumentRoot == modeldata.DocumentRoot &&
               WebServer == modeldata.WebServer &&
               IsCloudActive == modeldata.IsCloudActive &&
               CloudDatabase == modeldata.CloudDatabase &&
               IsCloudEncrypted == modeldata.IsCloudEncrypted &&
               CloudEncryptionKey == modeldata.CloudEncryptionKey &&
               MyWebLink == modeldata.MyWebLink)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region SaveAppSettings

        private void SaveLocalProperties()
        {
            // Convert.ToString on a bool gives "True" or "False", and that text is what is stored
            // under the "IsCloudActive" key.
            Settings.SaveAppSetting("IsCloudActive", Convert.ToString(IsCloudActive));
        }

        private void SaveWebApps(string url)
        {
            // Saves the property rather than the url parameter; these are the same value here,
            // because the MyWebLink setter assigns the field before it calls this method.
            Settings.SaveAppSetting("MyWebLink", MyWebLink);

            // With no callback supplied, the link is still persisted; only the forwarding step is
            // skipped.
            if (handleForWebLink != null)
            {
                handleForWebLink(url);
            }
        }
        #endregion
    }
}
