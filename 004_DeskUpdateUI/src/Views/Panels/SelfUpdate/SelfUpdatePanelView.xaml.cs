/*
 * UserControl code-behind with no logic of its own.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.SelfUpdate
{
    /// <summary>
    ///  Interaction logic for SelfUpdatePanelView.xaml
    /// </summary>
    public partial class SelfUpdatePanelView : UserControl
    {
        public SelfUpdatePanelView()
        {
            // InitializeComponent builds the control's element tree from the XAML markup.
            this.InitializeComponent();
        }
    }
}
