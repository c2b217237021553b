using System.IO;
using TubeContracts.IO;

namespace TubeStorage.Binary
{
    /// <summary>
    /// An object that writes and reads its own body. The type id and the version in front of the
    /// body are handled by the IBinaryTypeIO; BinaryRead gets the version that was stored.
    /// </summary>
    public interface IBinaryAccess : IBinaryBase
    {
        int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion);
        int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer);
    }
}
