/*
 * Maps Utility.AppType values to fixed display strings through a chain of equality checks.
 */
namespace MAMP.Model
{
    /// <summary>
    /// Gibt einen string zurück zu einer bestimmtem Klasse
    /// </summary>
    public static class GetNameBasedOnAppType
    {

        /// <summary>
        /// Je nach Klasse kommt ein namen (Apache, MySQL, PHP)
        /// </summary>
        public static string GetName(Utility.AppType typeApp)
        {

            // The checks run in order and the first match returns; for example, AppType.ApacheSSL
            // yields "Apache SSL" with a space, while VirtualHosts keeps its name without one.
            if (typeApp == MAMP.Utility.AppType.Apache)
                return "Apache";
            else if (typeApp == MAMP.Utility.AppType.Nginx)
                return "Nginx";
            else if (typeApp == MAMP.Utility.AppType.MySQL)
                return "MySQL";
            else if (typeApp == MAMP.Utility.AppType.Memcached)
                return "Memcached";
            else if (typeApp == MAMP.Utility.AppType.PHP)
                return "PHP";
            else if (typeApp == MAMP.Utility.AppType.ApacheSSL)
                return "Apache SSL";
            else if (typeApp == MAMP.Utility.AppType.NginxSSL)
                return "Nginx SSL";
            else if (typeApp == MAMP.Utility.AppType.VirtualHosts)
                return "VirtualHosts";
            else if (typeApp == MAMP.Utility.AppType.SMTP)
                return "SMTP";

            // Any AppType value that the chain does not list falls through to here, so callers
            // receive null rather than a name.
            return null;
        }
    }
}
