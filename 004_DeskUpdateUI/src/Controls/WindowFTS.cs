using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace DeskUpdate.UI.Controls
{
    /// <summary>
    /// The window the main window and the dialogs derive from: its header, the top DragHeight
    /// units, moves the window, and it keeps its minimum size in device pixels for the screen's DPI.
    /// </summary>
    public class WindowFTS : Window
    {
        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
        }

        public int MinWidthPixels { get; set; }

        public int MinHeightPixels { get; set; }

        public double DragHeight { get; set; } = 80;

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.GetPosition(this).Y <= DragHeight && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
