using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace TubeWpfControls.Extensions
{
    /// <summary>
    /// Placement helpers for WPF windows; positions and sizes are in WPF units, as Left/Top/Width/Height.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Brings the window to the top of the z-order without changing its Topmost setting.
        /// </summary>
        public static void SetTopPos(this Window window)
        {
            var topmost = window.Topmost;
            window.Topmost = true;
            window.Topmost = topmost;
        }

        /// <summary>
        /// Moves and resizes the window in one call.
        /// </summary>
        public static void SetWindowPos(this Window window, int x, int y, int width, int height)
        {
            window.Left = x;
            window.Top = y;
            window.Width = width;
            window.Height = height;
        }

        /// <summary>
        /// Moves and resizes the window to the given bounds, as stored by GetBounds.
        /// </summary>
        public static void SetWindowPos(this Window window, Rect bounds)
        {
            SetWindowPos(window, (int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
        }

        /// <summary>
        /// The window's position and size in WPF units.
        /// </summary>
        public static Rect GetBounds(this Window window)
        {
            return new Rect(window.Left, window.Top, window.Width, window.Height);
        }

        /// <summary>
        /// Puts the window behind all other windows without activating it; Topmost is left as it is.
        /// </summary>
        public static void SetBottomPos(this Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            SetWindowPos(hwnd, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }

        /// <summary>
        /// The WPF window the element is shown in, or null.
        /// </summary>
        public static Window GetParentWindow(this DependencyObject element)
        {
            return Window.GetWindow(element);
        }

        /// <summary>
        /// The Windows Forms form hosting the element (through an ElementHost), or null.
        /// </summary>
        public static System.Windows.Forms.Form FindForm(this Visual element)
        {
            var source = PresentationSource.FromVisual(element) as HwndSource;
            return source == null ? null : System.Windows.Forms.Control.FromChildHandle(source.Handle)?.FindForm();
        }

        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
