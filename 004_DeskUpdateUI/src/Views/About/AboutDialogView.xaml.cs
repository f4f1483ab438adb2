/*
 * Code-behind for the About dialog window; it only loads its XAML markup.
 */
using System.Windows;

namespace DeskUpdate.UI.Views.About
{
    public partial class AboutDialogView : Window
    {
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
