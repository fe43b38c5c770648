using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CloudProviders.Interfaces
{
    /// <summary>
    /// A cloud account. Remote paths are "/" separated and start with "/".
    /// </summary>
    public interface IMAMPCloudProvider
    {
        CloudProvider Type { get; }

        event Action OnAuthCompleted;
        event Action<CloudAuthException> OnAuthFailed;
        event Action<Exception> OnAuthCancelled;

        Task<bool> IsLoggedIn();
        Task<bool> Auth();
        Task Disconnect();

        /// <summary>
        /// The files under the folder ("/" or "" for the account's root).
        /// </summary>
        Task<List<CloudItem>> ListFiles(string path, bool recursive);
        Task<bool> FileExistRemote(string remotePath);
        Task DeleteOnCloud(string remotePath);

        IMAMPUploadSession CreateUploadSession();
        IMAMPDownloadSession CreateDownloadSession();
    }
}
