using System.Collections.Generic;

namespace MAMP.Model
{
    /// <summary>
    /// Settable record of an app name, a version string and a list of component dictionaries.
    /// </summary>
    public class MAMPConfFile
    {
        public string app { get; set; }

        public string version { get; set; }

        public List<Dictionary<string, string>> components { get; set; }
    }
}
