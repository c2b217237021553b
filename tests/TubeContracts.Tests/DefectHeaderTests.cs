/*
 * Checks the defect header structs against raw byte layouts: a 44-byte V3 header read straight
 * from memory, a V3 header whose flags lack dbfHeaderNotV0 and so is read as V0, and a packed
 * 33-byte V2 header widened into V3. FromBytes pins an array and marshals it into the struct, so
 * the offsets written in each test must match the struct layout byte for byte.
 */
using System;
using System.Runtime.InteropServices;
using TubeContracts.Inspection;
using Xunit;

namespace TubeContracts.Tests
{
    public class DefectHeaderTests
    {
        private static T FromBytes<T>(byte[] bytes) where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // PtrToStructure copies the bytes into a new struct, so the pin can be released in
                // finally straight after.
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        [Fact]
        public void V3HeaderReadsTheStoredPack4Layout()
        {
            var bytes = new byte[44];
            // V3 layout with pack 4: flags at 0, counts at 4 and 12, four ushort corners at 16–22,
            // version and header size bytes at 24 and 25, bytes 26–27 unused, structured pixel
            // count at 28, the 64-bit lane mask at 32 and the image mask byte at 40.
            BitConverter.GetBytes((int)(nqDefectBlobFlags.dbfHeaderNotV0 | nqDefectBlobFlags.dbfSplash)).CopyTo(bytes, 0);
            BitConverter.GetBytes(10).CopyTo(bytes, 4);        // NumberOfDefectPixels
            BitConverter.GetBytes(16).CopyTo(bytes, 12);       // SizeOfRLEBlocks
            BitConverter.GetBytes((ushort)5).CopyTo(bytes, 16);  // x1
            BitConverter.GetBytes((ushort)7).CopyTo(bytes, 18);  // y1
            BitConverter.GetBytes((ushort)15).CopyTo(bytes, 20); // x2
            BitConverter.GetBytes((ushort)27).CopyTo(bytes, 22); // y2
            bytes[24] = 3;                                       // version
            bytes[25] = 44;                                      // header size
            BitConverter.GetBytes(4).CopyTo(bytes, 28);          // structured pixels
            // 0x1_0000_0002 has bits 1 and 32 set.
            BitConverter.GetBytes(0x1_0000_0002UL).CopyTo(bytes, 32); // lanes 1 and 32
            bytes[40] = 0b0101;                                  // images 0 and 2

            var header = FromBytes<DefectHeaderV3>(bytes);

            Assert.Equal(44, Marshal.SizeOf<DefectHeaderV3>());
            Assert.Equal(3, header.Version);
            Assert.Equal(System.Drawing.Rectangle.FromLTRB(5, 7, 15, 27), header.Rect);
            // The unstructured count is the total of 10 minus the 4 structured pixels at offset
            // 28.
            Assert.Equal(6, header.NumberOfDefectPixelsUnstructured);
            // 90 bytes: the 44-byte header, the 16 bytes of SizeOfRLEBlocks and 30 bytes of pixel
            // data.
            Assert.Equal(44 + 16 + 30, header.RecordSize);
            Assert.Equal(new[] { 1, 32 }, header.LaneMask.SetLanes);
            // Image mask 0b0101 marks images 0 and 2, and every set lane pairs with every set
            // image, so lane 32 is set in image 2 but not in image 1.
            Assert.True(header.LaneImageMask.IsSet(32, 2));
            Assert.False(header.LaneImageMask.IsSet(32, 1));
        }

        [Fact]
        public void V0HeaderRemapsOldFlagsAndUsesV1Sizes()
        {
            // Without dbfHeaderNotV0 the header is read as V0: the old flag bits are remapped,
            // Version reads 0 although 9 was stored, and the sizes follow V1.
            var header = new DefectHeaderV3
            {
                DefectFlags = (nqDefectBlobFlags)(int)(nqDefectBlobFlagsOld.dbfBlobDefectTypeSecondary | nqDefectBlobFlagsOld.dbfInForeground | nqDefectBlobFlagsOld.dbfHasPosition),
                NumberOfRLEBlocks = 3,
                SizeOfRLEBlocks = 5,
                Version = 9,
            };

            // The three old flags come back as dbfBlobDefectTypeSecondary plus dbfStructure; no
            // other new flag is set.
            Assert.Equal(nqDefectBlobFlags.dbfBlobDefectTypeSecondary | nqDefectBlobFlags.dbfStructure, header.DefectFlags);
            Assert.Equal(0, header.Version);
            Assert.Equal(22, header.HeaderSize);
            // From the asserts: 3 RLE blocks take 12 bytes (4 each), and in V0 SizeOfRLEBlocks 5
            // counts written pixels, 15 bytes at 3 each.
            Assert.Equal(12, header.RLESize);
            Assert.Equal(15, header.PixelSize);
            Assert.Equal(5, header.NumberOfWrittenPixels);
        }

        [Fact]
        public void V2HeaderIsPackedAndWidensIntoV3()
        {
            // V2 is packed: ushort flags at 0, pixel count at 2, version and header size at 22 and
            // 23, a 32-bit lane mask at 28 and the image mask byte at 32.
            var bytes = new byte[33];
            BitConverter.GetBytes((ushort)nqDefectBlobFlags.dbfHeaderNotV0).CopyTo(bytes, 0);
            BitConverter.GetBytes(8).CopyTo(bytes, 2);  // NumberOfDefectPixels
            bytes[22] = 2;                              // version
            bytes[23] = 33;                             // header size
            // 0x8000_0001 has bits 0 and 31 set.
            BitConverter.GetBytes(0x8000_0001u).CopyTo(bytes, 28); // lanes 0 and 31
            bytes[32] = 0b10;                           // image 1
#pragma warning disable 612
            // Warning 612 is the obsolete-member warning for the V2 type; widening keeps V2's
            // version and header size, and its 32-bit lane mask fills the first 32 lanes.
            var v2 = FromBytes<DefectHeaderV2>(bytes);
            var v3 = new DefectHeaderV3(v2);
#pragma warning restore 612

            Assert.Equal(8, v3.NumberOfDefectPixels);
            Assert.Equal(2, v3.Version);
            Assert.Equal(33, v3.HeaderSize);
            Assert.Equal(new[] { 0, 31 }, v3.LaneMask.SetLanes);
            Assert.True(v3.LaneImageMask.IsSet(31, 1));
        }
    }
}
