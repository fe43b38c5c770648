/*
 * Plain data record: name and shortname strings plus an observable CacheUnit collection of
 * PHPCacheSingle items.
 */
using System.Collections.ObjectModel;

namespace MAMP.Model
{
    public class PHPVersionMAMP
    {
        public string name { get; set; }
        public string shortname { get; set; }
        public virtual ObservableCollection<PHPCacheSingle> CacheUnit { get; set; }
    } //end class PHPVersionMAMP
} //end namespace
