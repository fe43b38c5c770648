/*
 * Declares delegate types for callbacks and offers stateless static network helpers. They list the
 * machine's IPv4 addresses, test whether a local port can be bound or connected to, and validate
 * port and host-name text. They also build the URL for opening a site, ping a remote host, and
 * pick a random package server name.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MAMP.Utility
{
    public class NetworkHelper
    {

     

        public delegate Task<bool> HandleChangeCloudStatuses(bool activeState, bool ignoreCheck);
  

        public delegate void HandleCloudLayerSetMessage(string message);
        public delegate void HandleCloudLayerChangeState(Visibility state);

        public delegate void HandleRequestWithStringParam(string data);
        public delegate void HandleChangeWithNumberId(int id);
        public delegate void HandleError(string app, int port);
        public delegate void HandleCloud(object sender, RoutedEventArgs e);
        public delegate void HandleCloudProgress(int num);
        public delegate void HandleRequest();
        public delegate void HandleRequestInBoolOutVoid(bool type);

        public delegate void HandleRequestInIntOutVoid(int type);

        /// <summary>
        /// Resolves the machine's own host name and keeps only IPv4 (InterNetwork) addresses, so
        /// IPv6 entries are skipped. A failed DNS lookup throws to the caller.
        /// </summary>
        public static List<string> GetInterNetworkIPAddress()
        {
            List<String> ips = new List<string>();
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ips.Add(ip.ToString());
                }
            }

            return ips;
        }

        public static bool IsPortAvailable(int port)
        {
            try
            {
                // Only the first address that localhost resolves to is tried, which may be IPv4 or
                // IPv6. True means the port could be bound at that moment, and any exception gives
                // false.
                TcpListener tcpListener = new TcpListener(Dns.GetHostEntry("localhost").AddressList[0], port);
                tcpListener.Start();
                tcpListener.Stop();
                return true;
            }
            catch (SocketException)
            {
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static bool GetPortNumberFromText(string text, out int port)
        {
            // The out value keeps whatever was parsed even when the range check fails. For
            // example, "70000" returns false with port set to 70000, while "8080" returns true.
            if (Conversions.IntgerFromString(text,out port))
            {
                if (port > 0 && port < 65536)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool GetVirtualHostNameFromText(string text, out string hostname)
        {
            hostname = null;
            // Uri.CheckHostName accepts DNS names and IP addresses. For example, "site.test"
            // passes, while "my site" returns Unknown and gives false with hostname left null.
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text)&& Uri.CheckHostName(text) != UriHostNameType.Unknown)
            {
                hostname = text;
                return true;
            }
            return false;
        }

        public static string CreateLinkToOpenSite(int defapacheport, int defsslport, string servername, bool isSsl, string hostport)
        {
            var link = "http://";
            if (isSsl)
            {
                link = "https://";
                
            }

            link = link + servername;

            if (!string.IsNullOrEmpty(hostport) && !string.IsNullOrWhiteSpace(hostport))
            {
                link = link + ":" + hostport;
            }
            else
            {
                if (isSsl)
                {
                    if (defsslport != 443)
                    {
                        link = link + ":" + defsslport;
                    }
                }
                else
                {
                    if (defapacheport != 80)
                    {
                        link = link + ":" + defapacheport;
                    }
                }
            }

            return link;
        }

        public static bool CheckIfInternetConnectionIsOn()
        {

            Ping pingSender = new Ping();

            PingOptions options = new PingOptions();

            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted.
            string data = string.Empty;

            for (int i = 0; i < 32; i++)
            {
                data = data + "a";
            }
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // Milliseconds, so any reply slower than 120 ms counts as no connection.
            int timeout = 120;


            PingReply reply;
            using (pingSender)
            {
                // A host that cannot be resolved makes Send throw PingException, which reaches the
                // caller instead of becoming false.
                reply = pingSender.Send(Constants.mampdownloadsite, timeout, buffer, options);
            }

            return reply.Status == IPStatus.Success;

        }



        public static string RandomizeMAMPRepositoryServerName()
        {
            var rnd = new Random();

            // The upper bound of Next is exclusive, so the result is one of "packages1" to
            // "packages10". A new Random per call is seeded from the clock, so calls in quick
            // succession can return the same name.
            int randomBetweenRange = rnd.Next(1, 11); //Range is max 10 servers

            return "packages" + randomBetweenRange.ToString();
        }




        #region Tests

        public static bool CheckIfLocalPortIsOpen(int port)
        {
            var tcpClient = new System.Net.Sockets.TcpClient();

            try
            {
                tcpClient.Connect("127.0.0.1", port);
                tcpClient.Close();
                return true;
            }
            catch (Exception)
            {
                //Could not connect!!
                tcpClient.Close();
            }

            return false;
        }

        public static bool CheckInternetPing()
        {
            try
            {
                Ping myPing = new Ping();
                String host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                // Unlike CheckIfInternetConnectionIsOn, every exception here, including failed
                // name resolution, yields false.
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
            }
            return false;
        }



        #endregion
    }
}
