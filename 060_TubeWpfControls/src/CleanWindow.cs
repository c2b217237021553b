/*
 * Base window that clears the system menu bit from its native window style once it is loaded,
 * which also removes the caption buttons. It offers a NotifyPropertyChange helper for derived
 * views that bind to themselves.
 */
namespace TubeWpfControls
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Interop;

    public class CleanWindow : Window, INotifyPropertyChanged
    {
        #region Constants

        private const int GWL_STYLE = -16;

        private const int WS_SYSMENU = 0x80000;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        #region Constructors and Destructors

        public CleanWindow()
        {
            this.Icon = null;
            // Style bits can only be changed once the native handle exists, which is why the work
            // waits for Loaded.
            this.Loaded += this.CleanWindow_Loaded;
        }

        #endregion

        #region Methods

        [System.Runtime.InteropServices.DllImport(
            "user32.dll",
            SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void CleanWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Reads the current style, clears only the WS_SYSMENU bit and writes every other bit
            // back unchanged.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        public void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
