namespace MAMP.Helpers
{
    /// <summary>
    /// The warning shown for a PHP version, read from its infomp.txt; opcode 1 means the version
    /// must not be chosen as the maximum.
    /// </summary>
    public class PHPUIWarningInfoData
    {
        public string title { get; set; }
        public string message { get; set; }
        public string url { get; set; }
        public int opcode { get; set; }
    }
}
