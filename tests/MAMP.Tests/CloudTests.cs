/*
 * Checks that every licence call fails against the licence server stub, how five cloud flags
 * choose the display type, and cloud save, load, delete, polling and download errors on the
 * Dropbox stub. The constructor points the account setting under a fresh temp folder, sets the
 * pack folder and the AES functions, selects and authenticates the Dropbox provider and writes a
 * three-file document root. Dispose stops polling, restores the setting and deletes the folder.
 * Save runs the upload chain that the load, delete and download tests then read back, and it
 * returns its error instead of throwing it.
 */
using CloudProviders;
using Dropbox.Api;
using MAMP.Cloud;
using MAMP.Helpers;
using MAMP.Model;
using MAMP.Utility;
using MAMPLib.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// The licence gate, which refuses here, and behind it cloud save, load, delete and polling on
    /// an account folder of the Dropbox stand-in, set up as App.InitializeCloud does.
    /// </summary>
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// Held in the form basicconverttoenc gives, because the encryption functions set in the
        /// constructor turn a key back with basicconverttodec before taking its UTF-8 bytes.
        /// </summary>
        private static readonly string Key = Conversions.basicconverttoenc("0123456789abcdef");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, account and
        /// document root.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "cloudtests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read in a field initializer, which runs before the constructor overwrites the setting,
        /// so Dispose can put the old value back.
        /// </summary>
        private readonly string savedAccount = Settings.ReadAppSetting("CloudAccountFolder");

        private string DocumentRoot
        {
            get { return Path.Combine(temp, "htdocs"); }
        }

        private string Output
        {
            // Plain concatenation, which is why PackFolder is set with a trailing separator.
            get { return MAMPCloudZipperExtensions.PackFolder + Constants.MAMPCloudArchiveFolder; }
        }

        public CloudTests()
        {
            Settings.SaveAppSetting("CloudAccountFolder", Path.Combine(temp, "account"));
            GlobalCloudConfig.CacheContainer = Constants.CloudCacheDirectory;
            GlobalCloudConfig.AppName = "MAMP";
            MAMPCloudZipperExtensions.PackFolder = Path.Combine(temp, "pack") + Path.DirectorySeparatorChar;
            MAMPCloudZipperExtensions.DecryptionFunc = (zippath, zipout, key) => SEAUtilities.AESDecryptFile(zippath, zipout, System.Text.Encoding.UTF8.GetBytes(Conversions.basicconverttodec(key)), false);
            MAMPCloudZipperExtensions.EncryptionFunc = (zippath, zipout, key) => SEAUtilities.AESEncryptFile(zippath, zipout, System.Text.Encoding.UTF8.GetBytes(Conversions.basicconverttodec(key)), false);
            CloudController.SetProvider(CloudProvider.Dropbox).Wait();
            Assert.True(CloudController.Provider.Auth().Result);

            // The files sit at three depths and each one's contents are its own relative path, so
            // Tree snapshots tell apart both the names and the contents.
            foreach (string file in new[] { "index.php", "css/site.css", "img/a/b.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(DocumentRoot, file)));
                File.WriteAllText(Path.Combine(DocumentRoot, file), file);
            }
        }

        public void Dispose()
        {
            // Stops the session that the polling test started on the pack folder, before that
            // folder is deleted.
            CloudController.PollingSession.Stop().Wait();
            Settings.SaveAppSetting("CloudAccountFolder", savedAccount);
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// UploadHost's chain.
        /// </summary>
        private async Task<Exception> Save(string key, string database = "", int mysqlport = 0)
        {
            // Every save names this test's document root and nginx, which the load test reads back
            // as useWithNginx. The tests expect a save without a key under LocalhostCloudName, and
            // a save with Key under LocalhostCloudEncryptedName.
            MAMPSettings data = new MAMPSettings { DocumentRoot = DocumentRoot, WebServer = Constants.nginx_app, mysqlport = mysqlport };
            Assert.True(await CloudController.SetupPackDirectoryForUpload(data, database, message => { }));
            return await MAMPCloudZipperExtensions.ZippedUpload(CloudController.Provider.CreateUploadSession(), CloudController.HostPackFolderPath, Constants.LocalhostCloudName, key, null);
        }

        private static List<string> Tree(string folder)
        {
            // Each file becomes "relative path=contents", for example "css/site.css=css/site.css",
            // and the list is sorted, so two trees are equal only with the same files and
            // contents, whatever order the disk lists them in.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f) + "=" + File.ReadAllText(f)).OrderBy(f => f).ToList();
        }

        [Fact]
        public void TheLicenceServerRefusesTrialSerialAndCheck()
        {
            // The stub's Check returns a default reply (not registered, no trial days, no trial
            // available), which StartOperation turns into Expired.
            Assert.Equal(ZendUnitTestTypes.Expired, CloudTypeOperation.StartOperation());
            Assert.Equal(0, CloudTypeOperation.DaysTrialLeft);
            Assert.False(CloudTypeOperation.StartTrialCloud());
            Assert.False(CloudTypeOperation.RegisterSerial("1234-5678-9012-3456"));
            Assert.False(MAMPLib.Settings.Settings.IsCloudRegistered());
        }

        [Fact]
        public void DisplayTypeFollowsTheCloudFlags()
        {
            // Index bits: internet 16, active 8, bought 4, expired 2, trial available 1.
            const string expected = "DDDDDDDDDDDDDDDDDRRRDDDDEERREEEE";
            // Each character is the first letter of the expected type's name for index i. With bit
            // 16 clear, every index expects 'D'; i = 17 (internet, trial available) expects 'R'; i
            // = 24 (internet, active) expects 'E'; i = 26 (internet, active, expired) expects 'R';
            // i = 28 (internet, active, bought) expects 'E'.
            MAMPSettings data = new MAMPSettings();
            for (int i = 0; i < 32; i++)
            {
                data.IsInternetConnected = (i & 16) != 0;
                data.IsCloudActive = (i & 8) != 0;
                data.IsCloudBought = (i & 4) != 0;
                data.IsCloudExpired = (i & 2) != 0;
                data.IsCloudTrialAvailable = (i & 1) != 0;
                Assert.Equal(expected[i], CloudHelpers.GetCloudDisplayType(data).ToString()[0]);
            }
            Assert.Equal(CloudDisplayType.Registration, CloudHelpers.GetCloudDisplayType(null));
        }

        [Fact]
        public async Task LoadWithTheSameKeyRestoresTheSavedDocumentRoot()
        {
            // saved is what the load must bring back; changed, taken after index.php is deleted
            // and new.php added, is what the backup must keep.
            List<string> saved = Tree(DocumentRoot);
            Assert.Null(await Save(Key));
            File.Delete(Path.Combine(DocumentRoot, "index.php"));
            File.WriteAllText(Path.Combine(DocumentRoot, "new.php"), "new");
            List<string> changed = Tree(DocumentRoot);

            // DownloadHost's chain.
            CloudProviders.Interfaces.IMAMPDownloadSession session = CloudController.Provider.CreateDownloadSession();
            string remote = "/" + Constants.LocalhostCloudEncryptedName;
            // A wrong key comes back as a CryptographicException rather than being thrown, and the
            // right key on the same session then succeeds.
            Exception wrongKey = await MAMPCloudZipperExtensions.ZippedDownload(session, remote, Output, Conversions.basicconverttoenc("another key of 16"), null);
            Assert.IsType<CryptographicException>(wrongKey);
            Assert.Null(await MAMPCloudZipperExtensions.ZippedDownload(session, remote, Output, Key, null));

            Assert.True(JsonConvert.DeserializeObject<DropBoxModelNoDatabase>(FileManager.LoadTextFromFile(Output + Constants.CloudSettingsFile)).useWithNginx);
            // Copies the current, changed root into one new folder under PackFolder + "backup", as
            // the last assertion checks, before the root is replaced.
            CloudController.CreateBackup(DocumentRoot);
            string documentRootFolder = Output + "documentRoot\\";
            Assert.True(FileManager.ZipExtract(Output + Constants.CloudDocumentRootZipFile, documentRootFolder));
            // The root is emptied before the copy, so new.php goes and the extracted index.php
            // returns.
            FileManager.DeleteDirectory(DocumentRoot);
            FileManager.CreateDirectory(DocumentRoot);
            FileManager.CopyAllFilesFromSourceToDestination(documentRootFolder, DocumentRoot, true);

            Assert.Equal(saved, Tree(DocumentRoot));
            Assert.Equal(changed, Tree(Directory.GetDirectories(MAMPCloudZipperExtensions.PackFolder + "backup").Single()));
        }

        [Fact]
        public async Task LoadImportsTheSavedDatabasesOnTheInstallsServer()
        {
            MySQLTests mysql = new MySQLTests();
            // The apostrophe and the NULL check that the dump and the import keep quoting and
            // nulls.
            mysql.Sql("DROP DATABASE IF EXISTS alpha; DROP DATABASE IF EXISTS beta; CREATE DATABASE alpha; CREATE DATABASE beta; " +
                "CREATE TABLE alpha.items (id INT PRIMARY KEY, name VARCHAR(20)); INSERT INTO alpha.items VALUES (1, 'it''s'), (2, NULL); " +
                "CREATE TABLE beta.items (id INT PRIMARY KEY); INSERT INTO beta.items VALUES (7);");
            Assert.Null(await Save(null, "alpha beta", mysql.Port));
            // These changes come after the save, and the import must undo them: the UPDATE, the
            // added row 3 and the emptied beta table.
            mysql.Sql("UPDATE alpha.items SET name = 'changed'; INSERT INTO alpha.items VALUES (3, 'gamma'); DELETE FROM beta.items;");

            // DownloadHost's chain, which imports with the port and login that the save dumped with.
            Assert.Null(await MAMPCloudZipperExtensions.ZippedDownload(CloudController.Provider.CreateDownloadSession(), "/" + Constants.LocalhostCloudName, Output, null, null));
            Assert.True(FileManager.ZipExtract(Output + Constants.CloudDatabasesZipFile, Output));
            Assert.True(new MySQLDBOperations(mysql.Port, "root").ImportMySQLDumpDatabases((Output + Constants.CloudDatabasesFile).Replace('\\', '/')));

            // mysql -N -B prints rows tab-separated without headers, and NULL as the word NULL, so
            // this is exactly the saved rows; the DROPs clean up for later tests.
            Assert.Equal("1\tit's\n2\tNULL\n7\n", mysql.Sql("SELECT id, name FROM alpha.items ORDER BY id; SELECT id FROM beta.items; DROP DATABASE alpha; DROP DATABASE beta;"));

            // A save while the server cannot be reached fails instead of packing an empty dump,
            // and so does one naming a database that is gone, though mysqldump prints its header.
            Assert.False(await CloudController.SetupPackDirectoryForUpload(new MAMPSettings { DocumentRoot = DocumentRoot, mysqlport = 1 }, "alpha", message => { }));
            // alpha was dropped by the statement above.
            Assert.False(await CloudController.SetupPackDirectoryForUpload(new MAMPSettings { DocumentRoot = DocumentRoot, mysqlport = mysql.Port }, "alpha", message => { }));
        }

        [Fact]
        public async Task DeleteRemovesTheArchiveFromTheRemoteItems()
        {
            Assert.Null(await Save(null));
            string remote = "/" + Constants.LocalhostCloudName;
            // A recursive listing of the root finds only the archive.
            List<CloudItem> items = await CloudController.Provider.ListFiles("/", true);
            Assert.Equal(Constants.LocalhostCloudName, CloudProviderExtensions.GetRemoteFilename(Assert.Single(items).Path));
            Assert.True(await CloudController.Provider.FileExistRemote(remote));

            await CloudController.Provider.DeleteOnCloud(remote);

            Assert.False(await CloudController.Provider.FileExistRemote(remote));
            Assert.Empty(await CloudController.Provider.ListFiles("/", true));
        }

        [Fact]
        public async Task PollingReportsAnotherCopysFileAndStaysQuietAfterPauseAndReset()
        {
            List<string> added = new List<string>();
            PollingSession polling = CloudController.PollingSession;
            // added is locked on both sides because the handler and the test's checks can run at
            // the same time.
            polling.OnFilesUpdated += (changedFiles, addedFiles, deletedFiles) =>
            {
                lock (added)
                {
                    added.AddRange(addedFiles);
                }
                return true;
            };
            polling.PollingInterval = 20;
            await polling.Start(MAMPCloudZipperExtensions.PackFolder, "");

            // A second provider, authenticated on its own, uploads to the account the session
            // polls; polling must report that file as added.
            DropboxProvider otherCopy = new DropboxProvider();
            Assert.True(await otherCopy.Auth());
            string file = Path.Combine(temp, "file.txt");
            File.WriteAllText(file, "data");
            await otherCopy.CreateUploadSession().Upload(file, "/other.txt", CancellationToken.None);
            Assert.True(SpinWait.SpinUntil(() => { lock (added) { return added.Contains("/other.txt"); } }, 5000));

            // This copy uploads while polling is paused, then Reset and Resume follow. The delays
            // give the poller time to run, and added must still hold only /other.txt, so this
            // copy's own file is never reported.
            await polling.Pause();
            await Task.Delay(100);
            await CloudController.Provider.CreateUploadSession().Upload(file, "/own.txt", CancellationToken.None);
            await Task.Delay(100);
            await polling.Reset();
            await polling.Resume();
            await Task.Delay(200);
            lock (added)
            {
                Assert.Equal(new[] { "/other.txt" }, added);
            }
        }

        [Fact]
        public async Task DownloadErrorsAreReturned()
        {
            Assert.Null(await Save(null));
            CloudProviders.Interfaces.IMAMPDownloadSession session = CloudController.Provider.CreateDownloadSession();
            List<Exception> failures = new List<Exception>();
            session.OnDownloadFailed += (s, error) => failures.Add(error);

            // Cancelled as it starts.
            Exception cancelled = await MAMPCloudZipperExtensions.ZippedDownload(session, "/" + Constants.LocalhostCloudName, Output, null, () => CloudController.CancelOperations());
            // IsAssignableFrom also accepts a derived type such as TaskCanceledException. A cancel
            // raises no failure event and extracts nothing.
            Assert.IsAssignableFrom<OperationCanceledException>(cancelled);
            Assert.Empty(failures);
            Assert.False(FileManager.FileExists(Output + Constants.CloudSettingsFile));

            // No encrypted archive in the account.
            Exception missing = await MAMPCloudZipperExtensions.ZippedDownload(session, "/" + Constants.LocalhostCloudEncryptedName, Output, Key, null);
            // The stub reports the missing file as an ApiException, which is both returned and
            // raised once, as the same instance, through OnDownloadFailed.
            Assert.IsType<ApiException>(missing);
            Assert.Same(missing, Assert.Single(failures));
        }
    }
}
