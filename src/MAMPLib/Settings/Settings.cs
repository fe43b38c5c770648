using MAMP.Utility;
using Microsoft.Win32;

namespace MAMPLib.Settings
{
    /// <summary>
    /// The program's registry values. A registry path names its root key first, e.g.
    /// HKEY_CURRENT_USER\Software\company\program\.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Returns null when the key or the value does not exist.
        /// </summary>
        public static string GetRegistryKey(string registryPath, string keyName)
        {
            return Registry.GetValue(registryPath.TrimEnd('\\'), keyName, null) as string;
        }

        public static void SetRegistryKey(string registryPath, string keyName, string value)
        {
            Registry.SetValue(registryPath.TrimEnd('\\'), keyName, value);
        }

        public static string GetRegistryPathForMamp()
        {
            return Constants.registryCurrentUser + @"\" + Constants.registrySoftwareBranch + @"\" + Constants.companyName + @"\" + Constants.appName + @"\";
        }

        /// <summary>
        /// Asks the licence server whether the cloud is registered on this machine.
        /// </summary>
        public static bool IsCloudRegistered()
        {
            return MAMPLib.Utility.CloudTypeOperation.StartOperation() == MAMPLib.Utility.ZendUnitTestTypes.Registered;
        }
    }
}
