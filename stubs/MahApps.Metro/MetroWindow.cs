// Stand-in for the MahApps.Metro window library, which no registry here serves: a plain WPF window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
