using System.IO;
using TubeContracts.IO;

namespace TubeStorage.Binary
{
    /// <summary>
    /// A dictionary that writes and reads its entries through an IBinaryDictionaryTypeIO. The
    /// version and count in front of the entries are handled by the IBinaryTypeIO, so an
    /// implementation must also be an IDictionary.
    /// </summary>
    public interface IBinaryDictionaryAccess : IBinaryBase
    {
        int BinaryWrite(IBinaryDictionaryTypeIO io, BinaryWriter writer);
        int BinaryRead(IBinaryDictionaryTypeIO io, BinaryReader reader, short aCollectionVersion, short aKeyVersion, short aKeyTypeId, int aCount);
    }
}
