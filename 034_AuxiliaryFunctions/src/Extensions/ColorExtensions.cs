/*
 * Converts colours between the WPF and System.Drawing colour types in both directions by copying
 * the alpha, red, green and blue byte values one to one.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace AuxiliaryFunctions.Extensions
{
    public static class ColorExtensions
    {
		public static System.Drawing.Color ToGdiColor(this System.Windows.Media.Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
		public static System.Windows.Media.Color ToWpfColor(this System.Drawing.Color color)
		{
			return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
