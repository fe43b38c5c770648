/*
 * Maps the start of a version string to MySQLVersion. For example, "5.7.20" gives Version57 and
 * "8.0.1" gives VersionUnknown. A prefix match also accepts "5.55" as Version55, and null text
 * throws.
 */
using MAMP.Model;
using System;

namespace MAMP.Utility
{
    public class MySQLUpgradeInfo
    {
        public static MySQLVersion GetMySQLVersionFromUpgradeText(string text)
        {
            if (text.StartsWith("5.5"))
            {
                return MySQLVersion.Version55;
            }
            else if (text.StartsWith("5.6"))
            {
                return MySQLVersion.Version56;
            }
            else if (text.StartsWith("5.7"))
            {
                return MySQLVersion.Version57;
            }
            else return MySQLVersion.VersionUnknown;
        }
        
    }
}
