/*
 * Opens a window whose title and size come from the constructor arguments, and navigates its
 * embedded web browser to the given URL.
 */
using System.Windows;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for WebBrowserWindow.xaml
    /// </summary>
    public partial class WebBrowserWindow : WindowBase
    {
        public WebBrowserWindow(string WindowTitle,string NavigateUrl,int Width,int Height)
        {
            InitializeComponent();

            this.Title = WindowTitle;
            
            this.Width = Width;
            this.Height = Height;

            this.webbrowser.Navigate(NavigateUrl);
        }
    }
}
