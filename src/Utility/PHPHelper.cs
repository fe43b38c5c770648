/*
 * Reports which of five cache extensions are installed for a PHP version by testing for their DLL
 * files in that version's ext folder under the base path from Settings.
 * GetCachesAvailableForPHPVersion does the file checks and logging and returns one flag per cache.
 * The two list methods both call it and turn the flags into names: one lists only the caches
 * found, the other lists all five with an enabled flag. Both keep the fixed order apc, apcu,
 * eAccelerator, xCache, OPcache. Every call goes back to the disk, because no result is kept
 * between calls.
 */
using MAMP.Model;
using System.Collections.Generic;

namespace MAMP.Utility
{
    public class PHPHelper
    {
        public PHPHelper()
        {
        }

        /// <summary>
        /// Returns only the names whose DLL was found, in the fixed order; e.g. with only
        /// php_opcache.dll present the result is ["OPcache"], and with none of the files it is
        /// empty.
        /// </summary>
        public List<string> GetCacheNamesForPHPVersion(string phpver)
        {
            List<string> phpCaches = new List<string>();

            var caches = GetCachesAvailableForPHPVersion(phpver);

            if (caches.apc)
            {
                // These exact strings are what PHPEngine stores and compares, e.g. its OS filter
                // tests for "apc", so changing the spelling here changes that behaviour.
                phpCaches.Add("apc");
            }
            if (caches.apcu)
            {
                phpCaches.Add("apcu");
            }

            if (caches.eAccelerator)
            {
                phpCaches.Add("eAccelerator");
            }
            if (caches.xCache)
            {
                phpCaches.Add("xCache");
            }
            if (caches.OPcache)
            {
                phpCaches.Add("OPcache");
            }

            return phpCaches;
        }

        /// <summary>
        /// Returns exactly five entries in the fixed order whatever is installed, with IsEnabled
        /// telling whether each DLL was found, so a given position names the same cache for every
        /// version.
        /// </summary>
        public List<PHPCaches> GetCacheNamesForPHPVersionEx(string phpver)
        {
            List<PHPCaches> phpCaches = new List<PHPCaches>();

            var caches = GetCachesAvailableForPHPVersion(phpver);

            if (caches.apc)
            {
                phpCaches.Add(new PHPCaches { name = "apc", IsEnabled = true });
            }
            else
            {
                phpCaches.Add(new PHPCaches { name = "apc", IsEnabled = false });
            }

            if (caches.apcu)
            {
                phpCaches.Add(new PHPCaches { name = "apcu", IsEnabled = true });
            }
            else
            {
                phpCaches.Add(new PHPCaches { name = "apcu", IsEnabled = false });
            }

            if (caches.eAccelerator)
            {
                phpCaches.Add(new PHPCaches { name = "eAccelerator", IsEnabled = true });
            }
            else
            {
                phpCaches.Add(new PHPCaches { name = "eAccelerator", IsEnabled = false });
            }

            if (caches.xCache)
            {
                phpCaches.Add(new PHPCaches { name = "xCache", IsEnabled = true });
            }
            else
            {
                phpCaches.Add(new PHPCaches { name = "xCache", IsEnabled = false });
            }

            if (caches.OPcache)
            {
                phpCaches.Add(new PHPCaches { name = "OPcache", IsEnabled = true });
            }
            else
            {
                phpCaches.Add(new PHPCaches { name = "OPcache", IsEnabled = false });
            }

            return phpCaches;
        }

        public AvailableCacheTypes GetCachesAvailableForPHPVersion(string phpver)
        {
            AvailableCacheTypes phpCaches = new AvailableCacheTypes();

            // Folder is base path + bin\php\<version>\ext\; the DLL names below are appended
            // straight to it, so the trailing backslash is what separates folder and file name.
            string path = FileManager.ClearExcessBackSlashes(Settings.GetBaseMampPath() + @"bin\php\" + phpver + @"\ext\");

            // Every flag starts false, so a file that is not found leaves its cache reported as
            // absent.
            phpCaches.apc = false;
            phpCaches.apcu = false;
            phpCaches.eAccelerator = false;
            phpCaches.xCache = false;
            phpCaches.OPcache = false;

            SimpleLogger.Add2LogDirectly("Checking available caches for phpversion: " + phpver);

            // Each file is checked on its own, and a found file both sets its flag and adds a log
            // line; the eAccelerator and xCache flags map to all-lowercase file names.
            if (FileManager.FileExists(path + @"php_apc.dll"))
            {
                SimpleLogger.Add2LogDirectly("php_apc.dll is present.");
                phpCaches.apc = true;
            }

            if (FileManager.FileExists(path + @"php_apcu.dll"))
            {
                SimpleLogger.Add2LogDirectly("php_apcu.dll is present.");
                phpCaches.apcu = true;
            }

            if (FileManager.FileExists(path + @"php_eaccelerator.dll"))
            {
                SimpleLogger.Add2LogDirectly("php_eaccelerator.dll is present.");
                phpCaches.eAccelerator = true;
            }

            if (FileManager.FileExists(path + @"php_xcache.dll"))
            {
                SimpleLogger.Add2LogDirectly("php_xcache.dll is present.");
                phpCaches.xCache = true;
            }

            if (FileManager.FileExists(path + @"php_opcache.dll"))
            {
                SimpleLogger.Add2LogDirectly("php_opcache.dll is present.");
                phpCaches.OPcache = true;
            }

            // The start and finish lines are logged on every call, so each scan, two per PHPEngine
            // instance, adds its own block to the log.
            SimpleLogger.Add2LogDirectly("Finished Checking available caches.");

            return phpCaches;
        }
    }
}
