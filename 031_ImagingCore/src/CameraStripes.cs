using ImagingCoreUnmanaged;
using System;

namespace ImagingCore
{
    /// <summary>
    /// Holds no state, and construction does no work.
    /// </summary>
    public class CameraStripes
    {
        public CameraStripes()
        {
        }

        /// <summary>
        /// Copies height x width gray pixels of each camera i (pointers[i], camWidths[i] pixels per
        /// row, starting at column aoiOffsets[i]) into the BGRA destination (destWidth pixels per
        /// row) at row offsets[i] and column xBase[i], mirrored left-right when xMirror[i] is not
        /// 0. Each pixel is gray in B, G and R with the alpha byte of opacity.
        /// </summary>
        public static unsafe void CopyStripeVisionGray2BGRA(IntPtr dest, long[] offsets, uint opacity, IntPtr[] pointers, int height, int width, int destWidth,
            int[] xBase, int[] xMirror, int[] camWidths, int[] aoiOffsets)
        {
            uint alpha = opacity & 0xFF000000u;
            for (int i = 0; i < pointers.Length; i++)
            {
                for (int y = 0; y < height; y++)
                {
                    byte* s = (byte*)pointers[i] + (long)y * camWidths[i] + aoiOffsets[i];
                    uint* d = (uint*)dest + (offsets[i] + y) * destWidth + xBase[i];
                    for (int x = 0; x < width; x++)
                    {
                        byte g = s[xMirror[i] != 0 ? width - 1 - x : x];
                        d[x] = g * 0x010101u | alpha;
                    }
                }
            }
        }
    }
}
