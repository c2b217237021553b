using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TubeCalibration
{
    /// <summary>
    /// Small helpers of the calibration window.
    /// </summary>
    internal static class CalibrationExtensions
    {
        /// <summary>
        /// The value, moved into the range minimum to maximum.
        /// </summary>
        public static int LimitValue(this int value, int minimum, int maximum)
        {
            return Math.Max(minimum, Math.Min(maximum, value));
        }

        /// <summary>
        /// Saves the bitmap in the format its file extension names (.png, .jpg, .tif); any other
        /// extension is saved as a Windows bitmap.
        /// </summary>
        public static void SaveBitmapSource(this BitmapSource bitmap, string fileName)
        {
            BitmapEncoder encoder;
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                default:
                    encoder = new BmpBitmapEncoder();
                    break;
            }

            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// A sensor sized bitmap holding the stripe shown in lines yMin to yMin + stripeHeight of
        /// the bitmap at the sensor lines the stripe was taken from: centred on the sensor and
        /// moved by the stripe offset. The sensor lines outside the stripe stay black.
        /// </summary>
        public static BitmapSource StripesToNewBitmap(this BitmapSource bitmap, int sensorWidth, int sensorHeight, int yMin, int stripeHeight, int? offsets)
        {
            var source = bitmap.Format == PixelFormats.Bgra32 ? bitmap : new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int width = Math.Min(sensorWidth, source.PixelWidth);
            int sensorLine = sensorHeight / 2 - stripeHeight / 2 + (offsets ?? 0);
            int lines = Math.Min(stripeHeight, Math.Min(source.PixelHeight - yMin, sensorHeight - sensorLine));

            var target = new WriteableBitmap(sensorWidth, sensorHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null);
            if (lines > 0 && sensorLine >= 0 && width > 0)
            {
                var pixels = new byte[width * 4 * lines];
                source.CopyPixels(new Int32Rect(0, yMin, width, lines), pixels, width * 4, 0);
                target.WritePixels(new Int32Rect(0, sensorLine, width, lines), pixels, width * 4, 0);
            }

            return target;
        }
    }

    /// <summary>
    /// Screen positions of WPF windows.
    /// </summary>
    internal static class WpfWindowHelper
    {
        /// <summary>
        /// The area the window covers on the screen; a maximized window covers the work area.
        /// </summary>
        public static Rect GetWindowRectangle(Window window)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                return SystemParameters.WorkArea;
            }

            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }
    }
}
