using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace ImagingCore
{
    /// <summary>
    /// Owns up to four native gray buffers, which Cleanup releases with AlignedFree when the object
    /// is disposed.
    /// </summary>
    public class RegistrationBase : IDisposable
    {
        public readonly DownSampling downSampling;
        public readonly BGRA2GrayAvx2 BGRA2Gray;

        public unsafe byte* referenceImageGray8;
        public unsafe byte* liveImageGray8;

        public Rectangle referenceImageRoi;
        public Rectangle liveImageRoi;
        public Rectangle liveImageSearchRoi;
        public Rectangle liveImageSearchRoiReal;

        public int referenceImageGray8Stride;
        public int liveImageGray8Stride;
        public int liveImageGray8MaxStride;

        public Size referenceImageSize;
        public Size searchSize;

        public unsafe byte* referenceImageDownSampled;
        public unsafe byte* liveImageDownSampled;

        public Size referenceImageDownSampleSize;
        public Size liveImageDownSampleSize;

        public int referenceImageDownSampleStride;
        public int liveImageDownSampleStride;
        public int liveImageDownSampleMaxStride;

        public bool bApplyDownSampling;

        /// <summary>
        /// Every buffer pointer starts at null so that Cleanup can skip any buffer that was never
        /// allocated.
        /// </summary>
        public unsafe RegistrationBase()
        {
            downSampling = new DownSampling();
            BGRA2Gray = new BGRA2GrayAvx2();

            referenceImageGray8 = (byte*)0;
            liveImageGray8 = (byte*)0;

            referenceImageDownSampled = (byte*)0;
            liveImageDownSampled = (byte*)0;

            bApplyDownSampling = false;
        }

        /// <summary>
        /// Each pointer is reset to null after it is freed, so calling Cleanup a second time frees
        /// nothing twice.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (referenceImageGray8 != null)
            {
                NativeMethods.AlignedFree((void*)referenceImageGray8);
                referenceImageGray8 = (byte*)0;
            }

            if (referenceImageDownSampled != null)
            {
                NativeMethods.AlignedFree((void*)referenceImageDownSampled);
                referenceImageDownSampled = (byte*)0;
            }

            if (liveImageGray8 != null)
            {
                NativeMethods.AlignedFree((void*)liveImageGray8);
                liveImageGray8 = (byte*)0;
            }

            if (liveImageDownSampled != null)
            {
                NativeMethods.AlignedFree((void*)liveImageDownSampled);
                liveImageDownSampled = (byte*)0;
            }
            // Keeps this instance reachable until every native free has returned.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns the native pointer without copying it; it becomes invalid after Dispose and is
        /// zero if never allocated.
        /// </summary>
        public virtual unsafe void GetReferenceImageRoi(out nint img, out Size referenceImageRoiSz)
        {
            img = (nint)referenceImageGray8;
            referenceImageRoiSz = referenceImageRoi.Size;
        }
        public virtual unsafe void GetReferenceImageDownSampled(out nint img, out Size referenceImageDownSampleSz)
        {
            img = (nint)referenceImageDownSampled;
            referenceImageDownSampleSz = referenceImageDownSampleSize;
        }
        public virtual unsafe void GetLiveImageSearchRoi(out nint img, out Size liveImageSearchRoiSz)
        {
            img = (nint)liveImageGray8;
            liveImageSearchRoiSz = liveImageSearchRoi.Size;
        }
        /// <summary>
        /// Same caveat as the other getters: the pointer is only valid while this object is not
        /// disposed.
        /// </summary>
        public virtual unsafe void GetLiveImageDownSampled(out nint img, out Size liveImageDownSampleSz)
        {
            img = (nint)liveImageDownSampled;
            liveImageDownSampleSz = liveImageDownSampleSize;
        }

        /// <summary>
        /// Native memory is only released when disposing is true; the class has no finalizer, so an
        /// undisposed instance leaks its buffers.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
