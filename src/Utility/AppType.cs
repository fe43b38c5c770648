/*
 * Nine kinds numbered 0 to 8 in declared order, Apache first, SMTP last.
 */
namespace MAMP.Utility
{
    public enum AppType
    {
        Apache,
        Nginx,
        MySQL,
        Memcached,
        PHP,
        ApacheSSL,
        NginxSSL,
        VirtualHosts,
        SMTP
    }
}
