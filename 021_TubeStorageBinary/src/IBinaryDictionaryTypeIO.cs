using System.Collections.Generic;
using System.IO;

namespace TubeStorage.Binary
{
    /// <summary>
    /// Dictionary entries: key and value type info once, then key and value of every entry.
    /// </summary>
    public interface IBinaryDictionaryTypeIO
    {
        int TypedBinaryReadDictionaryElements<K, V>(Dictionary<K, V> list, BinaryReader reader, int aCollectionVersion, short aElementVersion, int aElementCount);
        int TypedBinaryWriteDictionaryContent<K, V>(Dictionary<K, V> list, BinaryWriter writer);
    }
}
