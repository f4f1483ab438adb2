/*
 * UserControl code-behind with no logic of its own.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.ScanProgress
{
    /// <summary>
    /// Interaction logic for ScanProgressPanelView.xaml
    /// </summary>
    public partial class ScanProgressPanelView : UserControl
    {
        public ScanProgressPanelView()
        {
            // InitializeComponent builds the control's element tree from the XAML markup.
            this.InitializeComponent();
        }
    }
}
