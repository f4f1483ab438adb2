/*
 * UserControl code-behind; constructing it just runs InitializeComponent to load the XAML layout.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.PendingOperation
{
    public partial class PendingOperationPanelView : UserControl
    {
        public PendingOperationPanelView()
        {
            this.InitializeComponent();
        }
    }
}
