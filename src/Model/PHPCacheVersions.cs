/*
 * Plain data record: id, name, module string and a zendextension flag.
 */
namespace MAMP.Model
{
    public class PHPCacheVersions
    {
        public long id { get; set; }

        public string name { get; set; }

        public string module { get; set; }
        public bool zendextension { get; set; }
    } //end class
} //end namespace
