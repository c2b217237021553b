namespace TubeCalibration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    internal class HexRecord
    {
        /// <summary>
        /// Set for every record except type 4; it links the record to the most recent
        /// extended-address record, so its address can be resolved.
        /// </summary>
        private HexRecord m_Previous4 = null;
        private int m_Address;

        /// <summary>
        /// Matches a whole record: a colon, then the byte count, the 16-bit address, the record
        /// type, the data and the checksum, all in hex. It is anchored at the end, but not at the
        /// start.
        /// </summary>
        private static Regex s_Matcher = new Regex(@"\:(?<AllHex>(?<ByteCount>[0-9A-Fa-f]{2})(?<Address>[0-9A-Fa-f]{4})(?<RecordType>[0-9A-Fa-f]{2})(?<Data>[0-9A-Fa-f]*)(?<CheckSum>[0-9A-Fa-f]{2}))$");

        /// <summary>
        /// Parse a complete hex file to a binaryformat for the camera at a specific programable range
        /// </summary>
        /// <param name="fileName">Full path to the hex file</param>
        /// <param name="programableLow">The 8-byte low section line of the programable range</param>
        /// <param name="programableHigh">The 8-byte upper section line of the programable range (not included)</param>
        /// <returns>The binary image, or <c>null</c> if parsing failed.</returns>
        public static byte[] CreateImageFromHex(string fileName, int programableLow, int programableHigh)
        {
            List<HexRecord> records = new List<HexRecord>();
            s_LastType4 = null;
            using (StreamReader reader = File.OpenText(fileName))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (String.IsNullOrWhiteSpace(line))
                    {
                        continue; // can safely skip over empty lines
                    }

                    HexRecord rec = HexRecord.Create(line);

                    if (rec == null)
                    {
                        return null; // parsing failed
                    }

                    // Only data records (type 0) go into the image. Type 4 records still matter,
                    // because they feed the addresses of the records that follow.
                    if (rec.RecordType == 0)
                    {
                        records.Add(rec);
                    }
                }
            }

            var fullImageStream = new MemoryStream();

            foreach (var rec in records)
            {
                // Seeking past the end and writing fills the gap with zeros. Records can arrive in
                // any address order, and a later record overwrites an earlier one at the same
                // address.
                fullImageStream.Seek(rec.Address, SeekOrigin.Begin);
                foreach (byte b in rec.Data)
                {
                    fullImageStream.WriteByte(b);
                }
            }

            byte[] temp = fullImageStream.ToArray();

            var filteredImageStream = new MemoryStream();

            // Each 8 line has 6 useful bytes and 2 unknown ones
            // The camera will issue a verify error if the last byte (4 and 8 line) of an 8 line block is not 0.
            // All other unknown byte values will be written as the camera will ignore them.
            int programableAddressLow = programableLow * 2;
            int programableAddressHigh = Math.Min(programableAddressLow + (programableHigh - programableLow) * 2, temp.Length);
            for (var i = programableAddressLow; i < programableAddressHigh; i++)
            {
                // Every fourth byte (i % 4 == 3) is dropped and must be zero, otherwise the file
                // is rejected. This keeps 3 of every 4 bytes, so 8 bytes give 6.
                if (i % 4 != 3)
                {
                    filteredImageStream.WriteByte(temp[i]);
                }
                else if (temp[i] != 0) // unknown byte needs to be 0
                {
                    return null;
                }
            }

            temp = filteredImageStream.ToArray();
            int programAddressEnd = temp.Length;

            // Trailing 0xFF bytes (erased flash) are trimmed first, then trailing zeros, so an
            // all-0xFF or all-zero image ends up empty.
            for (int i = temp.Length - 1; i >= 0; i--)
            {
                if (temp[i] != 0xFF)
                {
                    programAddressEnd = i + 1;
                    break;
                }
            }

            // normally the end of the intel hex file has lots of 0s at the end of the last 16-byte block
            // trim these out so we get 8 line block
            for (var i = programAddressEnd - 1; i >= 0; i--)
            {
                if (temp[i] != 0)
                {
                    programAddressEnd = i + 1;
                    break;
                }
            }

            // Truncates the stream already filled; ToArray then returns only the trimmed program.
            filteredImageStream.SetLength(programAddressEnd);
            temp = filteredImageStream.ToArray();
            return temp;
        }

        private HexRecord(System.Text.RegularExpressions.GroupCollection col, HexRecord previous4)
        {
            ByteCount = int.Parse(col["ByteCount"].Value, System.Globalization.NumberStyles.HexNumber);
            m_Address = int.Parse(col["Address"].Value, System.Globalization.NumberStyles.HexNumber);
            RecordType = int.Parse(col["RecordType"].Value, System.Globalization.NumberStyles.HexNumber);
            // A type 4 record is a base itself and does not chain to an earlier one.
            if (RecordType != 4)
            {
                this.m_Previous4 = previous4;
            }

            CheckSum = int.Parse(col["CheckSum"].Value, System.Globalization.NumberStyles.HexNumber);
            string data = col["Data"].Value;
            if ((data.Length & 1) != 0)
            {
                throw new ArgumentException("Data string must have even length");
            }

            Data = new byte[data.Length / 2];
            for (int i = 0; i < data.Length; i += 2)
            {
                Data[i / 2] = (byte)int.Parse(data.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
            }

            string hex = col["AllHex"].Value;
            int checksum = 0;
            // Sums every byte except the checksum. The two's complement of the sum's low byte must
            // equal the checksum: bytes summing to 0x1E4 give 0x1C.
            for (int i = 0; i < hex.Length - 2; i += 2)
            {
                checksum += (byte)int.Parse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
            }

            checksum = ~checksum; // negate
            checksum += 1;
            checksum &= 0xFF;
            if (checksum != CheckSum)
            {
                throw new ArgumentException("Bad Checksum");
            }
        }

        /// <summary>
        /// Static, so it is shared between calls. It is cleared at the start of each file, so a
        /// file without a type 4 record uses a base of zero.
        /// </summary>
        private static HexRecord s_LastType4 = null;

        private static HexRecord Create(string line)
        {
            try
            {
                System.Text.RegularExpressions.Match m = s_Matcher.Match(line);
                if (m.Success)
                {
                    var result = new HexRecord(m.Groups, s_LastType4);
                    if (result.RecordType == 4)
                    {
                        s_LastType4 = result;
                    }

                    return result;
                }
            }
            catch (Exception)
            {
                // invalid record, reported as null below
            }

            return null;
        }

        public int ByteCount;
        public int RecordType;
        public byte[] Data;
        public int CheckSum;

        public int Address
        {
            get
            {
                // A type 4 record's data is the upper 16 bits of the address: the data 0x00 0x01
                // gives 0x10000.
                if (RecordType == 4)
                {
                    int result = 0;
                    for (int i = 0; i < this.ByteCount; i++)
                    {
                        result |= (int)(((int)this.Data[i]) << ((8 * (this.ByteCount - 1 - i))));
                    }

                    result <<= 16;
                    return result;
                }

                if (this.m_Previous4 != null)
                {
                    return this.m_Previous4.Address + this.m_Address;
                }

                return this.m_Address;
            }
        }
    }
}
