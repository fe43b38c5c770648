/*
 * Holds the operating-system flags that GetOSDetails fills in.
 */
namespace MAMP.Helpers
{
    public class OSDetails
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public bool tooOldOS { get; set; }

        public bool VistaOrNewer { get; set; }
    }
}
