using System;
using System.Drawing.Imaging;

namespace ImagingCore
{
    /// <summary>
    /// Holds no state; static memcpy and memset on raw memory.
    /// </summary>
    public class Memory
    {
        public Memory() { }

        /// <summary>
        /// Copies count bytes; the two areas must not overlap.
        /// </summary>
        public static unsafe void memcpy(void* destination, void* source, ulong count)
        {
            Buffer.MemoryCopy(source, destination, count, count);
        }
        public static unsafe void memcpy(nint destination, nint source, ulong count)
        {
            Buffer.MemoryCopy((void*)source, (void*)destination, count, count);
        }

        /// <summary>
        /// Sets count bytes to the low byte of value.
        /// </summary>
        public static unsafe void memset(void* destination, int value, int count)
        {
            byte* d = (byte*)destination;
            for (int i = 0; i < count; i++)
            {
                d[i] = (byte)value;
            }
        }
        public static unsafe void memset(nint destination, int value, int count)
        {
            memset((void*)destination, value, count);
        }
    }
}
