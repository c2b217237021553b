/*
 * Runs a window that, once its handle exists, is reparented under the message-only parent. It
 * stays hidden but still receives posted messages. A static hook reacts to two private codes above
 * WM_USER. One runs the ReactiveMainWindow callback. The other runs ShutDownMainWindow and then
 * ends the application. Callbacks left unassigned are skipped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TubeWorkflowEditor
{
    public partial class nqWpfMessageOnlyWindow
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hwnd, IntPtr hwndNewParent);

        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms632607(v=vs.85).aspx
        private const int HWND_MESSAGE = -3;
        /// <summary>
        /// Handle of this window, captured in OnSourceInitialized when reparenting.
        /// </summary>
        private IntPtr hwnd;
        private IntPtr oldParent;
        /// <summary>
        /// Invoked when the first custom message arrives; assign it before that message can be
        /// posted.
        /// </summary>
        protected internal Action ReactiveMainWindow;

        protected internal Action ShutDownMainWindow;

        public nqWpfMessageOnlyWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                hwnd = hwndSource.Handle;
                // Giving HWND_MESSAGE (-3) as the parent makes this a message-only window: never
                // shown and not enumerated, yet still able to receive posted messages.
                oldParent = SetParent(hwnd, new IntPtr(HWND_MESSAGE));
                Visibility = Visibility.Hidden;
                ShowActivated = false;
            }

            // Hooks WndProc into the message loop so the custom codes below reach it.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_USER is 0x0400, so the two codes handled are 0x0500 and 0x0501.
            switch ((uint)msg)
            {
                case WM_USER + 0x100:
                    NotifyMainWindowPopup(hwnd);
                    break;
                case WM_USER + 0x101:
                    NotifyApplicationShutDown(hwnd);
                    break;
                default:
                    break;
            }

            // Returns zero without setting handled, so WPF still processes every message normally.
            return IntPtr.Zero;
        }

        private static void NotifyMainWindowPopup(IntPtr hwnd)
        {
            var source = HwndSource.FromHwnd(hwnd);
            // The hook is static, so the instance is found again from the handle's RootVisual; if
            // that is not this window type, nothing is invoked.
            var window = source.RootVisual as nqWpfMessageOnlyWindow;
            window?.ReactiveMainWindow?.Invoke();
        }

        private static void NotifyApplicationShutDown(IntPtr hwnd)
        {
            var source = HwndSource.FromHwnd(hwnd);
            var window = source.RootVisual as nqWpfMessageOnlyWindow;
            window?.ShutDownMainWindow?.Invoke();
            // Shutdown runs after the callback, so the main window can act before the application
            // exits.
            Application.Current.Shutdown();
        }

        private const uint WM_USER = 0x0400;
    }
}
