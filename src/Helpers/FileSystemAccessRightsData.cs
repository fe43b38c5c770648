namespace MAMP.Helpers
{
    /// <summary>
    /// Result of CheckAndSetACL. Path holds the failing path and stays null on success.
    /// </summary>
    public class FileSystemAccessRightsData
    {
        public bool IsSuccess { get; set; }

        public string Path { get; set; }
    }
}
