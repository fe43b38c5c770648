/*
 * Sends one local file to a remote path; ZippedUpload calls it with CloudController.Token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders.Interfaces
{
    public interface IMAMPUploadSession
    {
        /// <summary>
        /// Progress in percent.
        /// </summary>
        event Action<IMAMPUploadSession, decimal> OnUploadProgressed;

        Task Upload(string localFile, string remotePath, CancellationToken token);
    }
}
