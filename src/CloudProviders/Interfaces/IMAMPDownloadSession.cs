using System;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders.Interfaces
{
    public interface IMAMPDownloadSession
    {
        /// <summary>
        /// Progress in percent; 100 when the file is complete.
        /// </summary>
        event Action<IMAMPDownloadSession, decimal> OnDownloadProgressed;

        /// <summary>
        /// Raised when the download fails for another reason than a cancel.
        /// </summary>
        event Action<IMAMPDownloadSession, Exception> OnDownloadFailed;

        Task Download(string remotePath, string localFile, CancellationToken token);
    }
}
