/*
 * Declares the user32 calls for reading screen metrics and for filling a RECT through
 * SystemParametersInfo, plus the metric indices passed to GetSystemMetrics.
 */
using System.Runtime.InteropServices;

namespace AuxiliaryFunctions.Hardware
{
	/// <summary>
	/// user32 screen metrics used by ScreenInformations.
	/// </summary>
	internal static class ScreenNativeMethods
	{
		/// <summary>
		/// Sequential layout keeps the four ints in declared order, so the struct can be passed by
		/// ref to the native call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport(ExternDll.User32)]
		public static extern int GetSystemMetrics(int nIndex);

		[DllImport(ExternDll.User32, SetLastError = true)]
		public static extern bool SystemParametersInfo(int uiAction, int uiParam, ref RECT pvParam, int fWinIni);
	}

	internal enum SystemMetric
	{
		SM_CXSCREEN = 0,
		SM_CYSCREEN = 1,
	}
}
