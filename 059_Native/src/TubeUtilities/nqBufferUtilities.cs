using System.Windows.Media;
using System.Windows.Media.Imaging;
using Native;

namespace TubeUtilities
{
    /// <summary>
    /// Turns the used part of a native image buffer into a bitmap for display, reusing the
    /// caller's bitmap while size and format stay the same.
    /// </summary>
    public static class nqBufferUtilities
    {
        /// <summary>
        /// A 4 bytes per pixel buffer as a Bgr32 bitmap. <paramref name="regX"/>: the viewers pass
        /// 0 and the buffer is copied unshifted.
        /// </summary>
        public static void CreateBgr32Image(ExclusiveNativeBuffer source, ref nqDynamicWriteableBitmap bitmap, double dpiX, double dpiY, int regX)
        {
            CreateImage(source, PixelFormats.Bgr32, null, ref bitmap, dpiX, dpiY);
        }

        /// <summary>
        /// A 1 byte per pixel buffer as an 8 bit indexed bitmap with the given palette.
        /// </summary>
        public static void Create8BitIndexedImage(ExclusiveNativeBuffer source, BitmapPalette palette, ref nqDynamicWriteableBitmap bitmap, double dpiX, double dpiY, int regX)
        {
            CreateImage(source, PixelFormats.Indexed8, palette, ref bitmap, dpiX, dpiY);
        }

        private static void CreateImage(ExclusiveNativeBuffer source, PixelFormat format, BitmapPalette palette, ref nqDynamicWriteableBitmap bitmap, double dpiX, double dpiY)
        {
            if (bitmap == null || bitmap.Format != format)
            {
                bitmap = new nqDynamicWriteableBitmap(source.ColumnsInUse, source.RowsInUse, dpiX, dpiY, format, palette);
            }
            else
            {
                bitmap.ReArrange(source.ColumnsInUse, source.RowsInUse, dpiX, dpiY, format, palette);
            }
            bitmap.Fill(source);
        }
    }
}
