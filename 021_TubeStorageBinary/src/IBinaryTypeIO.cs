using System.IO;
using TubeContracts.IO;

namespace TubeStorage.Binary
{
    /// <summary>
    /// What a stored object sees of the reader/writer while it writes or reads its body.
    /// BinaryRead returns dynamic, so its result can be assigned to the expected type directly.
    /// </summary>
    public interface IBinaryTypeIO
    {
        dynamic BinaryRead(BinaryReader reader);
        void BinaryWrite<O>(BinaryWriter writer, O obj) where O : IBinaryBase;
        void BinaryWrite<O>(BinaryWriter writer, O[] objArr) where O : IBinaryBase;
        void BinaryWriteData(BinaryWriter writer, IBinaryBase obj);
        void ReadObjectData<T>(BinaryReader reader, T obj) where T : IBinaryBase;
    }
}
