/*
 * Base class for a colour-difference measurement: a subclass supplies the packed area average of
 * the live roi, and the base hands its three bytes to the native object in pDeltaE and returns the
 * computed value.
 */
using System;
using ImagingCore.Contracts;
using ImagingCoreUnmanaged;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ImagingCore
{
    public abstract unsafe partial class DeltaE : IDisposable
    {
        private ImagingCoreUnmanaged.DeltaEUnmanaged* pDeltaE = null;

        public unsafe double CalculateDeltaE(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            int liveAverage = GetAreaAverage(liveImagePointer, imageSize, roi, topLine, rowMask);
            // The packed average is split into bits 16-23, 8-15 and 0-7; for 0x00102030, the three
            // bytes are 0x10, 0x20 and 0x30.
            DeltaE_SetGoldPixelValue(pDeltaE, (byte)(liveAverage >> 16), (byte)(liveAverage >> 8), (byte)liveAverage);
            double ret = DeltaE_CalculateDeltaE(pDeltaE);
            // Keeps this object reachable until the native calls on pDeltaE have returned, so
            // finalization cannot run in the middle of a call.
            GC.KeepAlive(this);
            return ret;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool a_disposing)
        {
            // Dispose() passes true, which runs DisposeDeltaE; false runs FinalizeDeltaE instead.
            if (a_disposing)
            {
                DisposeDeltaE();
            }
            else
            {
                FinalizeDeltaE();
            }
        }

        public abstract int GetAreaAverage(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask);   

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
