using System;

namespace TubeContracts.Inspection.Buffers
{
    /// <summary>
    /// Byte ring buffer. A writer obtains a pointer with GetWritePtr, writes, then calls
    /// ForwardWriteIndex. QueryNextBlock waits up to timeoutMS, and -1 means wait indefinitely.
    /// </summary>
    public interface IByteRingBuffer
    {
        IByteRingBufferReader DefaultReader { get; }
        Int64 WritePos { get; }
        void ForwardWriteIndex(Int64 blockSize);
        bool QueryNextBlock(Int64 minSize, out IntPtr ptr, out Int64 blockSize, Int32 timeoutMS = -1);
        IRingBufferPtr GetWritePtr(Int64 size, IntPtr fallBackBuffer);
        IRingBufferPtr GetWritePtr(Int64 size);
        // Remarks: This is just a marker without any functionality, identifieable by
        //   a specific type in the algorithm
        void Commit();
    }
}
