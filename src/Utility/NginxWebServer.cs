/*
 * Runs nginx together with a php-cgi FastCGI process as one web server. StartProcesses launches
 * php-cgi and then nginx unless both processes are found running. StopProcesses signals nginx to
 * stop and kills every php-cgi process along with its children. A successful start or stop invokes
 * the request set through SetNextProgramEntity, so callers can chain server operations, while
 * exceptions go to simpleExceptionHandler.
 */
using MAMP.Interfaces;
using MAMP.Model;
using System;

namespace MAMP.Utility
{
    public class NginxWebServer : BaseWebServer, IWebServer
    {
        /// <summary>
        /// When null, exceptions from start and stop are caught and dropped.
        /// </summary>
        public ServiceHelper.HandleErrorRequest simpleExceptionHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Only reported by GetPort; it is not put on the nginx command line here.
        /// </summary>
        int port;

        /// <summary>
        /// nginxport is the port returned by GetPort. phpCgiPort is the FastCGI port that php-cgi
        /// binds to.
        /// </summary>
        public NginxWebServer(string host, int nginxport, int phpCgiPort, string phpversion, string confpath)
        {
            this.PhpHost = host;
            this.port = nginxport;
            this.PhpCGIPort = phpCgiPort;
            this.PhpVersion = phpversion;
            this.PhpConf = confpath;
        }


        public int GetPort()
        {
            return this.port;
        }

        public string GetName()
        {
            return Constants.nginx_app;
        }

        public bool IsRunning()
        {
            // Matches by process name only, so processes of those names started elsewhere also
            // count as running.
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_NGINX) && ProccessHelper.IsProcessActiveByName(Constants.PROC_PHP_CGI))
            {
                return true;

            }
            return false;
        }

        public void StartProcesses()
        {

            // If both are already up, no process is started, but the chain still moves on through
            // OperationSuccess.
            if (!this.IsRunning())
            {
                try
                {
                    string fileToDo = "bin\\php\\" + this.PhpVersion + "\\php-cgi.exe";

                    string argument = string.Format(" -b {0}:{1}",this.PhpHost, this.PhpCGIPort)   +    
                                                                                                    " -c \"" + this.PhpConf + "\"";
                   
                    // php-cgi inherits this; without it the single php-cgi ends after its default
                    // 500 requests and PHP pages fail until the servers are restarted.
                    Environment.SetEnvironmentVariable("PHP_FCGI_MAX_REQUESTS", "0");
                    ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), fileToDo, argument);

                    // nginx gets its config path with backslashes turned to forward slashes, plus
                    // the bin\nginx\ folder as the extra argument.
                    ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), "bin\\nginx\\nginx.exe", " -c \"" + FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath() + Constants.mainconfPath + "nginx/nginx.conf") + "\"", Settings.GetBaseMampPath() + "bin\\nginx\\");


                    this.OperationSuccess();
                }
                catch (Exception exc)
                {
                    OperationException(exc);
                }

            }
            else
            {
                this.OperationSuccess();
            }

        }

        private void errorquesthandler(Exception e)
        {
        }

        private void resultquesthandler(string result)
        {
        }

        private void resultWithProcId(int ProcID)
        {
        }

        public void StopProcesses()
        {
            try
            {
                // -s stop, with the same config path as at start, signals the running nginx to
                // stop.
                ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), "bin\\nginx\\nginx.exe", " -s stop -c \"" + FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath() + Constants.mainconfPath + "nginx/nginx.conf\""), Settings.GetBaseMampPath() + "bin\\nginx\\");

                // Every php-cgi process found by name is killed, not just one started by this
                // object.
                var procList = ProccessHelper.GetProccessIDsByName(Constants.PROC_PHP_CGI);
                foreach (var item in procList)
                {
                    ProccessHelper.KillProcessAndChildren(item);
                }
                


                this.OperationSuccess();
                
            }
            catch (Exception exc)
            {
                OperationException(exc);
            }
        }




        /// <summary>
        /// Only success moves on to the next queued operation. Failure and exception handlers do
        /// not, so the chain stops there; an exception goes to simpleExceptionHandler.
        /// </summary>
        public void OperationSuccess()
        {

            StartNextOperation();
        }

        public void OperationFailed()
        {
        }

        public void OperationException(Exception exc)
        {
            if (simpleExceptionHandler != null)
            {
                simpleExceptionHandler(exc);
            }
        }

        public void SetNextProgramEntity(ServiceHelper.HandleRequest request)
        {
            // Only one follow-up is held, and each call replaces the previous one.
            this.request = request;
        }

        public void StartNextOperation()
        {
            // The request is not cleared after running, so every later success invokes it again.
            if (this.request != null)
            {
                this.request();
            }
        }

     
    }
}
