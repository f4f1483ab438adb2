using DeskUpdate.UI.Controls;

namespace DeskUpdate.UI.Views.ProposeInstalled
{
    /// <summary>
    /// Interaction logic for ProposeInstalledDialogView.xaml
    /// </summary>
    public partial class ProposeInstalledDialogView : WindowFTS
    {
        /// <summary>
        ///  Default C'tor.
        /// </summary>
        public ProposeInstalledDialogView()
        {
            // Loads the XAML layout; named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
