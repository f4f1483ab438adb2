/*
 * UserControl code-behind with no logic of its own.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.ScanResult
{
    /// <summary>
    /// Interaction logic for UpToDatePanelView.xaml
    /// </summary>
    public partial class UpToDatePanelView : UserControl
    {
        public UpToDatePanelView()
        {
            // InitializeComponent builds the element tree from the XAML markup.
            this.InitializeComponent();
        }
    }
}
