/*
 * Disposable pointer into a ring buffer; dispose it when done.
 */
using System;

namespace TubeContracts.Inspection.Buffers
{
    public interface IRingBufferPtr : IDisposable
    {
        IntPtr Ptr { get; }
    }
}
