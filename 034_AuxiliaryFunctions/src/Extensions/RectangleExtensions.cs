/*
 * Geometry helpers on System.Drawing rectangles: union, the diagonal length from the top-left to
 * the bottom-right corner, and the centre.
 */
using System.Linq;
using System.Drawing;
using System.Windows;

namespace AuxiliaryFunctions.Extensions
{
    public static class RectangleExtensions
    {
        public static System.Drawing.Rectangle Union(this System.Drawing.Rectangle me, System.Drawing.Rectangle other)
        {
			return System.Drawing.Rectangle.Union(me, other);
        }

		public static double Diameter(this System.Drawing.Rectangle me)
		{
			return me.Location.Distance(new System.Drawing.Point(me.Right, me.Bottom));
		}

		public static System.Drawing.Point Center(this System.Drawing.Rectangle me)
		{
			var point = me.Location;
			// Integer division truncates: a 5×3 rectangle at (0,0) has its centre at (2,1).
			point.Offset(me.Width / 2, me.Height / 2);
			return point;
		}
	}
}
