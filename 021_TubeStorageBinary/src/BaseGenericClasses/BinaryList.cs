using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TubeContracts.IO;

namespace TubeStorage.Binary.BaseGenericClasses
{
    /// <summary>
    /// A list of stored objects. Besides the binary layout it counts local changes: a list with
    /// changes reports its remote update bit in GetRemoteMask, so a client knows which lists to
    /// fetch again.
    /// </summary>
    [Serializable]
    public class BinaryList<T> : List<T>, IBinaryListAccess where T : IBinaryAccess
    {
        private readonly int m_RemoteUpdateBit;
        private int m_LocalChanges;

        public BinaryList() { }

        public BinaryList(int capacity) : base(capacity) { }

        public BinaryList(int capacity, int remoteUpdateBit) : base(capacity)
        {
            m_RemoteUpdateBit = remoteUpdateBit;
        }

        public short Version { get; set; }

        public bool IsFixedSize { get { return false; } }

        public int StorageSize { get { return 0; } }

        /// <summary>
        /// The type whose id is written for this list.
        /// </summary>
        public virtual Type FullType { get { return GetType(); } }

        /// <summary>
        /// Mirrors the entries at maximum for a roll read from the other end. A plain list has no
        /// positions to mirror; the list types with position entries override it.
        /// </summary>
        public virtual void InvertEntries(double maximum, int lanes)
        {
        }

        public void IncrementLocalChanges()
        {
            Interlocked.Increment(ref m_LocalChanges);
        }

        public void ResetLocalChanges()
        {
            Interlocked.Exchange(ref m_LocalChanges, 0);
        }

        /// <summary>
        /// The remote update bit as a mask while there are local changes, else 0.
        /// </summary>
        public long GetRemoteMask()
        {
            return m_LocalChanges > 0 ? 1L << m_RemoteUpdateBit : 0;
        }

        /// <summary>
        /// The type id, header and elements from skipFirst on, in a new stream positioned at its start.
        /// </summary>
        public Stream RemoteToBinaryStreamWithLast(IBinaryListTypeIO io, int skipFirst)
        {
            // Rewound, as every other stream handed to WCF is: the receiver reads from the position.
            var stream = io.TypedBinaryListContentToStream<BinaryList<T>, T>(this, skipFirst);
            stream.Position = 0;
            return stream;
        }

        public void BinaryWriteHeader(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(Count);
        }

        public void BinaryWriteHeaderPart(BinaryWriter writer, int skipFirst)
        {
            writer.Write(Version);
            writer.Write(Math.Max(Count - skipFirst, 0));
        }

        public int BinaryWriteContent(IBinaryListTypeIO io, BinaryWriter writer)
        {
            return io.TypedBinaryWriteListContent<T>(this, writer);
        }

        public int BinaryWriteContentPart(IBinaryListTypeIO io, BinaryWriter writer, int skipFirst)
        {
            return io.TypedBinaryWriteListContentPart<T>(this, writer, skipFirst);
        }

        public int BinaryReadElements(IBinaryListTypeIO io, BinaryReader reader, int aCollectionVersion, short aObjectVersion, short aObjectTypeId, int aObjectCount)
        {
            return io.TypedBinaryReadListElements<T>(this, reader, aCollectionVersion, aObjectVersion, aObjectCount);
        }
    }
}
