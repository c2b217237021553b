/*
 * Reports display metrics. System DPI is read by reflection from non-public SystemParameters
 * properties, and per-monitor DPI comes from the Win32 monitor and DPI functions. That DPI can be
 * converted to dots per millimetre. The virtual-screen and working-area rectangles come from
 * native system calls. The per-monitor lookup never throws: on any failure it logs a warning and
 * returns 96 on both axes.
 */
using System;
using NLog;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Reflection;

namespace AuxiliaryFunctions.Hardware
{
	public static class ScreenInformations
	{
        static Logger log = LogManager.GetCurrentClassLogger();

        private const int _S_OK = 0;
		private const int _MONITOR_DEFAULTTONEAREST = 2;
		private const int _SM_XVIRTUALSCREEN = 76;
		private const int _SM_YVIRTUALSCREEN = 77;
		private const int _SM_CXVIRTUALSCREEN = 78;
		private const int _SM_CYVIRTUALSCREEN = 79;

		[DllImport("User32.dll")]
		static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

		[DllImport("Shcore.dll")]
		static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

		public static int SystemDpiX
		{
			get
			{
				// Looks up an internal static property by name; if GetProperty finds none it
				// returns null and the next line throws.
				PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static); ;
				return (int)dpiXProperty.GetValue(null, null);
			}
		}

		public static int SystemDpiY
		{
			get
			{
				PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static); ;
				return (int)dpiYProperty.GetValue(null, null);
			}
		}

		public static System.Drawing.Point GetDpi(DpiType dpiType, System.Drawing.Point coordinateOfMonitor)
		{
			// Starts at -1 so the warning below reports a non-success code even when the native
			// call threw before returning.
			int hr = -1;

			try
			{
				// MONITOR_DEFAULTTONEAREST picks the monitor closest to the point, so a coordinate
				// outside every screen still resolves to a monitor.
				hr = GetDpiForMonitor(MonitorFromPoint(coordinateOfMonitor, _MONITOR_DEFAULTTONEAREST), dpiType, out uint dpiX, out uint dpiY).ToInt32();
				if (hr == _S_OK)
					return new System.Drawing.Point((int)dpiX, (int)dpiY);
			}
			catch (Exception ex)
			{
				log.Warn(ex, "Error getting monitor dpi");
			}

			log.Warn($"Error {hr} getting Monitor DPI. See https://msdn.microsoft.com/en-us/library/windows/desktop/dn280510.aspx for more information.");

			return new System.Drawing.Point(96, 96);
		}

		public static System.Windows.Point GetDpmm(DpiType dpiType, System.Drawing.Point coordinateOfMonitor)
		{
			var dpi = GetDpi(dpiType, coordinateOfMonitor);

			// There are 25.4 millimetres per inch, so the 96 DPI fallback becomes about 3.78 dots
			// per millimetre.
			return new System.Windows.Point(dpi.X / 25.4, dpi.Y / 25.4);
		}

		public static System.Windows.Rect VirtualScreen
		{
			get
			{
				// Bounds of the virtual screen spanning all monitors
				var size = new System.Windows.Size(ScreenNativeMethods.GetSystemMetrics(_SM_CXVIRTUALSCREEN), ScreenNativeMethods.GetSystemMetrics(_SM_CYVIRTUALSCREEN));

				// Left and top are negative when a monitor sits left of or above the primary
				// monitor.
				return new System.Windows.Rect(ScreenNativeMethods.GetSystemMetrics(_SM_XVIRTUALSCREEN), ScreenNativeMethods.GetSystemMetrics(_SM_YVIRTUALSCREEN), size.Width, size.Height);
			}
		}

		public static System.Windows.Rect WorkingArea
		{
			get
			{
				// This can be wrong in multiple window layouts
				var r = new ScreenNativeMethods.RECT();
				ScreenNativeMethods.SystemParametersInfo(0x0030, 0, ref r, 0);

				// Converts the native left, top, right and bottom edges into an origin plus a
				// width and height.
				return new System.Windows.Rect(r.left, r.top, r.right - r.left, r.bottom - r.top);
			}
		}
	}

	/// <summary>
	/// Holds native library file names as constants for import declarations.
	/// </summary>
	internal class ExternDll
	{
		public const string User32 = "user32.dll"; // WinUser.h
		public const string Gdi32 = "gdi32.dll"; // WinGDI.h
	}
}
