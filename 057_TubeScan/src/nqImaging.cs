using System;
using System.Runtime.InteropServices;

namespace TubeScan
{
    public static class nqImaging
    {
        /// <summary>
        /// Blackens a raw camera stripe (width pixels of bytesPerPixel bytes, lines lines), so
        /// that the inspection finds a defect in it.
        /// </summary>
        public static void FillStripe(IntPtr data, int width, int bytesPerPixel, int lines)
        {
            var row = new byte[width * bytesPerPixel];
            for (var line = 0; line < lines; line++)
                Marshal.Copy(row, 0, data + line * row.Length, row.Length);
        }
    }
}
