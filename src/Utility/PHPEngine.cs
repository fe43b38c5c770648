/*
 * Builds two cache-choice lists and answers lookups into them by a pair of indices: one list is
 * for the PHP version the parser reports as maximum, the other for its minimum. The constructor
 * fills both lists at once. Each list starts with the Cache_off resource entry at index 0,
 * followed by the cache names PHPHelper finds on disk for that version, less "apc" when
 * OSDetails.VistaOrNewer is false. Callers pass a version id, where 0 selects the minimum list and
 * any other value the maximum, and a cache index into that list. The lists are built once per
 * instance, so files added or removed later are not seen until a new PHPEngine is made.
 */
using MAMP.Helpers;
using MAMP.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MAMP.Utility
{
    public class PHPEngine
    {
        /// <summary>
        /// Source of both version names; it is read only while the lists are built in
        /// InitPHPDataMembers.
        /// </summary>
        Parser parser;
        public bool IsMax { get; set; }
        /// <summary>
        /// The class itself never reads or writes this or minCacheId.
        /// </summary>
        public int maxCacheId { get; set; }
        public int minCacheId { get; set; }
        /// <summary>
        /// Name, short name and cache list for the parser's minimum PHP version, selected by
        /// phpVersionId 0 in the lookups below; maxphp answers every other id.
        /// </summary>
        public PHPVersionMAMP minphp { get; set; }
        public PHPVersionMAMP maxphp { get; set; }


        public PHPEngine(Parser parser)
        {
            this.parser = parser;
            // Runs the whole build before the constructor returns, including one disk scan per
            // version through PHPHelper.
            InitPHPDataMembers();
        }

        private void InitPHPDataMembers()
        {
            minphp = new PHPVersionMAMP();
            minphp.CacheUnit = new ObservableCollection<PHPCacheSingle>();


            maxphp = new PHPVersionMAMP();
            maxphp.CacheUnit = new ObservableCollection<PHPCacheSingle>();

            maxphp.name = this.parser.GetPhpMax();
            maxphp.shortname = this.parser.GetPHPShortName(this.parser.GetPhpMax());

            minphp.name = this.parser.GetPhpMin();
            minphp.shortname = this.parser.GetPHPShortName(this.parser.GetPhpMin());

            PHPHelper phpH = new PHPHelper();

            List<string> minCaches = phpH.GetCacheNamesForPHPVersion(minphp.name);
            List<string> maxCaches = phpH.GetCacheNamesForPHPVersion(maxphp.name);

            // default add option

            minphp.CacheUnit.Add(new PHPCacheSingle() { name = Properties.Resources.Cache_off });
            // Index 0 of each list is the off entry, so cache index 0 means no cache and detected
            // caches start at 1; e.g. if apcu and OPcache are found, the list is [Cache_off, apcu,
            // OPcache] and index 2 names OPcache.
            maxphp.CacheUnit.Add(new PHPCacheSingle() { name = Properties.Resources.Cache_off });

            foreach (var c in minCaches)
            {
                // Only "apc" can be dropped here; every other name found on disk is added in the
                // order PHPHelper returns it.
                bool isAvailableForOS = IsCacheAvailableForOs(c);
                if (isAvailableForOS)
                {
                    minphp.CacheUnit.Add(new PHPCacheSingle() { name = c });
                }
            }

            foreach (var c in maxCaches)
            {
                bool isAvailableForOS = IsCacheAvailableForOs(c);
                if (isAvailableForOS)
                {
                    maxphp.CacheUnit.Add(new PHPCacheSingle() { name = c });
                }
            }
        }

        /// <summary>
        /// Returns false only for "apc" when VistaOrNewer is false, and true for every other name;
        /// the OS details are fetched again on each call, once per cache name.
        /// </summary>
        private bool IsCacheAvailableForOs(string cacheName)
        {
            OSDetails osDetails = SytemInformation.GetOSDetails();

            if (cacheName == "apc")
            {
                if (!osDetails.VistaOrNewer) return false;
            }
            else
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Checks the pair by indexing the chosen list. A negative cache index passes without a
        /// lookup. An index past the end throws ArgumentOutOfRangeException from the collection,
        /// and that exception is rethrown to the caller rather than turned into false.
        /// </summary>
        public bool ValidatePHPVersionAndCache(int phpVersionId, int phpCacheId)
        {
            try
            {
                if (phpCacheId < 0) return true; // no need to validate 
                string res;

                if (phpVersionId == 0)
                {
                    res = minphp.CacheUnit[phpCacheId].name;
                }
                else
                {
                    res = maxphp.CacheUnit[phpCacheId].name;
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A negative cache index gives an empty string; otherwise the name at that index, e.g.
        /// version 1, cache 0 gives the Cache_off text of the maximum list.
        /// </summary>
        public string GetCacheName(int phpVersionId, int phpCacheId)
        {
            if (phpCacheId < 0) return string.Empty;
            if (ValidatePHPVersionAndCache(phpVersionId, phpCacheId))
            {
                string res;

                if (phpVersionId == 0)
                {
                    res = minphp.CacheUnit[phpCacheId].name;
                }
                else
                {
                    res = maxphp.CacheUnit[phpCacheId].name;
                }

                return res;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the version's name, not a cache name, yet the cache index must still be negative
        /// or inside the selected list, or the validation call throws.
        /// </summary>
        public string GetVersionName(int phpVersionId, int phpCacheId)
        {
            if (ValidatePHPVersionAndCache(phpVersionId, phpCacheId))
            {
                string res;

                if (phpVersionId == 0)
                {
                    res = minphp.name;
                }
                else
                {
                    res = maxphp.name;
                }

                return res;
            }
            return string.Empty;
        }
    }
}
