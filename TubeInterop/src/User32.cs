using System;
using System.Runtime.InteropServices;

namespace TubeInterop
{
    /// <summary>
    /// user32 declarations used to reach the workflow editor's message-only window. Windows only.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Parent handle of message-only windows.
        /// </summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string lpString);
    }
}
