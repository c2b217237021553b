using System.Windows;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Conversions between WPF and GDI geometry and small element helpers. GDI values are cut
    /// towards zero, as an (int) cast does.
    /// </summary>
    public static class GraphicExtensions
    {
        public static System.Drawing.Point ToGdiPoint(this Point me)
        {
            return new System.Drawing.Point((int)me.X, (int)me.Y);
        }

        public static System.Drawing.Point ToGdiPoint(this Vector me)
        {
            return new System.Drawing.Point((int)me.X, (int)me.Y);
        }

        public static Point ToWpfPoint(this System.Drawing.Point me)
        {
            return new Point(me.X, me.Y);
        }

        public static System.Drawing.Rectangle ToGdiRectangle(this Rect me)
        {
            return new System.Drawing.Rectangle((int)me.X, (int)me.Y, (int)me.Width, (int)me.Height);
        }

        public static System.Drawing.Rectangle ToGdiRectangle(this Int32Rect me)
        {
            return new System.Drawing.Rectangle(me.X, me.Y, me.Width, me.Height);
        }

        /// <summary>
        /// The opposite offset: (3, -2) gives (-3, 2).
        /// </summary>
        public static System.Drawing.Point Turn(this System.Drawing.Point me)
        {
            return new System.Drawing.Point(-me.X, -me.Y);
        }

        public static Vector KeepRectInsideBoundaries(this Rect me, Size boundaries, Vector offset)
        {
            return GraphicCalculationsWpf.KeepRectInsideBoundaries(me, boundaries, offset);
        }

        public static Size ActualSize(this FrameworkElement me)
        {
            return new Size(me.ActualWidth, me.ActualHeight);
        }

        /// <summary>
        /// Hidden elements are collapsed.
        /// </summary>
        public static void SetVisibility(this UIElement me, bool visible)
        {
            me.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
