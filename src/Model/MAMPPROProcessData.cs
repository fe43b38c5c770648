namespace MAMP.Model
{
    /// <summary>
    /// Settable pair of an integer port and a mysqlpass string.
    /// </summary>
    public class MAMPPROProcessData
    {
        public int port { get; set; }

        public string mysqlpass { get; set; }
    }
}
