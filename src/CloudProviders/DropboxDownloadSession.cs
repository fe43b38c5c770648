/*
 * Streams a Dropbox file into a local file chunk by chunk and reports progress in percent after
 * each chunk. DropboxProvider.CreateDownloadSession hands it the signed-in client. A failure other
 * than a cancel raises OnDownloadFailed, and every exception is rethrown to the caller.
 */
using CloudProviders.Interfaces;
using Dropbox.Api;
using Dropbox.Api.Files;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders
{
    public class DropboxDownloadSession : IMAMPDownloadSession
    {
        private readonly DropboxClient client;

        public DropboxDownloadSession(DropboxClient client)
        {
            this.client = client;
        }

        public event Action<IMAMPDownloadSession, decimal> OnDownloadProgressed;
        public event Action<IMAMPDownloadSession, Exception> OnDownloadFailed;

        public async Task Download(string remotePath, string localFile, CancellationToken token)
        {
            try
            {
                // A cancel is seen before the request; DownloadAsync is not given the token, so
                // only the reads and writes below observe it later.
                token.ThrowIfCancellationRequested();
                DownloadResponse response = await client.Files.DownloadAsync(remotePath);
                using (Stream content = await response.GetContentAsStreamAsync())
                using (FileStream file = File.Create(localFile))
                {
                    // 81920 bytes are read per pass; File.Create above truncates any existing
                    // local file.
                    byte[] buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await content.ReadAsync(buffer, token)) > 0)
                    {
                        await file.WriteAsync(buffer.AsMemory(0, read), token);
                        done += read;
                        if (OnDownloadProgressed != null)
                        {
                            // Percent is bytes so far over the reported size: 40960 of 81920 gives
                            // 50. An empty file never enters the loop, so the division by a zero
                            // size cannot happen.
                            OnDownloadProgressed(this, done * 100m / response.Response.Size);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancel is rethrown without raising OnDownloadFailed, as the interface
                // promises.
                throw;
            }
            catch (Exception exc)
            {
                if (OnDownloadFailed != null)
                {
                    OnDownloadFailed(this, exc);
                }
                // Rethrown so that ZippedDownload catches it and returns it as the error.
                throw;
            }
        }
    }
}
