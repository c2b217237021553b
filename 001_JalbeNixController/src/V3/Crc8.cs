namespace JalbeNix.Controller.V3
{
    /// <summary>
    /// CRC-8 with polynomial 0x07 (x^8 + x^2 + x + 1), MSB first, no final XOR. The seed lets a
    /// checksum run on over several buffers.
    /// </summary>
    public static class Crc8
    {
        public static byte crc_8(byte[] data, int offset, int length, byte seed)
        {
            byte crc = seed;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
                }
            }
            return crc;
        }
    }
}
