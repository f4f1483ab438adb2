using System.Windows.Controls;

namespace DeskUpdate.UI.Views.Exceptions
{
    /// <summary>
    /// Interaction logic for ExceptionView.xaml
    /// </summary>
    public partial class ExceptionView : UserControl
    {
        /// <summary>
        /// Code-behind only; the view's behaviour lives in its XAML and the bound view model.
        /// </summary>
        public ExceptionView()
        {
            InitializeComponent();
        }
    }
}
