/*
 * Abstract base that holds PHP version, configuration, host and CGI port settings and a request
 * handler, all protected so only derived classes reach them.
 */
namespace MAMP.Model
{
    public abstract class BaseWebServer
    {
        protected string PhpVersion { get; set; }
        protected string PhpConf { get; set; }
        protected string PhpHost { get; set; }
        protected int PhpCGIPort { get; set; }
        protected Utility.ServiceHelper.HandleRequest request { get; set; }
    } 
}
