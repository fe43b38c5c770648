/*
 * Plain data record: a phpversion string with long id and minOS values plus independent boolean
 * flags.
 */
namespace MAMP.Model
{
    public class PHPVersion
    {
        public long id { get; set; }
        public string phpversion { get; set; }
        public bool mamp { get; set; }
        public bool active { get; set; }
        public long minOS { get; set; }
        public bool defaultver { get; set; }
        public bool defaultOs5 { get; set; }
        /// <summary>
        /// The four flags apc through OPcache are each set independently.
        /// </summary>
        public bool apc { get; set; }
        public bool eAccelerator { get; set; }
        public bool xcache { get; set; }
        public bool OPcache { get; set; }
    } //end class PHPVersion
} //end namespace
