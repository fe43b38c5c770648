namespace MAMP.Model
{
    /// <summary>
    /// Holds only a cache name, used as an item in CacheUnit lists.
    /// </summary>
    public class PHPCacheSingle
    {
        public string name { get; set; }

    } //end class
} //end namespace
