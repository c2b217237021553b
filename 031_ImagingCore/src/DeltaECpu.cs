/*
 * Subclass of DeltaE that computes the live area average through GetAreaAverageCpu and otherwise
 * uses the base measurement and disposal.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ImagingCore.Contracts;

namespace ImagingCore
{
    public unsafe partial class DeltaECpu : DeltaE, IDeltaE
    {
        /// <summary>
        /// Unlike DeltaEAvx2, this constructor has no defaults, so callers must give topLine,
        /// rowMask and noFrameHistory; all of them pass unchanged to the base.
        /// </summary>
        public DeltaECpu(IntPtr liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask, int noFrameHistory)
            : base((void*)liveImagePointer, imageSize, roi, topLine, rowMask, noFrameHistory)
        {
        }
        private void DeltaECpu_dispose()
        {
        }

        public unsafe virtual double Process(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            return CalculateDeltaE(liveImagePointer, imageSize, roi, topLine, rowMask);
        }
        /// <summary>
        /// Both Process overloads feed CalculateDeltaE, which calls back into GetAreaAverage.
        /// </summary>
        public unsafe virtual double Process(IntPtr liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            return CalculateDeltaE((void*)liveImagePointer, imageSize, roi, topLine, rowMask);
        }

        public override unsafe int GetAreaAverage(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            int liveAverage = GetAreaAverageCpu(imageSize.Width, imageSize.Height, topLine, rowMask, (byte*)liveImagePointer, roi.X, roi.Y, roi.Width, roi.Height);

            // Keeps this object reachable until the native average has been computed.
            GC.KeepAlive(this);

            return liveAverage;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool a_disposing)
        {
            if (a_disposing)
            {
                // base.Dispose(true) sits in finally so that the base release still happens if
                // DeltaECpu_dispose throws; on the false path the local step is skipped.
                try
                {
                    DeltaECpu_dispose();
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
