using System.Runtime.Serialization;
using System.Security.AccessControl;

namespace MAMP.Model
{
    /// <summary>
    /// Hold the data Permission per path - path, name, and rights
    /// inside the object FileSystemRights = enum bit flag.
    /// </summary>
    [DataContract]
    public class PermissionData
    {
        /// <summary>
        /// Set per path, so the path and its outcome are read together.
        /// </summary>
        [DataMember]
        public bool success { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string path { get; set; }
        [DataMember]
        public FileSystemRights rights { get; set; }
    }
}
