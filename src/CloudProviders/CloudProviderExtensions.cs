namespace CloudProviders
{
    public static class CloudProviderExtensions
    {
        /// <summary>
        /// The file name of a remote path: "/folder/file.zip" gives "file.zip".
        /// </summary>
        public static string GetRemoteFilename(string remotePath)
        {
            return remotePath.Substring(remotePath.LastIndexOf('/') + 1);
        }
    }
}
