/*
 * Keeps string settings in an in-memory dictionary and persists them to one file as JSON encrypted
 * with Windows DPAPI for the current user. Values are stored through ToString and read back
 * through Convert.ChangeType, with a caller-supplied fallback when a key is absent or conversion
 * fails. Changes stay in memory until Save writes the file. Load replaces the whole dictionary,
 * discarding unsaved changes. The static Cache class exposes one shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MAMP.Utility
{
    public class QuickCache
    {
        /// <summary>
        /// Path names a file, not a folder: Save creates its parent directory. The default sits in
        /// the roaming application-data folder, named after the assembly.
        /// </summary>
        public string Path { get; set; } = 
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +"\\" + Assembly.GetExecutingAssembly().GetName().Name;
        public Dictionary<string, string> Cache { get; private set; } = new Dictionary<string, string>();

        // Additional entropy to protect saved values from other apps
        private readonly byte[] entropy = new byte[5] { 0, 0, 0, 0, 0 }; 

        public void SaveValue<T>(string key, T value)
        {
            try
            {
                // A null key or null value is ignored without error.
                if (key == null || value == null) return;

                if (Cache.ContainsKey(key))
                {
                    Cache[key] = value.ToString();
                }  
                else
                {
                    Cache.Add(key, value.ToString());
                }
            }
            catch (Exception)
            {}
        }

        public T LoadValue<T>(string key, T fallback)
        {      
            try
            {
                if (!Cache.ContainsKey(key))
                    return fallback;

                if (Cache.TryGetValue(key, out string value))
                {
                    // A stored "42" read as int gives 42; a stored "abc" read as int throws inside
                    // ChangeType and the fallback is returned.
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch (Exception)
            {}

            return fallback;
        }

        public void DeleteValue(string key)
        {
            try
            {
                if (!Cache.ContainsKey(key))
                    return;

                Cache.Remove(key);
            }
            catch (Exception)
            {}
        }

        public void Save()
        {
            try
            {
                var dir = System.IO.Path.GetDirectoryName(Path);

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string content = JsonConvert.SerializeObject(Cache);
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                // entropy is DPAPI's optional entropy. Load must pass the same bytes or
                // Unprotect fails.
                byte[] encryptedBytes = ProtectedData.Protect(bytes, entropy, DataProtectionScope.CurrentUser);
                // FileMode.Create truncates any existing file, so every Save rewrites the whole
                // cache.
                using (FileStream stream = File.Open(Path, FileMode.Create)) 
                {
                    stream.Write(encryptedBytes, 0, encryptedBytes.Length);
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Error - could not save the cache " + Path + ": " + ex.Message);
            }
        }

        public void Load()
        {
            try
            {
                if (!File.Exists(Path))
                    return;

                byte[] encyrptedBytes = File.ReadAllBytes(Path);
                byte[] bytes = ProtectedData.Unprotect(encyrptedBytes, entropy, DataProtectionScope.CurrentUser);
                Cache = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(bytes));
            }
            catch (Exception)
            {
                // A file that cannot be decrypted, such as one saved under another Windows user,
                // or that is not valid JSON leaves the cache empty.
                Cache = new Dictionary<string, string>();
            }
        }

        public void Reset()
        {
            try
            {
                if (!File.Exists(Path))
                    return;

                File.Delete(Path);
            }
            catch (Exception)
            {}
        }
    }

    public static class Cache
    {
        /// <summary>
        /// Changing Path redirects later Save, Load and Reset calls of the shared instance, so it
        /// must be set before Load.
        /// </summary>
        public static string Path { get { return Instance.Path; } set { Instance.Path = value; } }
        public static QuickCache Instance { get; } = new QuickCache();
    }
}
