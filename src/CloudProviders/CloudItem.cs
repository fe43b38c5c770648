namespace CloudProviders
{
    /// <summary>
    /// A file in the cloud account. Rev changes whenever the file is written.
    /// </summary>
    public class CloudItem
    {
        public string Path { get; set; }
        public string Rev { get; set; }
    }
}
