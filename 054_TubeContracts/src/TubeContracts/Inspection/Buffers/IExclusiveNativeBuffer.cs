/*
 * Native image buffer contract covering geometry and pixel size, raw and real memory pointers, an
 * optional circular mode, row and pixel addressing, and copies of regions into Bitmap,
 * BitmapSource or caller memory.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace TubeContracts.Inspection.Buffers
{
    public interface IExclusiveNativeBuffer
    {
        /// <summary>
        /// ColumnsInUse and RowsInUse are settable, unlike the fixed Width and Height.
        /// </summary>
        int ColumnsInUse { get; set; }
        int RowsInUse { get; set; }

        int AlignedCopyWidth { get; }
        int BytesPerPixel { get; }
        long CircularRowsMask { get; }
        int Height { get; }
        bool IsCircular { get; }
        IntPtr MemoryPtr { get; }
        IntPtr RealMemoryPtr { get; }
        long Size { get; }
        long TopLine { get; }
        int Width { get; }
       int Stride { get; }
        IExclusiveNativeBuffer CloneIfCircular();

        BitmapSource GetBitmapSource(Rectangle rect, BitmapPalette palette = null, bool refresh = false);
        /// <summary>
        /// Returns a raw pointer, so callers need an unsafe context to use it.
        /// </summary>
        unsafe byte* GetPointer(int x, int y);
        void GetRectangle(Rectangle rect, IntPtr destPtr);
        IntPtr GetRowPtr(int row);
        Bitmap ToBitmap(bool fullHeight = false, int? fromLine = null, int? toLinePlus1 = null, bool transparency = false, bool fullWidth = false);
        Bitmap ToBitmap(int width, int height, bool transparency = false);
        /// <summary>
        /// The bitmap is passed by ref, so the call can replace the caller's instance.
        /// </summary>
        Bitmap ToBitmap2(ref Bitmap CopyBitmap, bool wholeBitmap = false, int? fromLine = null, int? toLinePlus1 = null, int? fromColumn = null, int? toColumnPlus1 = null);
    }
}
