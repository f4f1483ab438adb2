/*
 * Main window code-behind: the constructor turns the XAML minimum size into physical pixels using
 * the desktop DPI. Each window state change resizes the header and title and swaps the product
 * logo.
 */
using DeskUpdate.UI.Controls;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Navigation;

namespace DeskUpdate.UI.Views
{
    public partial class MainWindowView : WindowFTS
    {
        public MainWindowView()
        {
            InitializeComponent();

            // IntPtr.Zero gives a desktop Graphics; its device context must be released before the
            // using block disposes it.
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            var desktop = graphics.GetHdc();
            var logicalPixelsX = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSX);
            var logicalPixelsY = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
            graphics.ReleaseHdc(desktop);

            // MinWidth is in 1/96-inch units, so MinWidth 800 at 144 DPI gives 800 * 144 / 96 =
            // 1200 pixels, truncated by the cast.
            MinWidthPixels = (int)(MinWidth * logicalPixelsX / 96.0);
            MinHeightPixels = (int)(MinHeight * logicalPixelsY / 96.0);

            // we need to do something to the grid, so that the height doesn't hide the menu bar on maximizing.
            StateChanged += MainWindowView_StateChanged;
        }

        /// <summary>
        /// This will adjust the problem size with the windows state. Will get smaller as it goes larger, but looks okay.
        /// </summary>
        private void MainWindowView_StateChanged(object sender, EventArgs e)
        {
            // Thickness is a value type, so this copy is edited and written back below; Minimized
            // matches neither case.
            var margin = ApplicationTitle.Margin;
            switch (WindowState)
            {
                case System.Windows.WindowState.Maximized:
                    ApplicationHeader.Height = DragHeight = 77;
                    ApplicationTitle.FontSize = 24;
                    margin.Bottom = 16;
                    ProductLogo.Visibility = Visibility.Hidden;
                    ProductLogoMax.Visibility = Visibility.Visible;
                    break;

                case System.Windows.WindowState.Normal:
                    ApplicationHeader.Height = DragHeight = 80;
                    ApplicationTitle.FontSize = 36;
                    margin.Bottom = 12;
                    ProductLogo.Visibility = Visibility.Visible;
                    ProductLogoMax.Visibility = Visibility.Hidden;
                    break;
            }

            ApplicationTitle.Margin = margin;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the system open the URI with its default handler; Handled stops
            // further routing of the event.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
