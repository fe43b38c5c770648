using System;
using System.ServiceProcess;

namespace MAMP.Utility
{
    /// <summary>
    /// The callbacks that process and server helpers hand on, and the Windows services of the
    /// stack (System.ServiceProcess.ServiceController).
    /// </summary>
    public class ServiceHelper
    {
        public delegate void HandleRequest();
        public delegate void HandleErrorRequest(Exception exception);
        public delegate void HandleRequestWithResult(string result);
        public delegate void HandleRequestWithProcessID(int processID);

        /// <summary>
        /// True when the service is installed and running; false when it is missing, stopped, or
        /// services cannot be queried on this system.
        /// </summary>
        public static bool IsServiceActive(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops a running service and waits up to 30 seconds for it. Returns false, after
        /// calling errorHandler, when it cannot be stopped; a service that is not running counts
        /// as stopped.
        /// </summary>
        public static bool ServiceStop(string serviceName, HandleRequest stoppedHandler, HandleErrorRequest errorHandler)
        {
            try
            {
                if (IsServiceActive(serviceName))
                {
                    using (var service = new ServiceController(serviceName))
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
                if (stoppedHandler != null)
                {
                    stoppedHandler();
                }
                return true;
            }
            catch (Exception ex)
            {
                if (errorHandler != null)
                {
                    errorHandler(ex);
                }
                return false;
            }
        }
    }
}
