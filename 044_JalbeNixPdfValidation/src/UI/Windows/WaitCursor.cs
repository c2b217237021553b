using JetBrains.Annotations;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

namespace JalbeNix.PdfValidation.UI.Windows
{
    /// <summary>
    ///     Zeigt in WPF und Windows Forms einen Wartecursor an. Der Block bis zum Ende des <c>using</c>-Blocks.
    /// </summary>
    [UsedImplicitly]
    public class WaitCursor : IDisposable
    {
        [CanBeNull]
        private IWaitScreenService m_WaitScreenService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.WaitScreen] as IWaitScreenService;
        private System.Windows.Input.Cursor _previousCursor;
        private bool _clearMouseEvents;
        private int m_HourGlass;
        private bool m_Mouse;

        /// <summary>
        /// Zeigt einen Wartecursor für Windows 10 und Windows Form an
        /// </summary>
        /// <param name="clearMouseEvents">löscht alle Mausevents, die in dieser Zeit bereit standen</param>
        public WaitCursor(bool clearMouseEvents = false, bool mouse = true)
        {
            m_Mouse = mouse;
            _clearMouseEvents = clearMouseEvents;
            // The number returned here is the handle that Dispose passes back to CloseWaitScreen,
            // so each instance closes only the wait screen it registered.
            m_HourGlass = m_WaitScreenService.RegisterHourGlass();
            if (m_Mouse)
            {
                // The previous override is kept so that nested wait cursors restore each other in
                // reverse order instead of resetting to null.
                this._previousCursor = System.Windows.Input.Mouse.OverrideCursor;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }
        }

        /// <summary>
        /// Stellt die vorherige Windows 10- /WPF-Maus ein und entfernt ggf. ungelesene Mausevents
        /// </summary>
        public void Dispose()
        {
            // The cursor is restored only if this instance replaced it, so a mouse=false instance
            // leaves another instance's cursor alone.
            if (m_Mouse)
            {
                System.Windows.Input.Mouse.OverrideCursor = this._previousCursor;
            }
            m_WaitScreenService.CloseWaitScreen(m_HourGlass);
            if (_clearMouseEvents)
            {
                Message msg;
                // Mouse messages queued while the cursor showed busy are removed (last argument 1
                // removes them), so clicks made during the wait are not replayed afterwards.
                do { } while (PeekMessage(out msg, IntPtr.Zero, WM_MOUSEFIRST, WM_MOUSELAST, 1) != 0);
            }
        }

        [DllImport("user32.dll")]
        static extern int PeekMessage(out Message lpMsg, IntPtr window, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        /// <summary>
        /// These bounds make PeekMessage drop only mouse messages; keyboard and other messages stay
        /// queued.
        /// </summary>
        private const uint WM_MOUSEFIRST = 0x200;
        private const uint WM_MOUSELAST = 0x20D;
    }
}
