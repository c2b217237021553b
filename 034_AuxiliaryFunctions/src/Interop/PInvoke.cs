/*
 * Declares Win32 imports that read and write a window's long value, together with the style index
 * and system-menu bit constants, plus an ntdll bit search on a 64-bit value.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace AuxiliaryFunctions.Interop
{
    public static class PInvoke
    {
        /// <summary>
        /// Clearing WS_SYSMENU in the GWL_STYLE value and writing it back removes the window's
        /// system menu.
        /// </summary>
        public const int GWL_STYLE = -16; // window style, for SetWindowLong
        public const int WS_SYSMENU = 0x00080000; // System menu

        [DllImport ("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong (IntPtr hWnd, int nIndex);

        [DllImport ("user32.dll")]
        public static extern int SetWindowLong (IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport ("ntdll")]
        [SuppressUnmanagedCodeSecurity]
        public static extern int RtlFindMostSignificantBit (ulong ul);
    }
}
