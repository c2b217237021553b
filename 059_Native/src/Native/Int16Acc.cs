/*
 * Reads one 16-bit element at (x, y) from a native buffer, taking the row length to be Width*2
 * elements.
 */
using System;
using System.Drawing.Imaging;

namespace Native
{
    public unsafe class Int16Acc // each pixel is read as Int16
    {
        private ExclusiveNativeBuffer enb;

        private Int16Acc()
        {
        }

        internal Int16Acc(ExclusiveNativeBuffer nb)
        {
            enb = nb;
        }

        public short this[int x, int y]
        {
            get
            {
                return ((Int16*)enb.MemoryPtr.ToPointer())[y * enb.Width * 2 + x];
            }
        }
    }
}
