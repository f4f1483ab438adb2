using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Panels.InstallationProgress
{
    /// <summary>
    /// Interaction logic for InstallationProgressPanelView.xaml
    /// </summary>
    public partial class InstallationProgressPanelView : UserControl
    {
        /// <summary>
        /// Default C'tor.
        /// </summary>
        public InstallationProgressPanelView()
        {
            // Loads the XAML layout; named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
