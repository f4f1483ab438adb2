/*
 * UserControl code-behind with no logic of its own.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.ScanResult
{
    /// <summary>
    /// Interaction logic for ScanResultAdvancedPanelView.xaml
    /// </summary>
    public partial class ScanResultAdvancedPanelView : UserControl
    {
        public ScanResultAdvancedPanelView()
        {
            // InitializeComponent builds the control's element tree from the XAML markup, and
            // nothing else runs here.
            this.InitializeComponent();
        }
    }
}
