/*
 * Scroll-info reads and writes for a scroll bar control given by its window handle. On Windows NT
 * the calls go straight to user32. On any other platform the handle is mapped back to its WinForms
 * ScrollBar, whose Minimum, Maximum, LargeChange and Value stand in for the native range, page and
 * position.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WindowsApi
{
    /// <summary>
    /// user32 scroll-info calls for native scroll bars. Off Windows (Mono), the same values are
    /// read from and written to the WinForms ScrollBar behind the handle.
    /// </summary>
    public static class nqWinApi
    {
        /// <summary>
        /// Values match the low word of WM_VSCROLL, so a code can be packed into a scroll message
        /// or cast from a scroll event type.
        /// </summary>
        public enum SBCode
        {
            SB_LINEUP = 0,
            SB_LINEDOWN = 1,
            SB_PAGEUP = 2,
            SB_PAGEDOWN = 3,
            SB_THUMBPOSITION = 4,
            SB_THUMBTRACK = 5,
            SB_LEFT = 6,
            SB_RIGHT = 7,
            SB_ENDSCROLL = 8
        }

        public enum SBOrientation
        {
            /// <summary>
            /// SB_CTL addresses the handle itself as a scroll bar control, not a window's built-in
            /// bar.
            /// </summary>
            SB_CTL = 2
        }

        /// <summary>
        /// Flags choose which SCROLLINFO fields a set applies and a native get fills; SIF_ALL asks
        /// for all four.
        /// </summary>
        [Flags]
        public enum ScrollInfoMask : uint
        {
            SIF_RANGE = 0x1,
            SIF_PAGE = 0x2,
            SIF_POS = 0x4,
            SIF_TRACKPOS = 0x10,
            SIF_ALL = SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS
        }

        public enum WindowsMessage
        {
            WM_SIZE = 0x0005
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order user32 reads them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCROLLINFO
        {
            public uint cbSize;
            public ScrollInfoMask fMask;
            public int nMin;
            public int nMax;
            public uint nPage;
            public int nPos;
            public int nTrackPos;

            /// <summary>
            /// user32 needs cbSize set to the marshalled struct size, so build the struct through
            /// this method and not with new.
            /// </summary>
            public static SCROLLINFO CreateNew()
            {
                SCROLLINFO si = new SCROLLINFO();
                si.cbSize = (uint)Marshal.SizeOf(typeof(SCROLLINFO));
                return si;
            }
        }

        [DllImport("user32.dll", EntryPoint = "GetScrollInfo")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetScrollInfoNative(IntPtr hwnd, SBOrientation fnBar, ref SCROLLINFO lpsi);

        [DllImport("user32.dll", EntryPoint = "SetScrollInfo")]
        static extern int SetScrollInfoNative(IntPtr hwnd, SBOrientation fnBar, ref SCROLLINFO lpsi, bool fRedraw);

        public static bool GetScrollInfo(IntPtr hwnd, SBOrientation fnBar, ref SCROLLINFO lpsi)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return GetScrollInfoNative(hwnd, fnBar, ref lpsi);

            // The fallback ignores fMask and always fills range, page and position; the track
            // position is the current Value, as a WinForms bar has no separate one.
            ScrollBar bar = Control.FromHandle(hwnd) as ScrollBar;
            // Returns false when the handle is not a ScrollBar, leaving lpsi unchanged.
            if (bar == null)
                return false;
            lpsi.nMin = bar.Minimum;
            lpsi.nMax = bar.Maximum;
            lpsi.nPage = (uint)bar.LargeChange;
            lpsi.nPos = bar.Value;
            lpsi.nTrackPos = bar.Value;
            return true;
        }

        /// <summary>
        /// Returns the position the bar has afterwards.
        /// </summary>
        public static int SetScrollInfo(IntPtr hwnd, SBOrientation fnBar, ref SCROLLINFO lpsi, bool fRedraw)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return SetScrollInfoNative(hwnd, fnBar, ref lpsi, fRedraw);

            ScrollBar bar = Control.FromHandle(hwnd) as ScrollBar;
            if (bar == null)
                return 0;
            // Range goes in before position, so the clamp below uses the new bounds.
            if ((lpsi.fMask & ScrollInfoMask.SIF_RANGE) != 0)
            {
                bar.Minimum = lpsi.nMin;
                bar.Maximum = lpsi.nMax;
            }
            if ((lpsi.fMask & ScrollInfoMask.SIF_PAGE) != 0)
                bar.LargeChange = (int)lpsi.nPage;
            if ((lpsi.fMask & ScrollInfoMask.SIF_POS) != 0)
                bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, lpsi.nPos));
            return bar.Value;
        }
    }
}
