/*
 * Shows a window whose data context is a new BrowserControl model holding the URL passed to the
 * constructor.
 */
using System.Windows;
using MAMP.Model;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for ChromiumBrowserWindow.xaml
    /// </summary>
    public partial class ChromiumBrowserWindow : WindowBase
    {
        public ChromiumBrowserWindow(MAMPSettings data, string url)
            : base()
        {
            this.InitializeComponent();

            BrowserControl mainmodel = new BrowserControl();
            mainmodel.Url = url;
            // The Url is filled in before the model becomes the data context, so bindings see the
            // given address when they first read it.
            this.DataContext = mainmodel;
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {

        }

        private void GoForward_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
