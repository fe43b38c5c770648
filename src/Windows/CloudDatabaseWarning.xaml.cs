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

        #region control events

        private void yesbtn_Click_1(object sender, RoutedEventArgs e)
        {

        }
        private void nobtn_Click_2(object sender, RoutedEventArgs e)
        {

        }
        private void SetDatabase_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion
    }
}
