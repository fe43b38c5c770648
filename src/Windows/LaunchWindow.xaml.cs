using MAMP.Utility;
using System;
using System.Windows;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for LaunchWindow.xaml: at start, when the other edition is installed,
    /// the user opens this control panel or starts the other edition.
    /// </summary>
    public partial class LaunchWindow : WindowBase
    {
        public LaunchWindow()
        {
            InitializeComponent();
        }

        private void LaunchThis_Click(object sender, RoutedEventArgs e)
        {
            new ControlPanel().Show();
            Close();
        }

        private void LaunchOther_Click(object sender, RoutedEventArgs e)
        {
            if (OpenProcessOnSystem(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + Constants.appNamePRO + @"\" + Constants.appNamePRO + ".exe"))
            {
                Application.Current.Shutdown();
            }
        }
    }
}
