namespace MAMP.Model
{
    /// <summary>
    /// Server entry with the same shape as DropBoxModel but without a database list; its nested
    /// phpVersionModel is a separate type with the same members.
    /// </summary>
    public class DropBoxModelNoDatabase
    {

        public string serverName { get; set; }

        public bool local { get; set; }

        public bool useWithApache { get; set; }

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
