/*
 * UserControl code-behind whose constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.InstallationResult
{
    public partial class RebootPanelView : UserControl
    {
        public RebootPanelView()
        {
            InitializeComponent();
        }
    }
}
