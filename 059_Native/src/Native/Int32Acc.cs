/*
 * Reads the 32-bit element at y*Width + x; for example, Width 640 and (5, 2) give element 1285.
 */
using System;
using System.Drawing.Imaging;

namespace Native
{
    public unsafe class Int32Acc
    {
        private ExclusiveNativeBuffer enb;

        private Int32Acc()
        {
        }

        internal Int32Acc(ExclusiveNativeBuffer nb)
        {
            enb = nb;
        }

        public int this[int x, int y]
        {
            get
            {
                return ((Int32*)enb.MemoryPtr.ToPointer())[y * enb.Width + x];
            }
        }
    }
}
