// Stand-in for the Dropbox.Api client library: the account is a folder on this machine.
using Dropbox.Api.Files;
using System;
using System.IO;

namespace Dropbox.Api
{
    public class DropboxClient
    {
        /// <summary>
        /// Signing in is a stand-in that always succeeds: the access token names the account's
        /// folder, which is created when missing.
        /// </summary>
        public DropboxClient(string oauth2AccessToken)
        {
            Directory.CreateDirectory(oauth2AccessToken);
            Files = new FilesUserRoutes(oauth2AccessToken);
        }

        public FilesUserRoutes Files { get; }
    }

    /// <summary>
    /// An error the account reports, such as a path that does not exist.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }
}
