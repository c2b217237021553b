using System;
using System.Windows;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Geometry helpers in WPF units for shapes on the image canvas. Boundaries run from 0 to the
    /// given size on each axis.
    /// </summary>
    public static class GraphicCalculationsWpf
    {
        public static double GetDistance(Point p1, Point p2)
        {
            return (p2 - p1).Length;
        }

        /// <summary>
        /// Cuts the offset so that the moved rectangle stays inside [0, size]. For example, a
        /// 20-wide rectangle at x 70 on a 100-wide area keeps a wanted +5, while a wanted +15
        /// becomes +10. The left and top borders win over right and bottom when the rectangle is
        /// larger than the area.
        /// </summary>
        public static Vector KeepRectInsideBoundaries(Rect rect, Size boundaries, Vector offset)
        {
            return new Vector(KeepInside(rect.Left, rect.Right, boundaries.Width, offset.X),
                KeepInside(rect.Top, rect.Bottom, boundaries.Height, offset.Y));
        }

        /// <summary>
        /// Cuts the offset so that the moved point stays inside [0, size].
        /// </summary>
        public static Vector KeepPointInsideBoundaries(Point point, Size boundaries, Vector offset)
        {
            return new Vector(KeepInside(point.X, point.X, boundaries.Width, offset.X),
                KeepInside(point.Y, point.Y, boundaries.Height, offset.Y));
        }

        public static Rect RectFromLTRB(double left, double top, double right, double bottom)
        {
            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        private static double KeepInside(double low, double high, double size, double offset)
        {
            if (high + offset > size)
            {
                offset = size - high;
            }
            if (low + offset < 0)
            {
                offset = -low;
            }
            return offset;
        }
    }
}
