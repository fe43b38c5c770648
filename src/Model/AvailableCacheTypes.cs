/*
 * Plain settable record of five boolean flags, one per cache type, each false until set.
 */
namespace MAMP.Model
{
    public class AvailableCacheTypes
    {
        public bool apc { get; set; }
        public bool eAccelerator { get; set; }
        public bool xCache { get; set; }
        public bool OPcache { get; set; }
        public bool apcu { get; set; }
    }
}
