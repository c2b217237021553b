/*
 * Snapshot buffer that adds line arithmetic (offsets and producer-consumer differences), shifting,
 * and writing circular 4-bpp pixels into a writeable bitmap.
 */
using System;
using TubeContracts.Imaging;

namespace TubeContracts.Inspection.Buffers
{
    public interface IExclusiveNativeSnapshotBuffer : IExclusiveNativeBuffer
    {
        Int64 NextLine { get; }
        Int64 ApplyOffset(Int64 aBase, Int64 aOffset);
        Int64 GetLinesDiff(Int64 aProducer, Int64 aConsumer);
        void Shift(Int32 aOffset);
        void WritePixels4BppCircular(IDynamicWriteableBitmap aWBitmap, Int32 aVisibleWidth, Int32 aVisibleHeight);
    }
}
