using DeskUpdate.UI.Controls;

namespace DeskUpdate.UI.Views.TermsOfService
{
    /// <summary>
    ///  Code-behind class for Terms of Service dialog view.
    /// </summary>
    public partial class TermsOfServiceDialogView : WindowFTS
    {
        /// <summary>
        ///  Default C'tor.
        /// </summary>
        public TermsOfServiceDialogView()
        {
            // Loads the XAML layout; named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
