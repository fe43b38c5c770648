/*
 * Wraps one DropboxClient that Auth creates and Disconnect drops. Every remote call goes through
 * Client, which throws CloudAuthException while no client exists, so Auth must succeed first.
 * Listings come back as path and revision pairs for PollingSession, and the client is handed to
 * new upload and download sessions.
 */
using CloudProviders.Interfaces;
using Dropbox.Api;
using Dropbox.Api.Files;
using MAMP.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CloudProviders
{
    /// <summary>
    /// The Dropbox account, through the Dropbox.Api client. The program's files are in its folder
    /// GlobalCloudConfig.AppName of the account.
    /// </summary>
    public class DropboxProvider : IMAMPCloudProvider
    {
        /// <summary>
        /// Null means signed out; only Auth sets it and only Disconnect clears it.
        /// </summary>
        private DropboxClient client;

        public CloudProvider Type
        {
            get { return CloudProvider.Dropbox; }
        }

        public event Action OnAuthCompleted;
        public event Action<CloudAuthException> OnAuthFailed;
        // Raised when the user cancels the sign-in; the sign-in here cannot be cancelled.
#pragma warning disable CS0067
        public event Action<Exception> OnAuthCancelled;
#pragma warning restore CS0067

        private DropboxClient Client
        {
            get
            {
                if (client == null)
                {
                    // Thrown for any list, delete, metadata or session call made while signed out.
                    throw new CloudAuthException("The cloud account is not signed in.");
                }
                return client;
            }
        }

        /// <summary>
        /// Only checks that a client exists; no request is made.
        /// </summary>
        public Task<bool> IsLoggedIn()
        {
            return Task.FromResult(client != null);
        }

        /// <summary>
        /// Signs in to the account that the app setting CloudAccountFolder names (by default the
        /// Dropbox folder in the user's profile).
        /// </summary>
        public Task<bool> Auth()
        {
            try
            {
                string account = Settings.ReadAppSetting("CloudAccountFolder");
                if (string.IsNullOrEmpty(account))
                {
                    account = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Dropbox");
                }
                // The client is built from the account folder joined with
                // GlobalCloudConfig.AppName.
                client = new DropboxClient(Path.Combine(account, GlobalCloudConfig.AppName));
            }
            catch (Exception exc)
            {
                // A failure is reported through the event and a false result, not thrown.
                if (OnAuthFailed != null)
                {
                    OnAuthFailed(new CloudAuthException("Signing in to the cloud account failed.", exc));
                }
                return Task.FromResult(false);
            }
            if (OnAuthCompleted != null)
            {
                OnAuthCompleted();
            }
            return Task.FromResult(true);
        }

        public Task Disconnect()
        {
            client = null;
            return Task.CompletedTask;
        }

        public async Task<List<CloudItem>> ListFiles(string path, bool recursive)
        {
            // TrimEnd turns "/" into "", the root form, and "/sites/" into "/sites".
            ListFolderResult result = await Client.Files.ListFolderAsync(path.TrimEnd('/'), recursive);
            // Only files are kept; folder and deleted entries are dropped by OfType.
            return result.Entries.OfType<FileMetadata>().Select(file => new CloudItem { Path = file.PathDisplay, Rev = file.Rev }).ToList();
        }

        public async Task<bool> FileExistRemote(string remotePath)
        {
            try
            {
                // A folder gives false, and an ApiException such as a missing path gives false;
                // the CloudAuthException from Client is not caught and still propagates.
                return await Client.Files.GetMetadataAsync(remotePath) is FileMetadata;
            }
            catch (ApiException)
            {
                return false;
            }
        }

        public async Task DeleteOnCloud(string remotePath)
        {
            await Client.Files.DeleteV2Async(remotePath);
        }

        public IMAMPUploadSession CreateUploadSession()
        {
            // The session keeps the client it was given, so a later Disconnect does not stop it.
            return new DropboxUploadSession(Client);
        }

        public IMAMPDownloadSession CreateDownloadSession()
        {
            return new DropboxDownloadSession(Client);
        }
    }
}
