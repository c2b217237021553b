/*
 * Describes objects that write and read themselves through a BinaryWriter and a BinaryReader.
 */
using System.IO;


namespace TubeContracts.Rollmap
{
    public interface IBinarySerializable
    {
        void BinaryWrite(BinaryWriter writer);
        void BinaryRead(BinaryReader reader);
    }
}
