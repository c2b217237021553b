/*
 * Contract for a WPF bitmap wrapper: ReArrange calls set its pixel size, DPI, format and palette,
 * WritePixels overloads copy pixels into it, and Source exposes it as a BitmapSource.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TubeContracts.Imaging
{
    public interface IDynamicWriteableBitmap
    {
        PixelFormat Format { get; }
        int PixelHeight { get; }
        int PixelWidth { get; }
        BitmapSource Source { get; }
        int UsedPixelHeight { get; set; }
        int UsedPixelWidth { get; }

        /// <summary>
        /// Gets the DPI x coordinate
        /// </summary>
        double DpiX { get; }
        /// <summary>
        /// Gets the DPI y coordinate
        /// </summary>
        double DpiY { get; }

        bool ReArrange(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette);
        /// <summary>
        /// Takes width and height from another bitmap instead of explicit sizes.
        /// </summary>
        bool ReArrangeToSize(IDynamicWriteableBitmap aSource, PixelFormat pixelFormat, BitmapPalette palette);
        bool ReArrangeWithTolerance(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette);
        /// <summary>
        /// These signatures match the four WPF WriteableBitmap.WritePixels overloads: two read from
        /// a managed array, two from a native pointer with its buffer size.
        /// </summary>
        void WritePixels(Int32Rect sourceRect, System.Array sourcePixels, int sourcePixelsStride, int sourceOffset);
        void WritePixels(Int32Rect sourceRect, System.Array sourceBuffer, int sourceBufferStride, int destinationX, int destinationY);
        void WritePixels(Int32Rect sourceRect, nint sourceBuffer, int sourceBufferSize, int sourceBufferStride);
        void WritePixels(Int32Rect sourceRect, nint sourceBuffer, int sourceBufferSize, int sourceBufferStride, int destinationX, int destinationY);
    }
}
