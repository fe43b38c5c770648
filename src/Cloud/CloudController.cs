using CloudProviders;
using CloudProviders.Interfaces;
using Ionic.Zip;
using MAMP.Model;
using MAMP.Properties;
using MAMP.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MAMP.Cloud
{
    /// <summary>
    /// The cloud account in use, its polling session, and the local folders of the cloud jobs
    /// (all under MAMPCloudZipperExtensions.PackFolder).
    /// </summary>
    public static class CloudController
    {
        private static CancellationTokenSource cancellation = new CancellationTokenSource();

        public static IMAMPCloudProvider Provider { get; private set; }

        public static PollingSession PollingSession { get; private set; }

        public static event Action<IMAMPCloudProvider> OnProviderSwitched;

        /// <summary>
        /// The folder in which the host is packed for upload.
        /// </summary>
        public static string HostPackFolderPath
        {
            get { return MAMPCloudZipperExtensions.PackFolder + Constants.MAMPCloudArchiveFile + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Cancelled by CancelOperations.
        /// </summary>
        internal static CancellationToken Token
        {
            get { return cancellation.Token; }
        }

        private static string SettingsFile
        {
            get { return Path.Combine(MAMPCloudZipperExtensions.PackFolder, GlobalCloudConfig.CacheContainer, "provider.txt"); }
        }

        public static async Task SetProvider(CloudProvider provider)
        {
            if (PollingSession != null)
            {
                await PollingSession.Stop();
            }
            switch (provider)
            {
                case CloudProvider.Dropbox:
                    Provider = new DropboxProvider();
                    break;
                default:
                    throw new NotSupportedException(provider.ToString());
            }
            PollingSession = new PollingSession(Provider);
            if (OnProviderSwitched != null)
            {
                OnProviderSwitched(Provider);
            }
        }

        /// <summary>
        /// Takes up the provider that SaveSettings saved, if any.
        /// </summary>
        public static void LoadSettings()
        {
            if (FileManager.FileExists(SettingsFile) && Enum.TryParse(FileManager.LoadTextFromFile(SettingsFile), out CloudProvider provider))
            {
                SetProvider(provider).Wait();
            }
        }

        public static void SaveSettings()
        {
            FileManager.CheckAndCreateDirectory(Path.GetDirectoryName(SettingsFile));
            FileManager.SaveTextToFile(SettingsFile, Provider.Type.ToString());
        }

        public static Task CancelOperations()
        {
            CancellationTokenSource cancelled = cancellation;
            cancellation = new CancellationTokenSource();
            cancelled.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Packs the document root, the dump of the database(s) (space separated, none when
        /// empty), the host's settings and the program's version into HostPackFolderPath.
        /// </summary>
        public static async Task<bool> SetupPackDirectoryForUpload(MAMPSettings data, string database, Action<string> progressMessage)
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    ClearTempFiles();
                    FileManager.CreateDirectory(HostPackFolderPath);

                    progressMessage(Resources.Cloud_CreatingDocumentArchive);
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddDirectory(data.DocumentRoot);
                        zip.Save(HostPackFolderPath + Constants.CloudDocumentRootZipFile);
                    }

                    List<string> databases = null;
                    if (!string.IsNullOrEmpty(database))
                    {
                        progressMessage(Resources.Cloud_CreatingDatabaseFiles);
                        string dump = new MySQLDBOperations(data.mysqlport, "root").DoMySQLDumpDatabases(database);
                        // No text means mysqldump could not dump; the pack fails rather than hold an empty dump.
                        if (string.IsNullOrEmpty(dump))
                        {
                            throw new Exception("The databases could not be dumped: " + database);
                        }
                        using (ZipFile zip = new ZipFile())
                        {
                            zip.AddEntry(Constants.CloudDatabasesFile, dump);
                            zip.Save(HostPackFolderPath + Constants.CloudDatabasesZipFile);
                        }
                        databases = database.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    string settings = JsonConvert.SerializeObject(new DropBoxModel { serverName = Constants.MAMPCloudArchiveFile, local = true, useWithApache = data.WebServer == Constants.apache_app, useWithNginx = data.WebServer == Constants.nginx_app, databases = databases });

                    progressMessage(Resources.Cloud_MetaDataCreating);
                    FileManager.SaveTextToFile(HostPackFolderPath + Constants.CloudSettingsFile, settings);
                    FileManager.SaveTextToFile(HostPackFolderPath + Constants.CloudVersionFile, FileManager.GetCurrentMAMPBuildVersion(false));
                });
                return true;
            }
            catch (Exception exc)
            {
                SimpleLogger.Add2LogDirectly("Packing the host for the cloud failed: " + exc);
                return false;
            }
        }

        /// <summary>
        /// Removes the pack folder of the host and the archives that a cloud job left behind.
        /// </summary>
        public static void ClearTempFiles()
        {
            FileManager.DeleteDirectory(HostPackFolderPath);
            foreach (string file in FileManager.GetAllFileNamesFromDirectoryWithFileMask(MAMPCloudZipperExtensions.PackFolder, "*"))
            {
                FileManager.DeleteFile(MAMPCloudZipperExtensions.PackFolder + file);
            }
        }

        /// <summary>
        /// Copies the document root to a folder of its own under the pack folder's backup folder,
        /// named after the time.
        /// </summary>
        public static void CreateBackup(string documentRoot)
        {
            FileManager.CopyAllFilesFromSourceToDestination(documentRoot, MAMPCloudZipperExtensions.PackFolder + "backup" + Path.DirectorySeparatorChar + FileManager.GetCurrentDateTimeStringFileName());
        }
    }
}
