using System;
using System.Windows;
using MAMP.Utility;
using System.Windows.Navigation;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : WindowBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public About()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the window is being rendered.
        /// </summary>
        /// <param name="e">Information about the event.</param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // The version is read when the window is first rendered, not in the constructor.
            this.buildNumber.Text = "Version: " + FileManager.GetCurrentMAMPBuildVersion(false);

            // Collapsed rather than Hidden, so the caption takes no space and the SizeToContent
            // window shrinks to fit when it is absent.
            this.lblX64Caption.Visibility = Settings.IsThis64BitBinariesDistro() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// OK button clicked, so exit. 
        /// </summary>
        /// <param name="sender">Information about the sender.</param>
        /// <param name="e">Information about the event.</param>
        private void OK_ButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Occurs whenever someone clicks or taps in a Hyperlink control's content area.
        /// </summary>
        /// <param name="sender">Sender info.</param>
        /// <param name="e">The event details.</param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A Hyperlink in a plain Window does not open its NavigateUri by itself, so the
            // address is passed on here.
            OpenDocumentOnSystem(e.Uri.ToString());
        }

        #region Private Methods

        private void WindowsXamlHost_ChildChanged(object sender, EventArgs e)
        {

        }

        #endregion
    }
}
