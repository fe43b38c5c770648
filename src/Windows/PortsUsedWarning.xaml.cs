/*
 * Shows a warning about ports already in use and lets the user either open FindFreePorts or just
 * close. FindFreePorts receives the settings, start callback, PHP engine, running state and parser
 * that this window was given. Every other click handler only closes the window.
 */
using MAMP.Model;
using MAMP.Utility;
using System.Windows;
using static MAMP.Utility.NetworkHelper;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for PortsUsedWarning.xaml
    /// </summary>
    public partial class PortsUsedWarning : WindowBase
    {
        private MAMPSettings dataContext;
        private HandleRequestInBoolOutVoid startAppsReq;
        private bool isServersRunning;
        private PHPEngine phpEngine;
        private string message;

        public PortsUsedWarning(MAMPSettings dataContext, string message,
            HandleRequestInBoolOutVoid startAppsReq, PHPEngine phpEngine, bool isServersRunning, Parser parser)
        {
            InitializeComponent();
            this.ParserConfiguration = parser;
            this.dataContext = dataContext;
            this.startAppsReq = startAppsReq;
            this.isServersRunning = isServersRunning;
            this.message = message;
            this.phpEngine = phpEngine;
            this.txtMessage.Text = this.message;
        }

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            // The stored constructor values are passed on unchanged, and the new window is shown
            // before this one closes.
            FindFreePorts findports = new FindFreePorts(dataContext, startAppsReq, phpEngine, isServersRunning, ParserConfiguration);
            findports.Show();
            this.Close();
        }

        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void nobtn_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void nobtn_Click_4(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
