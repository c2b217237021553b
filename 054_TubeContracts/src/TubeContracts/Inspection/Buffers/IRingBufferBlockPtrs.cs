/*
 * Disposable pair of pointer and size blocks describing a ring-buffer region.
 */
using System;

namespace TubeContracts.Inspection.Buffers
{
    public interface IRingBufferBlockPtrs : IDisposable
    {
        IntPtr FirstPtr { get; }
        Int64 FirstSize { get; }
        IntPtr SecondPtr { get; }
        Int64 SecondSize { get; }
    }
}
