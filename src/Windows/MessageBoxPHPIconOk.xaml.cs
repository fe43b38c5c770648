/*
 * A single-button message window that also carries a hyperlink. The constructor sets the window
 * title and message text and keeps the link target in a field. Clicking the link opens that stored
 * target through OpenDocumentOnSystem. The OK button just closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using static MAMP.Utility.Constants;
using static MAMP.Windows.ControlPanel;

namespace MAMP.Windows
{
    public partial class MessageBoxPHPIconOk : WindowBase
    {
        string title;
        string Message;
        string hyperlink;
        public MessageBoxPHPIconOk()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The title argument goes to the window's Title property, not the title field.
        /// </summary>
        public MessageBoxPHPIconOk(string title, string Message, string hyperlink) : this()
        {
            this.Message = Message;
            this.hyperlink = hyperlink;
            this.Title = title;
            txtMessage.Text = this.Message;
        }

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // This opens the target passed to the constructor rather than the Uri carried in the
            // navigate event arguments.
            OpenDocumentOnSystem(this.hyperlink);
        }
    }
}
