/*
 * Runs one of three MySQL maintenance tools (repair, upgrade or check) against the configured port
 * and shows the tool's output line by line in a list. The constructor picks the window texts from
 * the command type. It also wires SendChunckOfData so that each output chunk is marshalled to the
 * UI thread and appended to the list. DoCommand_Click builds the argument string and passes
 * ProcessStartHelper the executable, the arguments, ResultWithString, ExceptionResult and that
 * event. The two callbacks log the outcome and hide the progress indicator again.
 */
using MAMP.Model;
using MAMP.Utility;
using System;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for MySQLCheckCommandWindow.xaml
    /// </summary>
    public partial class MySQLCheckCommandWindow : WindowBase
    {
        public MySQLToolsCommandEnum commandType { get; set; }

        public event EventHandler<ProcessEventArgs> SendChunckOfData;

        public MySQLCheckCommandWindow(MySQLToolsCommandEnum command, MAMPSettings data)
        {
            InitializeComponent();
            this.data = data;
            commandType = command;
            // The handler goes through Dispatcher.Invoke before touching the list, so chunks
            // raised on another thread can still be added. Scrolling after each add keeps the
            // newest line in view.
            SendChunckOfData += (source, args) =>
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    lstCommandLines.Items.Add(args.message);
                    ScrollToLatestItem();
                }));
            };
            // Any command value other than repair or update falls through to the check texts.
            if (this.commandType == MySQLToolsCommandEnum.repair)
            {
                Title = MAMP.Properties.Resources.MySQLTools_RepairCaption;
                lblCommandActionHeader.Text = MAMP.Properties.Resources.MySQLTools_RepairText;
                DoCommand.Content = MAMP.Properties.Resources.MySQLTools_RepairCommand;
            }
            else if (this.commandType == MySQLToolsCommandEnum.update)
            {
                Title = MAMP.Properties.Resources.MySQLTools_UpgradeCaption;
                lblCommandActionHeader.Text = MAMP.Properties.Resources.MySQLTools_UpgradeText;
                DoCommand.Content = MAMP.Properties.Resources.MySQLTools_UpgradeCommand;
            }
            else
            {
                Title = MAMP.Properties.Resources.MySQLTools_CheckCaption;
                lblCommandActionHeader.Text = MAMP.Properties.Resources.MySQLTools_CheckText;
                DoCommand.Content = MAMP.Properties.Resources.MySQLTools_CheckCommand;
            }
        }

        private void CancelInstall_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DoCommand_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means each run shows only its own output.
            lstCommandLines.Items.Clear();
            ScrollToLatestItem();

            ActionInProgress.Visibility = Visibility.Visible;
            string command = string.Empty;

            if (commandType == MySQLToolsCommandEnum.repair)
            {
                logger.Add2Log("I", "Selected repair command.");
                // The app setting is a format string whose {0} receives the MySQL port, and a
                // space is put in front of the result. For example, a setting "-P {0}
                // --auto-repair" with port 3306 gives " -P 3306 --auto-repair".
                command = " " + string.Format(Settings.ReadAppSetting("RepairMysqlCommand"), data.mysqlport);
            }
            else if (commandType == MySQLToolsCommandEnum.update)
            {
                logger.Add2Log("I", "Selected upgrade command.");
                command = " " + string.Format(Settings.ReadAppSetting("UpgradeMysqlCommand"), data.mysqlport);
            }
            else
            {
                logger.Add2Log("I", "Selected check command.");
                command = " " + string.Format(Settings.ReadAppSetting("CheckMysqlCommand"), data.mysqlport);
            }

            logger.Add2Log("I", "Starting mysql command:" + command);

            // Only the upgrade runs mysql_upgrade. The return keeps it from also running
            // mysqlcheck.exe below.
            if (commandType == MySQLToolsCommandEnum.update)
            {
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(
                Settings.GetBaseMampPath(),
                "bin\\mysql\\bin\\mysql_upgrade",
                command,
                ResultWithString,
                ExceptionResult,
                SendChunckOfData);

                return;

            }
                // Repair and check both run mysqlcheck.exe and differ only in the argument string
                // built above.
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(
                Settings.GetBaseMampPath(),
                "bin\\mysql\\bin\\mysqlcheck.exe",
                command,
                ResultWithString,
                ExceptionResult,
                SendChunckOfData);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The string s is not added to the list, because output reaches the list through
        /// SendChunckOfData. This method only logs and hides the progress indicator.
        /// </summary>
        private void ResultWithString(string s)
        {
            logger.Add2Log("I", "Got string from mysql command.");
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                ActionInProgress.Visibility = Visibility.Collapsed;
                ScrollToLatestItem();
            }));
        }

        private void ExceptionResult(Exception e)
        {
            if (e.Message != null)
            {
                logger.Add2Log("E", "Error ic executing mysql command:" + e.Message);
            }
            else
            {
                logger.Add2Log("E", "Error ic executing mysql command");
            }

            // As in ResultWithString, the indicator is hidden on the UI thread, so the window
            // leaves its busy state after a failure too.
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                ActionInProgress.Visibility = Visibility.Collapsed;
                ScrollToLatestItem();
            }));
        }

        private void ScrollToLatestItem()
        {
            try
            {
                // With zero or one item nothing is selected or scrolled; from two items on, the
                // last item is selected and brought into view. Any exception here is only logged
                // and does not propagate to the output handler.
                int count = lstCommandLines.Items.Count;
                if (count > 1)
                {
                    lstCommandLines.SelectedIndex = count - 1;
                    lstCommandLines.ScrollIntoView(lstCommandLines.Items[lstCommandLines.Items.Count - 1]);
                }
            }
            catch (Exception e)
            {
                logger.Add2Log("E", $"Error in scrolling items: {e.Message}");
            }
        }
    }
}
