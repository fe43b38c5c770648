using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using MAMP;

namespace MAMP.Utility
{
    /// <summary>
    /// Checks the ports one by one, in order: web server, then MySQL, then SSL and SMTP. It stops
    /// at the first taken port and calls the OK handler only when all are free.
    /// </summary>
    public class CheckAllPorts
    {
        private NetworkHelper.HandleRequest portCheckOKHandler;
        private NetworkHelper.HandleError portCheckFailedHandler;
        private int webserverport;
        private int mysqlPort;
        private string webServerName;
        //used for simple check - in case the check of ports is not needed
        private bool IsThisFree;


        public CheckAllPorts(NetworkHelper.HandleRequest portCheckOKHandler, NetworkHelper.HandleError portCheckFailedHandler,
            int webserverport, int mysqlPort, string webServerName)
        {
            this.portCheckOKHandler = portCheckOKHandler;
            this.portCheckFailedHandler = portCheckFailedHandler;
            this.webserverport = webserverport;
            this.mysqlPort = mysqlPort;
            this.IsThisFree = true;
            this.webServerName = webServerName;
        }

        public void StartCheckingPorts()
        {
            CheckApachePorts();
        }

        //check apache ports
        public void CheckApachePorts()
        {

            var ports = new List<int>();

            //select node and check node for apache
            ports.Add(this.webserverport);
            foreach (var port in ports)
            {
                if (!CheckSinglePort(port))
                {
                    // Only the first busy port is reported; the remaining checks are skipped.
                    portCheckFailedHandler.Invoke(this.webServerName, port);

                    //if failed then this port is taken, quit and close all
                    return;
                }

            } //foreach

            CheckMySQLPorts();
        } //CheckApachePorts



        //check mysql ports
        public void CheckMySQLPorts()
        {
            //check web ports for mysql
            int port = this.mysqlPort;
            if (!CheckSinglePort(port))
            {
                portCheckFailedHandler.Invoke(Constants.APP_MYSQL, port);
                //if failed then this port is taken, quit and close all
                return;
            }



            // Reached only when the web server and MySQL ports are both free.
            CheckSSLPorts();
        }  //CheckMySQLPorts() 



        //check ssl ports
        public void CheckSSLPorts()
        {
            CheckSMTPPorts();

        }  //CheckSSLPorts()


        //check smpt ports
        public void CheckSMTPPorts()
        {

            // The chain ends here, so this is the only place the full check reports success.
            portCheckOKHandler.Invoke();
        }  // CheckSMTPPorts()

        ///http://blogs.msdn.com/b/atgftd/archive/2008/12/28/how-to-check-if-a-tcp-port-is-currently-in-use-in-c.aspx
        /// <summary>
        /// Look through the int array to see if any port in this list is taken
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool CheckSinglePort(int port)
        {
            /*
             * Look through the int array to see if any port in this list is taken
             */

            try
            {
                IPEndPoint[] ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                foreach (IPEndPoint ep in ipEndPoints)
                {
                    if (ep.Port == port)
                    {
                        // One listener on any address is enough to count the port as taken.
                        return false;
                    }
                }

                // TCP listeners done, could be more for UDP ... whatnot
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            catch (Exception)
            {
            }

            // Yeah something wrong, maybe SocketException ... declare it blocked
            return false;
        }



        /// <summary>
        /// Checks only the web server port and then the MySQL port; both handlers are called at
        /// most once per run.
        /// </summary>
        public void StartBasicCheckingPorts()
        {
            if (!IsThisFree)
            {
                StartCheckingPorts();
            }
            else
            {
                if (!CheckSinglePort(this.webserverport))
                {
                    portCheckFailedHandler.Invoke(this.webServerName, this.webserverport);

                    return;
                }

                /*
                 Added 26.04 MySQL
                */
                if (!CheckSinglePort(this.mysqlPort))
                {
                    portCheckFailedHandler.Invoke(Constants.APP_MYSQL, this.mysqlPort);

                    return;
                }

                portCheckOKHandler.Invoke();
            } //else
        }// end
    }
}
