/*
 * Takes the serial typed into the window, trimmed of surrounding spaces, and hands it to the cloud
 * licence check; a refused serial shows an error and leaves the window open, and an accepted one
 * is thanked with a message box and closes it.
 */
using MAMP.Model;
using MAMPLib.Utility;
using System.Windows;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for EnterSerialCloud.xaml: the serial of the cloud licence goes to the
    /// licence check.
    /// </summary>
    public partial class EnterSerialCloud : WindowBase
    {
        public EnterSerialCloud(MAMPSettings data)
        {
            InitializeComponent();
            this.data = data;
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            if (!CloudTypeOperation.RegisterSerial(txtSerial.Text.Trim()))
            {
                // The window stays open so the serial can be corrected and sent again.
                logger.Add2Log("I", "Cloud serial was refused.");
                txtResult.Text = Properties.Resources.Serial_InvalidKey;
                return;
            }
            MessageBox.Show(Properties.Resources.Serial_ThankYou, Properties.Resources.Serial_CaptionTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }
    }
}
