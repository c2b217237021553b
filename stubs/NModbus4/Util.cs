// Stand-in for the third-party NModbus4 library, which no registry serves: only what GalveRen calls.
namespace Modbus.Util
{
    public static class ModbusUtility
    {
        /// <summary>
        /// Reads big-endian (network order) 16-bit values, as Modbus frames carry them.
        /// </summary>
        public static ushort[] NetworkBytesToHostUInt16(byte[] networkBytes, int offset, int count)
        {
            var result = new ushort[count];
            for (int i = 0; i < count; i++)
                result[i] = (ushort)(networkBytes[offset + 2 * i] << 8 | networkBytes[offset + 2 * i + 1]);
            return result;
        }
    }
}
