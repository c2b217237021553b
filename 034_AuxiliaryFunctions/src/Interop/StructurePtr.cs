using System;
using System.Runtime.InteropServices;

namespace AuxiliaryFunctions.Interop
{
    /// <summary>
    /// Unmanaged copy of a structure, so it can be handed to native reads and writes by pointer.
    /// Data marshals the current memory back. Dispose frees the memory.
    /// </summary>
    public sealed class StructurePtr<T> : IDisposable where T : struct
    {
        public StructurePtr() : this(default(T))
        {
        }

        public StructurePtr(T data)
        {
            DataPointer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(data, DataPointer, false);
        }

        public IntPtr DataPointer { get; private set; }

        public T Data => Marshal.PtrToStructure<T>(DataPointer);

        public void Dispose()
        {
            if (DataPointer == IntPtr.Zero)
                return;
            Marshal.FreeHGlobal(DataPointer);
            DataPointer = IntPtr.Zero;
        }
    }
}
