/*
 * UserControl code-behind with no logic of its own.
 */
using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.SelfUpdate
{
    /// <summary>
    ///  Interaction logic for SelfUpdateProgressPanelView.xaml
    /// </summary>
    public partial class SelfUpdateProgressPanelView : UserControl
    {
        public SelfUpdateProgressPanelView()
        {
            // InitializeComponent builds the control's element tree from the XAML markup, nothing
            // more.
            this.InitializeComponent();
        }
    }
}
