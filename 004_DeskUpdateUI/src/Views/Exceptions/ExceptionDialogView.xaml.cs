/*
 * Code-behind for a WindowFTS dialog window that only loads its XAML.
 */
using DeskUpdate.UI.Controls;

namespace DeskUpdate.UI.Views.Exceptions
{
    public partial class ExceptionDialogView : WindowFTS
    {
        public ExceptionDialogView()
        {
            // Builds the window's element tree from the XAML markup.
            this.InitializeComponent();
        }
    }
}
