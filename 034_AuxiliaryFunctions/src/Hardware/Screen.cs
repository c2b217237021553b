using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuxiliaryFunctions.Hardware
{
	/// <summary>
	/// A display with its bounds and working area as WPF rectangles, read from
	/// System.Windows.Forms.Screen (device pixels).
	/// </summary>
	public class Screen
	{
		private readonly System.Windows.Forms.Screen m_Screen;

		private Screen(System.Windows.Forms.Screen screen)
		{
			m_Screen = screen;
		}

		public static Screen PrimaryScreen => new Screen(System.Windows.Forms.Screen.PrimaryScreen);

		public static IEnumerable<Screen> AllScreens => System.Windows.Forms.Screen.AllScreens.Select(s => new Screen(s));

		public static IEnumerable<Screen> SecondaryScreens => System.Windows.Forms.Screen.AllScreens.Where(s => !s.Primary).Select(s => new Screen(s));

		/// <summary>
		/// The secondary screen with the largest area; the primary screen when there is no other.
		/// </summary>
		public static Screen LargestSecondary => SecondaryScreens.OrderByDescending(s => s.Bounds.Width * s.Bounds.Height).FirstOrDefault() ?? PrimaryScreen;

		public bool Primary => m_Screen.Primary;

		public Rect Bounds => new Rect(m_Screen.Bounds.X, m_Screen.Bounds.Y, m_Screen.Bounds.Width, m_Screen.Bounds.Height);

		public Rect WorkingArea => new Rect(m_Screen.WorkingArea.X, m_Screen.WorkingArea.Y, m_Screen.WorkingArea.Width, m_Screen.WorkingArea.Height);
	}
}
