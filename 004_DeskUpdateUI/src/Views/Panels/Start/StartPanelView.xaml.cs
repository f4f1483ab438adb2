using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.Start
{
    /// <summary>
    ///  Interaction logic for StartPanelView.xaml
    /// </summary>
    public partial class StartPanelView : UserControl
    {
        public StartPanelView()
        {
            // Loads the XAML-defined panel.
            this.InitializeComponent();
        }
    }
}
