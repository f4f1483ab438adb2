/*
 * UserControl code-behind with no logic of its own.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.ScanResult
{
    /// <summary>
    /// Interaction logic for ScanResultBasicPanelView.xaml
    /// </summary>
    public partial class ScanResultBasicPanelView : UserControl
    {
        public ScanResultBasicPanelView()
        {
            // InitializeComponent builds the control's element tree from the XAML markup.
            this.InitializeComponent();
        }
    }
}
