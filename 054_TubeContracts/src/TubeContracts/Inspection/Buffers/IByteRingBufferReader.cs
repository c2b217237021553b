/*
 * Reads ring-buffer regions as one pointer or as split blocks, and moves the read index.
 */
using System;

namespace TubeContracts.Inspection.Buffers
{
    public interface IByteRingBufferReader
    {
        IRingBufferPtr Get(Int64 readPos, Int64 size);
        IRingBufferBlockPtrs GetBlocks(Int64 readPos, Int64 size);
        void MoveReadIndex(Int64 pos, Int64 size);
    }
}
