using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Brilato.Core
{
    /// <summary>
    /// The monitors the windows of the program are laid out on: the primary one and, when
    /// connected, a second one (the primary one stands in for it otherwise).
    /// </summary>
    public static class nqPresentation
    {
        public static bool SecondMonitorAvailable => Screen.AllScreens.Length > 1;

        public static Rectangle SecondaryMonitorRectangle => (Screen.AllScreens.FirstOrDefault(s => !s.Primary) ?? Screen.PrimaryScreen).Bounds;

        public static bool PrimaryMonitorIsLandscape => Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height;

        /// <summary>
        /// Pixels per millimetre of the primary monitor, from its resolution in dots per inch.
        /// </summary>
        public static double RealPrimaryMonitor_X_px_mm
        {
            get
            {
                using (var graphics = Graphics.FromHwnd(System.IntPtr.Zero))
                {
                    return graphics.DpiX / 25.4;
                }
            }
        }

        public static double RealPrimaryMonitor_Y_px_mm
        {
            get
            {
                using (var graphics = Graphics.FromHwnd(System.IntPtr.Zero))
                {
                    return graphics.DpiY / 25.4;
                }
            }
        }
    }
}
