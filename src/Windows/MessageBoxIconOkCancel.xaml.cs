/*
 * A dialog that either asks yes/no or, when informative is true, shows only a confirm button. The
 * constructor stores and displays the message and caption. After rendering, OnContentRendered
 * swaps the visible button panel. The yes handler logs the path of the application log, opens that
 * file through OpenNotepad, records the choice and closes. The no handler records the choice and
 * closes, so callers read clickedYes or clickedNo once the window is gone.
 */
using System;
using MAMP.Utility;
using System.Windows;
using System.Windows.Controls;
using static MAMP.Utility.Constants;
using static MAMP.Windows.ControlPanel;

namespace MAMP.Windows
{
    public partial class MessageBoxIconOkCancel : WindowBase
    {
        public bool clickedYes { get; set; }
        public bool clickedNo { get; set; }
        public string Message { get; set; }
        public string MessageAdditional { get; set; }
        public string Caption { get; set; }

        private bool informative = false;

        public MessageBoxIconOkCancel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the main message and caption reach the UI here; MessageAdditional is stored as a
        /// property but is not bound to a control.
        /// </summary>
        public MessageBoxIconOkCancel(bool informative, string Message, string MessageAdditional, string Caption) : this()
        {       
            this.informative = informative;          
            this.Message = Message; 
            this.MessageAdditional = MessageAdditional; 
            this.Caption = Caption;

            txtMessage.Text = this.Message;
            this.Title = this.Caption;
        }


        /// <summary>
        /// The panel swap runs after the first render rather than in the constructor, so both
        /// panels already exist by this point. A non-informative dialog keeps its XAML-defined
        /// visibility.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (this.informative)
            {
                stckQuestions.Visibility = System.Windows.Visibility.Collapsed;
                stckOnlyConfirm.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            // The path is plain concatenation with no separator added, so the base path must end
            // in a backslash. For example, "C:\MAMP\" becomes "C:\MAMP\logs\mampapp.log".
            string pathfile = MAMP.Utility.Settings.GetBaseMampPath() + "logs\\mampapp.log";
            logger.Add2Log("I", $"Path to log file: " + pathfile);
            OpenNotepad(pathfile);

            // The flags are set only after OpenNotepad returns, just before closing.
            this.clickedYes = true;
            this.clickedNo = false;
            this.Close();
        }

        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            this.clickedYes = false;
            this.clickedNo = true;
            this.Close();
        }

    }
}
