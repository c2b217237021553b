/*
 * Extension helpers for WPF rectangles: a finiteness check on all four edges and the center point.
 */
using System.Windows;

namespace AuxiliaryFunctions.Extensions
{
    public static class RectExtensions
    {
        public static bool IsValid(this Rect me)
        {
            // Rect.Empty has infinite edges, so it is reported as invalid.
            return IsNumber(me.Left) && IsNumber(me.Top) && IsNumber(me.Right) && IsNumber(me.Bottom);
        }

        private static bool IsNumber(double d)
        {
            return !double.IsInfinity(d) && !double.IsNaN(d);
        }

        public static Point Center(this Rect me)
        {
            Point center = me.Location;
            // A rect at (10, 20) sized 100 by 50 has its center at (60, 45).
            center.Offset(me.Width / 2, me.Height / 2);
            return center;
        }

    }
}
