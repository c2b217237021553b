/*
 * Subclass of DeltaE that computes the live area average through GetAreaAverageAvx2 and otherwise
 * uses the base measurement and disposal.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ImagingCore.Contracts;

namespace ImagingCore
{
    public unsafe partial class DeltaEAvx2 : DeltaE, IDeltaE
    {
        /// <summary>
        /// topLine, rowMask and noFrameHistory default to 0, -1 and 1, and every argument goes to
        /// the base constructor, with the pointer cast to void*.
        /// </summary>
        public DeltaEAvx2(IntPtr liveImagePointer, Size imageSize, Rectangle roi, long topLine = 0, long rowMask = -1, int noFrameHistory = 1)
            : base ((void*)liveImagePointer, imageSize, roi, topLine, rowMask, noFrameHistory)
        {
        }

        private void DeltaEAvx2_dispose()
        {
        }


        public unsafe virtual double Process(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            return CalculateDeltaE(liveImagePointer, imageSize, roi, topLine, rowMask);
        }
        /// <summary>
        /// Both Process overloads forward to CalculateDeltaE, which calls back into GetAreaAverage
        /// below.
        /// </summary>
        public unsafe virtual double Process(IntPtr liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            return CalculateDeltaE((void*)liveImagePointer, imageSize, roi, topLine, rowMask);
        }

        public override unsafe int GetAreaAverage(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            // The native call takes the full image width and height, topLine, rowMask, the pointer
            // as byte*, and then the roi as four integers.
            int liveAverage = GetAreaAverageAvx2(imageSize.Width, imageSize.Height, topLine, rowMask, (byte*)liveImagePointer, roi.X, roi.Y, roi.Width, roi.Height);

            GC.KeepAlive(this);

            return liveAverage;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool a_disposing)
        {
            if (a_disposing)
            {
                // The try/finally makes base.Dispose(true) run even if the local dispose step
                // throws; the false branch skips the local step.
                try
                {
                    DeltaEAvx2_dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
