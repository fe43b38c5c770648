namespace MAMP.Helpers
{
    /// <summary>
    /// Result of CheckAndSetACL. name holds the failing path and stays null on success.
    /// </summary>
    public class FileSystemAccessRightsData
    {
        public bool IsSuccess { get; set; }

        public string name { get; set; }
    }
}
