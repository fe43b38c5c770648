/*
 * A yes/no dialog that shows a message, an extra message and a caption, then records which button
 * the user pressed. The constructor copies its arguments into properties and onto the controls.
 * Each button handler sets exactly one of clickedYes or clickedNo and closes the window, so the
 * caller reads the flags after the dialog returns.
 */
using System.Windows.Controls;
using System.Windows;
using static MAMP.Windows.ControlPanel;
using static MAMP.Utility.Constants;
using Newtonsoft.Json;

namespace MAMP.Windows
{
    public partial class MessageBoxGeneral : WindowBase
    {
        /// <summary>
        /// Both flags keep their default of false if the window is closed some other way than the
        /// two buttons.
        /// </summary>
        public bool clickedYes { get; set; }
        public bool clickedNo { get; set; }
        public string Message { get; set; }
        public string MessageAdditional { get; set; }
        public string Caption { get; set; }

        private bool informative = false;

        public MessageBoxGeneral()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so txtMessage and
        /// txtMessageAdditional exist before their Text is assigned below.
        /// </summary>
        public MessageBoxGeneral(bool informative, string Message, string MessageAdditional, string Caption) : this()
        {
            this.informative = informative;
            this.Message = Message; 
            this.MessageAdditional = MessageAdditional; 
            this.Caption = Caption;

            txtMessage.Text = this.Message;
            txtMessageAdditional.Text = this.MessageAdditional;
            this.Title = this.Caption;
        }


        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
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
