using System.Windows;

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
    }
}
