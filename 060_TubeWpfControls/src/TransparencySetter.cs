using System;
using System.Windows.Media;

namespace TubeWpfControls
{
	/// <summary>
	/// Extension methods for Colors, to set Transparency for alpha/transparent colors
	/// </summary>
	public static class TransparencySetter
	{
		#region class methods
		/// <summary>
		/// Sets the Transparency of a Wpf color.
		/// </summary>
		/// <param name="A">Alpha value.  0 is transparent, and 255 is opaque</param>
		public static Color SetTransparency(this Color cur, byte A)
		{
			return Color.FromArgb(A, cur.R, cur.G, cur.B);
		}

		/// <summary>
		/// Multiplies each RGB channel by factor and clamps to 0..255; alpha is kept. For R 200 and
		/// factor 1.5, 300 becomes 255.
		/// </summary>
		public static Color Lighten(this Color cur, double factor)
		{
			return Color.FromArgb(cur.A, ScaleChannel(cur.R, factor), ScaleChannel(cur.G, factor), ScaleChannel(cur.B, factor));
		}

		private static byte ScaleChannel(byte channel, double factor)
		{
			return (byte)Math.Max(0, Math.Min(255, channel * factor));
		}
		#endregion
	}
}
