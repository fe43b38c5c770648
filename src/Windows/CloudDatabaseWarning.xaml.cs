using System.Windows;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for CloudDatabaseWarning.xaml
    /// </summary>
    public partial class CloudDatabaseWarning : WindowBase
    {
        #region constructor

        public CloudDatabaseWarning()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// True when the user chose to pick a database instead of going on without one.
        /// </summary>
        public bool SetDatabase { get; private set; }

        #region control events

        private void yesbtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        private void nobtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void SetDatabase_Click(object sender, RoutedEventArgs e)
        {
            SetDatabase = true;
            DialogResult = false;
        }

        #endregion
    }
}
