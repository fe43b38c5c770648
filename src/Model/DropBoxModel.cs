/*
 * Settable record of one server entry with a name, a local flag, Apache and Nginx flags, a list of
 * database names and a nested PHP version description.
 */
using System.Collections.Generic;

namespace MAMP.Model
{
    public class DropBoxModel
    {

        public string serverName { get; set; }

        public bool local { get; set; }

        public bool useWithApache { get; set; }

        /// <summary>
        /// The list stays null until a caller assigns one; no empty list is created here.
        /// </summary>
        public List<string> databases { get; set; }

        public phpVersionModel phpVersion { get; set; }

        public bool useWithNginx { get; set; }

        public class phpVersionModel
        {
            public bool isDefaultEntry { get; set; }
            public string displayName { get; set; }
            public string versionString { get; set; }
        }

    }
}
