using System;
using System.IO;
using TubeContracts.IO;

namespace TubeStorage.Binary
{
    /// <summary>
    /// A list that writes its header (Int16 version, Int32 count) and its elements through an
    /// IBinaryListTypeIO. The Part members leave out the first skipFirst elements.
    /// </summary>
    public interface IBinaryListAccess : IBinaryBase
    {
        Type FullType { get; }
        void BinaryWriteHeader(BinaryWriter writer);
        void BinaryWriteHeaderPart(BinaryWriter writer, int skipFirst);
        int BinaryWriteContent(IBinaryListTypeIO io, BinaryWriter writer);
        int BinaryWriteContentPart(IBinaryListTypeIO io, BinaryWriter writer, int skipFirst);
        int BinaryReadElements(IBinaryListTypeIO io, BinaryReader reader, int aCollectionVersion, short aObjectVersion, short aObjectTypeId, int aObjectCount);
    }
}
