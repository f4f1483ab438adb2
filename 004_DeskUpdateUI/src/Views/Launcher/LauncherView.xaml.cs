/*
 * Code-behind for a plain WPF Window; construction only loads its XAML.
 */
using System.Windows;

namespace DeskUpdate.UI.Views.Launcher
{
    public partial class LauncherView : Window
    {
        public LauncherView()
        {
            InitializeComponent();
        }
    }
}
