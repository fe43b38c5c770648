/*
 * Uploads a local file to Dropbox in a single request, reporting 0 percent before it and 100
 * after.
 */
using CloudProviders.Interfaces;
using Dropbox.Api;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders
{
    public class DropboxUploadSession : IMAMPUploadSession
    {
        private readonly DropboxClient client;

        public DropboxUploadSession(DropboxClient client)
        {
            this.client = client;
        }

        public event Action<IMAMPUploadSession, decimal> OnUploadProgressed;

        /// <summary>
        /// Uploads the file in one piece, replacing the remote file; a cancel is seen before it
        /// starts.
        /// </summary>
        public async Task Upload(string localFile, string remotePath, CancellationToken token)
        {
            // The token is checked only here; UploadAsync is not given it, so a started upload
            // runs to the end.
            token.ThrowIfCancellationRequested();
            if (OnUploadProgressed != null)
            {
                OnUploadProgressed(this, 0);
            }
            // A missing local file throws here, after 0 percent has already been reported.
            using (FileStream body = File.OpenRead(localFile))
            {
                await client.Files.UploadAsync(remotePath, body);
            }
            if (OnUploadProgressed != null)
            {
                OnUploadProgressed(this, 100);
            }
        }
    }
}
