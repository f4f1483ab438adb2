/*
 * Code-behind for the config dialog, a WindowFTS window that loads its XAML.
 */
using DeskUpdate.UI.Controls;

namespace DeskUpdate.UI.Views.Config
{
    public partial class ConfigDialogView : WindowFTS
    {
        public ConfigDialogView()
        {
            InitializeComponent();
        }
    }
}
