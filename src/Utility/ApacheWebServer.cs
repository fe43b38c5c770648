using MAMP.Interfaces;
using MAMP.Model;
using System;

namespace MAMP.Utility
{
    /// <summary>
    /// Apache web server implements IWebServer and handles all functionality integrated with IWebServer interface
    /// </summary>
    public class ApacheWebServer : BaseWebServer, IWebServer
    {
        public ServiceHelper.HandleRequest finishedrequest;

        public ServiceHelper.HandleErrorRequest simpleExceptionHandler
        {
            get;
            set;
        }
        int port;

        /// <summary>
        /// Apache web server has port property
        /// </summary>
        /// <param name="port"></param>
        public ApacheWebServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Return apache as string
        /// </summary>
        /// <returns></returns>
        public String GetName()
        {
            return Constants.apache_app;
        }

        /// <summary>
        /// Check whether apache is active
        /// </summary>
        /// <returns></returns>
        public Boolean IsRunning()
        {
            // Running means a process with the Apache name exists. Whether that process is
            // listening on this instance's port is not checked.
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE, false, true, null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Activate Apache
        /// </summary>
        public void StartProcesses()
        {
            // When Apache is already running nothing is started, and the queued next operation
            // runs at once, as it does after a stop.
            if (!IsRunning())
            {
                try
                {
                    // The config path is wrapped in quotes so a base path containing spaces stays
                    // a single argument to -f.
                    int ProcID = ProcessStartHelper.DoShellExecuteCommandProcessIDBlockUI(Settings.GetBaseMampPath(), @"\bin\apache\bin\httpd.exe", " -f " + "\"" + Settings.GetBaseMampPath() + Constants.mainconfPath + @"apache\httpd.conf" + "\"", null);
                    // Success is reported only after a child process of the started parent shows
                    // up. If the wait throws, control goes to OperationException and the next
                    // operation is skipped.
                    WaitForApacheChild(Constants.PROC_APACHE, ProcID);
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

        /// <summary>
        /// Stop Apache
        /// </summary>
        public void StopProcesses()
        {
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE, false, true, null))
            {
                //kill apache parent -> apache parents are respawning when the apache childs are killed
                ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE, false, null));

                //Keep an eye on apache parent. if apache parent close then kill child proceed
                ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE, true, null));
            }
            // Runs whether or not Apache was found, so the next operation always follows a stop
            // request.
            this.OperationSuccess();
        }

        /// <summary>
        /// webserver commands are successful
        /// </summary>
        public void OperationSuccess()
        {
            StartNextOperation();
        }

        /// <summary>
        /// webserver command failed
        /// </summary>
        public void OperationFailed()
        {
            OperationException(new Exception("Could not start Apache process."));
        }

        /// <summary>
        /// Webserver command Exception handling
        /// </summary>
        /// <param name="exc"></param>
        public void OperationException(Exception exc)
        {
            // Without a handler the exception is dropped with no other trace.
            if (simpleExceptionHandler != null)              
            {
                simpleExceptionHandler(exc);
            }
        }
        /// <summary>
        /// Polls once per second, up to 10 times, so it blocks the calling thread for at most about
        /// 10 seconds. A final check after the loop decides whether to throw.
        /// </summary>
        private void WaitForApacheChild(String processName, int ProcID)
        {
            for (int i = 0; i < 10; i++)
            {
                if (ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
                    break;
                else
                    System.Threading.Thread.Sleep(1000);
            }
            if (!ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
            {
                throw new Exception("Could not wait for starting of Apache child. Apache parent process id is: " + ProcID);
            }
        }

        /// <summary>
        /// Sets the operation to run after this one succeeded
        /// </summary>
        /// <param name="request"></param>
        public void SetNextProgramEntity(ServiceHelper.HandleRequest request)
        {
            // Only one follow-up is held, and each call replaces the previous one.
            this.request = request;
        }
        public void StartNextOperation()
        {
            // With no follow-up set, a success simply ends the chain.
            if (request != null)
            {
                request();
            }
        }

        public int GetPort()
        {
            // Returns the port given to the constructor. It is not read back from the Apache
            // config.
            return port;
        }
    }
}
