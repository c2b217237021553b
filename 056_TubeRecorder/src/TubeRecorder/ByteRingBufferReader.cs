/*
 * A ring buffer of bytes held in a FileMapping region, with one writing side and any number of
 * readers. The writer reserves space by moving a write index, fills it directly or through a
 * temporary copy, and publishes it by moving a commit index (m_maxReadIndex), either inside Write
 * or through Commit. Each reader keeps its own read index, and the committed bytes from there up
 * to the commit index are its unread Count. A reservation fails while any reader's unread bytes
 * would leave too little room. The pointer classes deal with ranges that wrap past the buffer end
 * by pointing into the mapping, splitting the range into two blocks, or copying through a
 * temporary mapping, and their Dispose moves the reader's index or writes the data back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using AuxiliaryFunctions;
using ImagingCore;
using TubeContracts.Inspection.Buffers;

namespace TubeRecorder
{
    /// <summary>
    /// One consumer of a ByteRingBuffer; readers are created through ByteRingBuffer.CreateReader so
    /// the writer can see their Count.
    /// </summary>
    public class ByteRingBufferReader : IByteRingBufferReader
    {
        private ByteRingBuffer m_RingBuffer;
        /// <summary>
        /// Offset of this reader's next unconsumed byte; it starts at 0 and changes only through
        /// MoveReadIndex and Empty.
        /// </summary>
        private long m_ReadIndex;

        /// <summary>
        /// Committed bytes this reader has not consumed, measured forward with wrap. Example with
        /// Size 100, read index 80 and commit index 10: the second branch gives 100 - 80 + 10 = 30.
        /// </summary>
        public long Count =>
            m_ReadIndex <= m_RingBuffer.m_maxReadIndex
                ? m_RingBuffer.m_maxReadIndex - m_ReadIndex
                : m_RingBuffer.Size - m_ReadIndex + m_RingBuffer.m_maxReadIndex;

        /// <summary>
        /// Copies size bytes starting at readPos into dest, but only when readPos lies in this
        /// reader's unread range [m_ReadIndex, commit index), taken with wrap, and the whole size
        /// is already committed. It returns size or 0 and never copies part of the range.
        /// </summary>
        internal long Read(long readPos, nint dest, long size)
        {
            var maxReadIndex = m_RingBuffer.m_maxReadIndex;
            if (m_ReadIndex <= maxReadIndex)
            {
                if (readPos < m_ReadIndex || readPos >= maxReadIndex)
                    return 0L;
            }
            else if (readPos < m_ReadIndex && readPos >= maxReadIndex)
                return 0L;

            // The range does not wrap, so the bytes from readPos up to the commit index must
            // already cover size.
            if (readPos <= maxReadIndex)
            {
                if (maxReadIndex - readPos >= size)
                {
                    ImagingCore.Memory.memcpy(dest, (nint)(m_RingBuffer.Ptr + readPos), (ulong)size);
                    return size;
                }
                return 0L;
            }

            // The range wraps. Example with Size 100, commit index 10, readPos 90 and size 15: l =
            // 10, and 10 + 10 >= 15, so 10 bytes are copied from offset 90 and 5 bytes from offset
            // 0.
            var l = m_RingBuffer.Size - readPos;
            if (l + maxReadIndex >= size)
            {
                ImagingCore.Memory.memcpy(dest, (nint)(m_RingBuffer.Ptr + readPos), (ulong)l);
                ImagingCore.Memory.memcpy((nint)(dest + l), m_RingBuffer.Ptr, (ulong)(size - l));
                return size;
            }
            return 0L;
        }

        /// <summary>
        /// The returned pointer moves this reader's index past the range when it is disposed.
        /// </summary>
        public IRingBufferPtr Get(long readPos, long size)
        {
            return new RingBufferPtr(this, readPos, size);
        }

        /// <summary>
        /// Passes readUncommitted, so the first block is measured against the write index and can
        /// include bytes that are reserved but not yet committed.
        /// </summary>
        public IRingBufferBlockPtrs GetBlocks(long readPos, long size)
        {
            return new RingBufferBlockPtrs(this, readPos, size, true);
        }

        /// <summary>
        /// Sets the read index to readPos + size with wrap, whatever it was before, so it also
        /// skips or re-reads depending on readPos.
        /// </summary>
        public void MoveReadIndex(long readPos, long size)
        {
            m_ReadIndex = m_RingBuffer.MoveIndex(readPos, size);
        }

        internal nint GetPtr(long readPos)
        {
            return (nint)(m_RingBuffer.Ptr + readPos);
        }

        /// <summary>
        /// Number of bytes readable in one piece from readPos: up to the commit index, or up to the
        /// buffer end when the range wraps. It returns 0 when readPos is outside the unread range.
        /// </summary>
        public long GetFirstBlockSize(long readPos)
        {
            var maxReadIndex = m_RingBuffer.m_maxReadIndex;
            if (m_ReadIndex <= maxReadIndex)
            {
                if (readPos < m_ReadIndex || readPos >= maxReadIndex)
                    return 0L;
            }
            else if (readPos < m_ReadIndex && readPos >= maxReadIndex)
                return 0L;

            return readPos <= maxReadIndex
                ? maxReadIndex - readPos
                : m_RingBuffer.Size - readPos;
        }

        /// <summary>
        /// Same as GetFirstBlockSize, but bounded by the writer's write index instead of the commit
        /// index.
        /// </summary>
        internal long GetFirstBlockSizeUncommitted(long readPos)
        {
            var writePos = m_RingBuffer.WritePos;
            if (m_ReadIndex <= writePos)
            {
                if (readPos < m_ReadIndex || readPos >= writePos)
                    return 0L;
            }
            else if (readPos < m_ReadIndex && readPos >= writePos)
                return 0L;

            return readPos <= writePos
                ? writePos - readPos
                : m_RingBuffer.Size - readPos;
        }

        /// <summary>
        /// Drops all unread data by jumping the read index to the commit index, which makes Count
        /// 0.
        /// </summary>
        public void Empty()
        {
            m_ReadIndex = m_RingBuffer.m_maxReadIndex;
        }

        public ByteRingBufferReader(ByteRingBuffer buffer)
        {
            m_RingBuffer = buffer;
        }

        private void MoveReadIndex(int count)
        {
            m_ReadIndex = (m_ReadIndex + count) % m_RingBuffer.Size;
        }
    }

    /// <summary>
    /// A pointer to a range of length m_size that always looks contiguous. For readers, Dispose
    /// consumes the range. For writers, Dispose copies the data into the ring when it was written
    /// anywhere other than in place.
    /// </summary>
    public class RingBufferPtr : IRingBufferPtr, IDisposable
    {
        private readonly long m_pos;
        private readonly long m_size;
        private readonly ByteRingBufferReader m_reader;
        private readonly FileMapping m_mapping;
        private readonly ByteRingBuffer m_writer;
        private bool m_Disposed;

        public nint Ptr { get; }
        public long Pos => m_pos;

        public RingBufferPtr(ByteRingBufferReader reader, long readPos, long size)
        {
            m_pos = readPos;
            m_size = size;
            m_reader = reader;
            // A range that fits before the commit index or buffer end is used in place. Otherwise
            // it is copied into an anonymous mapping, and if Read fails there the temporary buffer
            // keeps whatever it held.
            if (reader.GetFirstBlockSize(readPos) >= size)
                Ptr = reader.GetPtr(readPos);
            else
            {
                m_mapping = new FileMapping(size, null);
                Ptr = m_mapping.Ptr;
                reader.Read(readPos, Ptr, size);
            }
        }

        /// <summary>
        /// Writer pointer over a caller-supplied buffer: either the in-ring address or a fallback
        /// buffer that this object does not dispose.
        /// </summary>
        internal RingBufferPtr(ByteRingBuffer writer, long pos, long size, nint buffer)
        {
            m_pos = pos;
            m_size = size;
            m_writer = writer;
            Ptr = buffer;
        }

        /// <summary>
        /// Writer pointer backed by its own temporary mapping, which Dispose releases after copying
        /// it into the ring.
        /// </summary>
        internal RingBufferPtr(ByteRingBuffer writer, long pos, long size)
        {
            m_pos = pos;
            m_size = size;
            m_writer = writer;

            m_mapping = new FileMapping(size, null);
            Ptr = m_mapping.Ptr;
        }

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            // In-place writer pointers skip Write, so they do not move the commit index, and their
            // data becomes readable only after Commit. Copied data goes through Write, which
            // publishes it only if m_pos equals the commit index.
            if (m_writer != null && Ptr != m_writer.GetPtr(m_pos))
                m_writer.Write(m_pos, Ptr, m_size);
            m_reader?.MoveReadIndex(m_pos, m_size);
            m_mapping?.Dispose();
        }
    }

    /// <summary>
    /// Holds a struct value for a reserved position. Flush writes it to the ring exactly once, and
    /// a second call throws.
    /// </summary>
    internal class RingBufferStructWriter<T> where T : struct
    {
        public T Data;
        private readonly long m_pos;
        private readonly ByteRingBuffer m_writer;

        public RingBufferStructWriter(ByteRingBuffer writer, long pos)
        {
            m_pos = pos;
            m_writer = writer;
        }

        private bool m_Flushed;

        public void Flush()
        {
            if (m_Flushed)
                throw new InvalidOperationException("already flushed!");
            
            m_Flushed = true;

            m_writer?.Write(m_pos, ref Data);
        }
    }

    /// <summary>
    /// Describes a range as at most two contiguous pieces. FirstPtr is at the start position and
    /// SecondPtr is at offset 0 of the buffer, where the wrapped remainder lives.
    /// </summary>
    public class RingBufferBlockPtrs : IDisposable, IRingBufferBlockPtrs
    {
        public nint FirstPtr { get; }
        public nint SecondPtr { get; }
        public long FirstSize { get; }
        public long SecondSize { get; }

        private readonly long m_Pos;
        private readonly long m_Size;
        private readonly ByteRingBufferReader m_Reader;

        public RingBufferBlockPtrs(ByteRingBufferReader reader, long readPos, long size,
            bool readUncommitted = false)
        {
            m_Pos = readPos;
            m_Size = size;
            m_Reader = reader;

            // Example with Size 100, readPos 90, size 15 and 10 contiguous bytes: FirstSize = 10
            // and SecondSize = 5. If fewer bytes are available in total, SecondSize still counts
            // the rest of size.
            var maxContSize = readUncommitted ? reader.GetFirstBlockSizeUncommitted(readPos) : reader.GetFirstBlockSize(readPos);
            FirstPtr = reader.GetPtr(readPos);
            SecondPtr = reader.GetPtr(0);

            if (maxContSize >= size)
            {
                FirstSize = size;
                SecondSize = 0L;
            }
            else
            {
                FirstSize = maxContSize;
                SecondSize = size - maxContSize;
            }
        }

        /// <summary>
        /// Writer-side constructor. It sets no reader, so Dispose does nothing.
        /// </summary>
        public RingBufferBlockPtrs(ByteRingBuffer buf, long pos, long firstBlockSize, long fullSize)
        {
            FirstPtr = buf.GetPtr(pos);
            SecondPtr = buf.GetPtr(0);

            if (fullSize <= firstBlockSize)
            {
                FirstSize = fullSize;
                SecondSize = 0L;
            }
            else
            {
                FirstSize = firstBlockSize;
                SecondSize = fullSize - firstBlockSize;
            }
        }

        /// <summary>
        /// Consumes the whole range for the reader by moving its index to m_Pos + m_Size.
        /// </summary>
        public void Dispose()
        {
            m_Reader?.MoveReadIndex(m_Pos, m_Size);
        }
    }

    /// <summary>
    /// The constructor creates one reader as DefaultReader, and every reader in m_Readers limits
    /// how much the writer may reserve.
    /// </summary>
    public class ByteRingBuffer : IDisposable, IByteRingBuffer
    {
        public IByteRingBufferReader DefaultReader => m_Readers[0];
        private FileMapping m_fileMapping;
        public long Pos => m_maxReadIndex;
        public long WritePos => m_writeIndex;

        internal nint GetPtr(long pos)
        {
            return (nint)(m_fileMapping.Ptr.ToInt64() + pos);
        }

        public string UnderlyingFile => m_fileMapping.FileName;
        public long Size => m_fileMapping.Size;
        internal nint Ptr => m_fileMapping.Ptr;

        private long m_writeIndex;
        /// <summary>
        /// Commit index: readers may consume only up to this offset. Data between it and
        /// m_writeIndex is reserved but not published.
        /// </summary>
        internal long m_maxReadIndex;

        public List<ByteRingBufferReader> m_Readers = new List<ByteRingBufferReader>();

        public ByteRingBuffer(long size, string fileName)
        {
            m_fileMapping = new FileMapping(size, fileName);
            CreateReader();
        }

        public ByteRingBufferReader CreateReader()
        {
            var ret = new ByteRingBufferReader(this);
            m_Readers.Add(ret);
            return ret;
        }

        /// <summary>
        /// Reserves size bytes at the write index and splits them at the buffer end. Returns null
        /// when the reservation fails, and the data still needs Commit or Write to be published.
        /// </summary>
        public IRingBufferBlockPtrs AllocateBlocks(long size)
        {
            return ReserveNextBlock(size, out var pos, out var blockSize, out var maxSize)
                ? new RingBufferBlockPtrs(this, pos, blockSize, size)
                : null;
        }

        /// <summary>
        /// Builds block pointers for a position already known, splitting at Size - pos. It reserves
        /// nothing.
        /// </summary>
        public IRingBufferBlockPtrs AllocatedBlocks(long pos, long size)
        {
            var first = Size - pos;
            return first >= size
                ? new RingBufferBlockPtrs(this, pos, size, size)
                : new RingBufferBlockPtrs(this, pos, first, size);
        }

        public IRingBufferPtr GetWritePtr(long size)
        {
            return GetWritePtr(size, IntPtr.Zero);
        }

        internal RingBufferStructWriter<T> GetWritePtr<T>() where T : struct
        {
            var size = Marshal.SizeOf<T>();
            return ReserveNextBlock(size, out var pos, out var blockSize, out var maxSize)
                ? new RingBufferStructWriter<T>(this, pos)
                : null;
        }

        /// <summary>
        /// Reserves first. A range that fits before the buffer end is written in place; otherwise
        /// it goes through the fallback buffer, or through a new temporary mapping when none is
        /// given.
        /// </summary>
        public IRingBufferPtr GetWritePtr(long size, nint fallBackBuffer)
        {
            if (!ReserveNextBlock(size, out var pos, out var blockSize, out var maxSize))
                return null;
            RingBufferPtr ptr;
            if (blockSize >= size)
                ptr = new RingBufferPtr(this, pos, size, GetPtr(pos));
            else if (fallBackBuffer != IntPtr.Zero)
                ptr = new RingBufferPtr(this, pos, size, fallBackBuffer);
            else
                ptr = new RingBufferPtr(this, pos, size);
            return ptr;
        }

        /// <summary>
        /// Reserves, copies the data with wrap and returns the start offset, or -1 on failure. The
        /// commit index then moves forward by size from its own value, not from pos.
        /// </summary>
        public long Append(nint data, long size)
        {
            if (!ReserveNextBlock(size, out var pos, out var blockSize, out var maxSize) ||
                size > maxSize)
                return -1;

            if (blockSize >= size)
                ImagingCore.Memory.memcpy((nint)(Ptr + pos), (IntPtr)data, (ulong)size);
            else
            {
                Memory.memcpy((nint)(Ptr + pos), data, (ulong)blockSize);
                Memory.memcpy(Ptr, (nint)(data + blockSize), (ulong)(size - blockSize));
            }

            m_maxReadIndex = MoveIndex(m_maxReadIndex, size);
            return pos;
        }

        internal void Write(long pos, nint data, long size)
        {
            var first = Size - pos;
            if (first >= size)
                ImagingCore.Memory.memcpy((nint)(Ptr + pos), data, (ulong)size);
            else
            {
                Memory.memcpy((nint)(Ptr + pos), data, (ulong)first);
                Memory.memcpy(Ptr, (nint)(data + first), (ulong)(size - first));
            }
            // Only a write at the commit index publishes, so in-order writes become readable at
            // once, and writes further ahead wait for Commit.
            if (pos == m_maxReadIndex)
                m_maxReadIndex = MoveIndex(m_maxReadIndex, size);
        }

        /// <summary>
        /// Writes the struct at pos, split across the buffer end when needed.
        /// </summary>
        internal unsafe void Write<T>(long pos, ref T data) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            byte* buffer = stackalloc byte[size];
            Marshal.StructureToPtr(data, (nint)buffer, false);
            Write(pos, (nint)buffer, size);
        }

        /// <summary>
        /// Reads the struct stored at pos, joining the two parts when it wraps at the buffer end.
        /// </summary>
        public unsafe T Read<T>(long pos) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var first = Size - pos;
            if (first >= size)
                return Marshal.PtrToStructure<T>(GetPtr(pos));
            byte* buffer = stackalloc byte[size];
            Memory.memcpy((nint)buffer, GetPtr(pos), (ulong)first);
            Memory.memcpy((nint)(buffer + first), Ptr, (ulong)(size - first));
            return Marshal.PtrToStructure<T>((nint)buffer);
        }

        /// <summary>
        /// Forward distance with wrap. For example, Size 100, start 90 and stop 10 give 20, and
        /// start == stop gives 0.
        /// </summary>
        public long CalculateSize(long start, long stop)
        {
            return start <= stop ? stop - start : Size - start + stop;
        }

        /// <summary>
        /// Computes the contiguous run to the buffer end (blockSize) and a total (maxSize), then
        /// moves the write index on success.
        /// </summary>
        private bool ReserveNextBlock(long requestSize, out long writePos, out long blockSize, out long maxSize)
        {
            writePos = m_writeIndex;

            var maxReadIndex = m_maxReadIndex;

            if (writePos >= maxReadIndex)
            {
                blockSize = Size - writePos;
                maxSize = blockSize + maxReadIndex;
            }
            else
                blockSize = maxSize = maxReadIndex - writePos;

            // The check is strict, so a request equal to maxSize is refused.
            if (requestSize >= maxSize)
                return false;

            // Each reader must keep more than requestSize bytes free (Size - Count), so a reader
            // with unread data holds back the writer.
            foreach (var reader in m_Readers)
            {
                if (requestSize >= Size - reader.Count)
                    return false;
            }

            m_writeIndex = MoveIndex(writePos, requestSize);
            return true;
        }

        /// <summary>
        /// Reports the contiguous space at the write index, limited by every reader's free space,
        /// without reserving it; the caller then uses ForwardWriteIndex and Commit. If the space is
        /// short and timeoutMS is non-zero, it spins re-checking only reader counts, forever when
        /// timeoutMS is negative.
        /// </summary>
        public bool QueryNextBlock(long minSize, out nint ptr, out long blockSize, int timeoutMS = -1)
        {
            var writePos = m_writeIndex;
            var maxReadPos = m_maxReadIndex;

            if (writePos >= maxReadPos)
                blockSize = Size - writePos;
            else
                blockSize = maxReadPos - writePos;

            long LimitToReaders(long maxSize)
            {
                foreach (var reader in m_Readers)
                {
                    var maxReaderSize = Size - reader.Count;
                    if (maxSize > maxReaderSize)
                        maxSize = maxReaderSize;
                }

                return maxSize;
            }

            var limitedSize = LimitToReaders(blockSize);

            if (limitedSize < minSize && timeoutMS != 0)
            {
                var start = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(0);
                    limitedSize = LimitToReaders(blockSize);
                    if (limitedSize >= minSize)
                        break;
                    if (timeoutMS >= 0 && DateTime.Now.Subtract(start).TotalMilliseconds >= timeoutMS)
                        break;
                }
            }
            blockSize = limitedSize;
            ptr = (nint)(Ptr + writePos);
            return limitedSize >= minSize;
        }

        public void ForwardWriteIndex(long blockSize)
        {
            m_writeIndex = MoveIndex(m_writeIndex, blockSize);
        }

        /// <summary>
        /// Discards every uncommitted reservation.
        /// </summary>
        public void Rollback()
        {
            m_writeIndex = m_maxReadIndex;
        }

        /// <summary>
        /// Takes pos modulo Size, so any non-negative offset maps into the buffer.
        /// </summary>
        public void RollbackTo(long pos)
        {
            m_writeIndex = pos % Size;
        }

        /// <summary>
        /// Publishes everything reserved so far, including ranges written in place.
        /// </summary>
        public void Commit()
        {
            m_maxReadIndex = m_writeIndex;
        }

        /// <summary>
        /// Advances an offset with wrap. For example, Size 100, index 90 and count 15 give 5.
        /// </summary>
        internal long MoveIndex(long index, long count)
        {
            return (index + count) % Size;
        }

        /// <summary>
        /// Releases the mapping and clears the field, so Size, Ptr and the other members that read
        /// it fail afterwards.
        /// </summary>
        public void Dispose()
        {
            m_fileMapping?.Dispose();
            m_fileMapping = null;
        }
    }
}
