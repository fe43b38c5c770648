/*
 * Hosts the cloud panel and passes each button click, with its sender and event args unchanged, to
 * one of three handlers that the creator supplies. The control itself holds no cloud logic.
 */
using MAMP.Utility;
using System.Windows;
using System.Windows.Controls;

namespace MAMP.UserControls
{
    /// <summary>
    /// Interaction logic for ucCloud.xaml
    /// </summary>
    public partial class ucCloud : UserControl
    {
        private NetworkHelper.HandleCloud TurnOnOff { get; set; }
        private NetworkHelper.HandleCloud RegisterUpload { get; set; }
        private NetworkHelper.HandleCloud BuyDownload { get; set; }
        /// <summary>
        /// All three delegates are stored as given. Each click handler invokes its delegate
        /// directly, so a null argument makes the matching button throw when clicked.
        /// </summary>
        public ucCloud(NetworkHelper.HandleCloud TurnOnOff
            , NetworkHelper.HandleCloud RegisterUpload
            , NetworkHelper.HandleCloud BuyDownload
            ) : base()
        {
            InitializeComponent();
            this.TurnOnOff = TurnOnOff;
            this.RegisterUpload = RegisterUpload;
            this.BuyDownload = BuyDownload;
        }

        private void TurnOnCloud_Click(object sender, RoutedEventArgs e)
        {
            TurnOnOff(sender, e);
        }

        private void Cloud_Register(object sender, RoutedEventArgs e)
        {
            RegisterUpload(sender, e);
        }

        private void Cloud_Buy(object sender, RoutedEventArgs e)
        {
            BuyDownload(sender, e);
        }

    }
}
