using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace TubeStorage.Binary
{
    /// <summary>
    /// List reading and writing. The element header (type id, version and fixed-size flag of the
    /// first element) is written once per list; the elements follow without headers.
    /// </summary>
    public interface IBinaryListTypeIO
    {
        L BinaryReadList<L>(BinaryReader reader) where L : IBinaryListAccess;
        L _BinaryReadSimpleList<L, T>(BinaryReader reader) where L : List<T>;
        L BinaryReadSimpleList<L>(BinaryReader reader) where L : IList;
        int TypedBinaryReadListElements<T>(List<T> list, BinaryReader reader, int aCollectionVersion, short aObjectVersion, int aObjectCount) where T : IBinaryAccess;
        int TypedBinaryListElementsFromStream<T>(List<T> list, Stream input, int aCollectionVersion, short aObjectVersion, int aObjectCount) where T : IBinaryAccess;
        int TypedBinaryReadSimpleListElements<T>(List<T> list, BinaryReader reader, short aCollectionVersion, short aElementTypeId, int aElementCount);
        int TypedBinaryWriteListElements<T>(IList<T> list, BinaryWriter writer);
        int TypedBinaryWriteListContent<T>(IList<T> list, BinaryWriter writer);
        int TypedBinaryWriteListContentPart<T>(IList<T> list, BinaryWriter writer, int skipFirst);
        Stream TypedBinaryListContentToStream<L, T>(L list, int skipFirst) where L : IBinaryListAccess;
        int TypedBinaryWriteSimpleListElements<T>(IList<T> list, BinaryWriter writer);
    }
}
