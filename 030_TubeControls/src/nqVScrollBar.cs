using System;
using System.Windows.Forms;
using WindowsApi;

namespace TubeControls
{
    /// <summary>
    /// yPart is where on the track the bar was pressed, 0 at the top to 1 at the bottom.
    /// </summary>
    public delegate void YScrollHandler(nqWinApi.SBCode sbCode, short nPos, nqWinApi.SCROLLINFO si, Message m, double yPart);

    /// <summary>
    /// Vertical scroll bar that hands each scroll step to YScroll as a WM_VSCROLL code with the
    /// bar's scroll info; the handler sets the position through SetScrollInfo.
    /// </summary>
    public class nqVScrollBar : VScrollBar
    {
        const int WM_VSCROLL = 0x0115;

        public event YScrollHandler YScroll;

        protected override void OnScroll(ScrollEventArgs se)
        {
            if (YScroll != null)
            {
                // ScrollEventType has the values of the SB_ codes.
                nqWinApi.SBCode code = (nqWinApi.SBCode)se.Type;
                nqWinApi.SCROLLINFO si = nqWinApi.SCROLLINFO.CreateNew();
                si.fMask = nqWinApi.ScrollInfoMask.SIF_ALL;
                nqWinApi.GetScrollInfo(Handle, nqWinApi.SBOrientation.SB_CTL, ref si);
                si.nPos = se.NewValue;

                int arrow = SystemInformation.VerticalScrollBarArrowHeight;
                int y = PointToClient(Control.MousePosition).Y - arrow;
                double yPart = Math.Max(0.0, Math.Min(1.0, (double)y / Math.Max(1, ClientSize.Height - 2 * arrow)));

                Message m = Message.Create(Handle, WM_VSCROLL, (IntPtr)((int)code | (se.NewValue << 16)), Handle);
                YScroll(code, (short)se.NewValue, si, m, yPart);

                // The handler has placed the bar; keep that position.
                nqWinApi.GetScrollInfo(Handle, nqWinApi.SBOrientation.SB_CTL, ref si);
                se.NewValue = si.nPos;
            }
            base.OnScroll(se);
        }
    }
}
