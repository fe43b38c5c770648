/*
 * Offers new ports when a server's port is taken: the constructor checks the port of the selected
 * web server (Nginx or Apache, never both) and the MySQL port, and for each taken one records the
 * old port with the next free port above it. The list is bound to lstPorts. UseNext writes the
 * proposed ports through the shared parser, updates the settings and starts the servers, while
 * Anyway only closes the window.
 */
using MAMP.Model;
using MAMP.Utility;
using System.Collections.Generic;
using System.Windows;
using static MAMP.Utility.NetworkHelper;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for FindFreePorts.xaml
    /// </summary>
    public partial class FindFreePorts : WindowBase
    {
        private HandleRequestInBoolOutVoid startAppsReq;
        private List<PortsUsed> portsUsed = new List<PortsUsed>();

        /// <summary>
        /// Lists the servers whose port is taken, each with the next free port proposed.
        /// </summary>
        public FindFreePorts(MAMPSettings data, HandleRequestInBoolOutVoid startAppsReq, PHPEngine phpEngine, bool isServersRunning, Parser parser)
        {
            InitializeComponent();
            this.data = data;
            this.ParserConfiguration = parser;
            this.startAppsReq = startAppsReq;

            if (data.WebServer == Constants.nginx_app)
            {
                AddIfTaken(AppType.Nginx, data.nginxport);
            }
            else
            {
                AddIfTaken(AppType.Apache, data.apacheport);
            }
            AddIfTaken(AppType.MySQL, data.mysqlport);
            lstPorts.ItemsSource = portsUsed;
        }

        /// <summary>
        /// A port counted as free is left out of the list; otherwise the search walks upward one
        /// port at a time, e.g. 8888 and 8889 taken and 8890 free gives portNew 8890.
        /// </summary>
        private void AddIfTaken(AppType typeApp, int port)
        {
            if (CheckAllPorts.CheckSinglePort(port))
            {
                return;
            }
            int portNew = port + 1;
            while (!CheckAllPorts.CheckSinglePort(portNew))
            {
                portNew++;
            }
            portsUsed.Add(new PortsUsed { typeApp = typeApp, name = GetNameBasedOnAppType.GetName(typeApp), port = port, portNew = portNew });
        }

        /// <summary>
        /// Writes the new ports into the servers' configuration files and starts the servers.
        /// </summary>
        private void UseNext_Click(object sender, RoutedEventArgs e)
        {
            Parser parser = ParserConfiguration;
            foreach (var item in portsUsed)
            {
                if (item.typeApp == AppType.Apache)
                {
                    parser.writeApachePortToConf(item.portNew);
                    data.apacheport = item.portNew;
                }
                else if (item.typeApp == AppType.Nginx)
                {
                    parser.writeNginxPortToConf(item.portNew);
                    data.nginxport = item.portNew;
                }
                else if (item.typeApp == AppType.MySQL)
                {
                    // MySQL's new port goes into its own configuration and into the phpMyAdmin
                    // configuration, once for index 0 and once for 5, so phpMyAdmin follows the
                    // server.
                    parser.writeMySQLPortToConf(item.portNew);
                    parser.WritemySQLPortToPhpMyAdminConf(item.portNew.ToString(), 0);
                    parser.WritemySQLPortToPhpMyAdminConf(item.portNew.ToString(), 5);
                    data.mysqlport = item.portNew;
                }
            }
            // All edits are saved in one call after the loop, before the servers are started with
            // the new ports.
            parser.SaveChanges();
            logger.Add2Log("I", "Saved free ports to configuration.");
            startAppsReq(true);
            Close();
        }

        /// <summary>
        /// Keeps the ports as they are.
        /// </summary>
        private void Anyway_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
