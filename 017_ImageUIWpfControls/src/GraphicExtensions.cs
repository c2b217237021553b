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
        /// Rounds to the nearest whole pixel instead of cutting.
        /// </summary>
        public static System.Drawing.Rectangle ToRoundedGdiRectangle(this Rect me)
        {
            return new System.Drawing.Rectangle((int)System.Math.Round(me.X), (int)System.Math.Round(me.Y), (int)System.Math.Round(me.Width), (int)System.Math.Round(me.Height));
        }

        public static Rect ToWpfRectangle(this System.Drawing.Rectangle me)
        {
            return new Rect(me.X, me.Y, me.Width, me.Height);
        }

        public static Size ToWpfSize(this System.Drawing.Size me)
        {
            return new Size(me.Width, me.Height);
        }

        /// <summary>
        /// Width divided by height.
        /// </summary>
        public static double Ratio(this Size me)
        {
            return me.Width / me.Height;
        }

        /// <summary>
        /// A frozen 32 bit BGRA copy of the bitmap.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(this System.Drawing.Bitmap me)
        {
            var data = me.LockBits(new System.Drawing.Rectangle(0, 0, me.Width, me.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var source = System.Windows.Media.Imaging.BitmapSource.Create(me.Width, me.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null,
                                                                              data.Scan0, data.Stride * me.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                me.UnlockBits(data);
            }
        }

        public static Vector ToVector(this System.Drawing.Point me)
        {
            return new Vector(me.X, me.Y);
        }

        /// <summary>
        /// The middle pixel, cut towards the top left: (0, 0, 5, 4) gives (2, 2).
        /// </summary>
        public static System.Drawing.Point GetCenter(this System.Drawing.Rectangle me)
        {
            return new System.Drawing.Point(me.X + me.Width / 2, me.Y + me.Height / 2);
        }

        /// <summary>
        /// True when the rectangle covers no pixel.
        /// </summary>
        public static bool IsAreaEmpty(this System.Drawing.Rectangle me)
        {
            return me.Width <= 0 || me.Height <= 0;
        }

        /// <summary>
        /// The same rectangle in the image turned by 180 degrees: (10, 20, 30, 40) in a 100 x 200
        /// image gives (60, 140, 30, 40).
        /// </summary>
        public static System.Drawing.Rectangle RotateInImage180(this System.Drawing.Rectangle me, int imageWidth, int imageHeight)
        {
            return new System.Drawing.Rectangle(imageWidth - me.Right, imageHeight - me.Bottom, me.Width, me.Height);
        }

        /// <summary>
        /// The square of the given side centred on the point.
        /// </summary>
        public static Rect SquareFromCenter(this Point me, int size)
        {
            return new Rect(me.X - size / 2d, me.Y - size / 2d, size, size);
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
