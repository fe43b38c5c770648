namespace CloudProviders
{
    public static class GlobalCloudConfig
    {
        /// <summary>
        /// Name of the folder, inside the local cloud folder, that keeps the cloud state between
        /// runs.
        /// </summary>
        public static string CacheContainer { get; set; }

        /// <summary>
        /// Name of the program's own folder in the cloud account.
        /// </summary>
        public static string AppName { get; set; }
    }
}
