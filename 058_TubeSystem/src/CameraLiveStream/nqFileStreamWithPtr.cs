using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using TubeInterop;

namespace TubeSystem.CameraLiveStream
{
    // This class is to use  "C-like" functions over the streams output.
    //
    internal class nqFileStreamWithPtr : IDisposable
    {
        /// <summary>
        /// The raw handle of the FileStream is kept for direct WriteFile calls, and an extra
        /// reference keeps it open while it is in use.
        /// </summary>
        private bool disposed = false;
        private readonly string streamFileName;

        private readonly bool isHandleValid;
        private readonly FileStream outputStream;
        private readonly SafeFileHandle safeHileHandle;
        public readonly IntPtr fileHandle;

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            Dispose();
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources. 
                if (disposing)
                {
                    // Dispose managed resources.
                    if (outputStream != null)
                    {
                        // Releasing the extra reference comes after the stream is closed, so the
                        // handle is freed only after both steps.
                        outputStream.Close();
                        outputStream.Dispose();
                    }
                }

                if (isHandleValid)
                {
                    // The finalizer path also releases the reference, even though the stream
                    // object is not touched there.
                    safeHileHandle.DangerousRelease();
                    safeHileHandle.SetHandleAsInvalid();
                }
                // Note disposing has been done.
                disposed = true;
            }
        }

        ~nqFileStreamWithPtr()
        {
            Dispose(false);
        }

        public nqFileStreamWithPtr(String aName)
        {
            if (String.IsNullOrWhiteSpace(aName))
            {
                // Thrown for whitespace names too, not only null.
                throw (new ArgumentNullException("aName"));
            }
            streamFileName = aName;

            outputStream = new FileStream(streamFileName, FileMode.Create);
            safeHileHandle = outputStream.SafeFileHandle;

            isHandleValid = !safeHileHandle.IsInvalid;
            if (!isHandleValid)
            {
                throw (new InvalidOperationException(String.Format("nqFileStreamWithPtr: SafeFileHandle failed with invalid file handle.")));
            }

            // The raw handle only serves Kernel32.WriteFile on Windows; elsewhere Write goes
            // through the stream, which keeps its handle to itself.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                isHandleValid = false;
                return;
            }

            fileHandle = outputStream.SafeFileHandle.DangerousGetHandle();

            //
            // use it and add the ref 
            // 
            outputStream.SafeFileHandle.DangerousAddRef(ref isHandleValid);
            if(!isHandleValid)
            {
                throw (new InvalidOperationException(String.Format("nqFileStreamWithPtr: DangerousAddRef failed.")));
            }
        }

        /// <summary>
        /// Writes through the FileStream where Kernel32.WriteFile on the handle is not available
        /// (not on Windows).
        /// </summary>
        public unsafe void Write(IntPtr data, int size)
        {
            using (var source = new UnmanagedMemoryStream((byte*)data, size))
                source.CopyTo(outputStream);
        }

        public override string ToString()
        {
            return streamFileName;
        }
    }
}
