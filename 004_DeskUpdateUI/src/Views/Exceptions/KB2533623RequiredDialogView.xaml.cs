/*
 * Code-behind for the KB2533623-required dialog; it only loads its XAML markup.
 */
using DeskUpdate.UI.Controls;

namespace DeskUpdate.UI.Views.Exceptions
{
    public partial class KB2533623RequiredDialogView : WindowFTS
    {
        public KB2533623RequiredDialogView()
        {
            InitializeComponent();
        }
    }
}
