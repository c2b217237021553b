using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// A block of memory of a fixed size, mapped from the given file, or plain unmanaged memory
    /// when no file name is given. Ptr stays valid until Dispose.
    /// </summary>
    public unsafe class FileMapping : IDisposable
    {
        private MemoryMappedFile m_file;
        private MemoryMappedViewAccessor m_view;

        public FileMapping(long size, string fileName = null)
        {
            Size = size;
            FileName = fileName;
            if (fileName == null)
            {
                Ptr = Marshal.AllocHGlobal(new IntPtr(size));
                return;
            }
            m_file = MemoryMappedFile.CreateFromFile(fileName, FileMode.Create, null, size);
            m_view = m_file.CreateViewAccessor(0, size);
            byte* ptr = null;
            m_view.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            Ptr = (IntPtr)ptr;
        }

        public IntPtr Ptr { get; private set; }

        public long Size { get; }

        public string FileName { get; }

        public void Dispose()
        {
            if (Ptr == IntPtr.Zero)
                return;
            if (m_view == null)
                Marshal.FreeHGlobal(Ptr);
            else
            {
                m_view.SafeMemoryMappedViewHandle.ReleasePointer();
                m_view.Dispose();
                m_file.Dispose();
            }
            Ptr = IntPtr.Zero;
        }
    }
}
