using System;
using System.Collections.Generic;

using AuxiliaryFunctions;

using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;

namespace TubeRecorder
{
    public class DefectStreamInfo : IDefectStreamInfo
    {
        /// <summary>All defect areas.</summary>
        internal DefectAreaList DefectAreaList = new DefectAreaList();

        /// <summary>
        /// Started at the blob count by the writer and released once per blob.
        /// </summary>
        public CountDownEvent CompletelyWritten;

        public bool HasLargeDefect;

        public ByteRingBuffer m_DataBuffer;

        public List<long> BlobHeaderOffsets = new List<long>();

        public DefectMask m_DefectiveImages;

        public DefectPixelCounts m_DefectivePixelsPerImage;

        /// <summary>Used to provide an empty valid object instance.</summary>
        public static readonly DefectStreamInfo Empty = new DefectStreamInfo(-1, 0, null)
                                                        {
                                                            DefectAreas = new List<DefectArea>(),
                                                            m_DefectivePixelsPerImage = DefectPixelCounts.Empty
                                                        };

        public DefectStreamInfo(long startPos, int eventCounter, ByteRingBuffer dataBuffer)
        {
            StartPos = startPos;
            CompletelyWritten = new CountDownEvent(eventCounter);

            m_DataBuffer = dataBuffer;
        }

        /// <summary>Number of defects written into the defect stream.</summary>
        public int WrittenBlobs { get; set; }

        /// <summary>Number of defects that could not be written into the defect stream does to buffer overflow.</summary>
        public int IgnoredBlobs { get; set; }

        /// <summary>Position of the first defect in the defect stream.</summary>
        public long StartPos { get; set; }
        
        /// <summary>Size of the defect stream.</summary>
        public long Size { get; set; }

        /// <summary>Rectangles that surround the found defect areas.</summary>
        public List<DefectArea> DefectAreas { get; set; }

        /// <summary>Used to resolve the blob header offset to the actual defect stream.</summary>
        public IByteRingBuffer DataBuffer
        {
            get { return m_DataBuffer; }
        }

        public DefectMask DefectiveImages
        {
            get { return m_DefectiveImages; }
        }

        public DefectPixelCounts DefectivePixelsPerImage
        {
            get { return m_DefectivePixelsPerImage; }
        }

        /// <summary>Extract all defective pixels of type <see cref="nqDefectBlobFlags.nqDefectBlobFlag"/>.</summary>
        /// <returns>All defective pixels.</returns>
        public IEnumerable<(System.Drawing.Point imagePoint, nqDefectBlobFlags defectFlags)> GetDefectivePixels()
        {
            // Lazy: it reads the ring buffer while enumerating, so results hold only while the
            // blob data has not been reused. Pixels are laid out row by row in a width of x2 - x1,
            // starting at (x1, y1).
            foreach (var blob in GetBlobs())
            {
                int objectWidth = blob.header.x2 - blob.header.x1;
                int row = blob.header.y1;
                int column = 0;
                IntPtr headers = blob.rle.FirstPtr;
                nint maxHeaders = (nint)(headers.ToInt64() + blob.rle.FirstSize);
                // A second segment exists only when the RLE data wraps around the end of the ring
                // buffer.
                nint secondHeaders = blob.rle.SecondSize == 0 ? IntPtr.Zero : blob.rle.SecondPtr;

                // Process all runlength blocks
                for (int currentBlock = 0; currentBlock < blob.header.NumberOfRLEBlocks; currentBlock++)
                {
                    int numZeros;
                    int nonZeros;
                    if (secondHeaders == IntPtr.Zero)
                    {
                        // Each block is a run of background pixels followed by a run of defect
                        // pixels.
                        numZeros = DecodeVarInt(ref headers);
                        nonZeros = DecodeVarInt(ref headers);
                    }
                    else
                    {
                        numZeros = DecodeVarInt(ref headers, ref maxHeaders, ref secondHeaders);
                        nonZeros = DecodeVarInt(ref headers, ref maxHeaders, ref secondHeaders);
                    }

                    // ascertain and calc the number of zeros and how many columsn and rows
                    // these zeros contain if we count them as "normal" pixels.
                    column += numZeros;
                    // Skipped pixels may span rows. With width 10 and column 0, 23 zeros move two
                    // rows down to column 3.
                    if (column >= objectWidth)
                    {
                        int numberOfRows = column / objectWidth;
                        int restColumns = column % objectWidth;

                        row += numberOfRows;
                        column = restColumns;
                    }

                    for (int pixCount = 0; pixCount < nonZeros; pixCount++)
                    {
                        // A defect run may continue on the next row.
                        if (column >= objectWidth)
                        {
                            column = 0;
                            row++;
                        }

                        var point = new System.Drawing.Point(column + blob.header.x1, row);
                        yield return (point, blob.header.DefectFlags);
                        column++;
                    }
                }
            }
        }

        /// <summary>Read all blob headers.</summary>
        /// <returns>All blobs.</returns>
        private IEnumerable<(DefectHeaderV3 header, IRingBufferBlockPtrs rle)> GetBlobs()
        {
            foreach (long blobOffset in BlobHeaderOffsets)
            {
                // As soon as the RollMap gets destroyed the data in the ringbuffer can be reused and hence
                // the blob offsets and their pointers are invalid.
                DefectHeaderV3 header = m_DataBuffer.Read<DefectHeaderV3>(blobOffset);
                // Wraps around the ring. Size 1000, offset 990 and RLEOffset 20 give position 10.
                long rlePos = (blobOffset + header.RLEOffset) % m_DataBuffer.Size;
                // Blobs whose RLE blocks are no longer allocated are skipped without notice.
                if (m_DataBuffer.AllocatedBlocks(rlePos, header.RLESize) is IRingBufferBlockPtrs blob)
                {
                    yield return (header, blob);
                }
            }
        }

        // matching DecodeVarInt64 in TubeSystem/Inspection/DefectComponent. These numbers must be handled as NYQ_DWORD (uint32)!! (change includes EncodeVarInt++!)
        // Length prefixed Protobuf encoder/decoder. See https://developers.google.com/protocol-buffers/docs/encoding
        internal static unsafe int DecodeVarInt(ref nint dataPtr)
        {
            // Seven bits per byte, lowest group first: 0xAC 0x02 gives 0x2C | 2 << 7 = 300. It
            // reads until a byte without the top bit, with no bounds check.
            int value = 0;
            int shift = 0;
            byte* data = (byte*)dataPtr;
            byte b;
            // If the most significant bit (MSB) is 1, this indicates that there are more bytes to be read, 
            // and the integer is not fully encoded in the current byte.
            while (((b = *data++) & 0x80) != 0)
            {
                value |= (b & 0x7f) << shift;
                shift += 7;
            }

            // Leaves the pointer after the last byte, so the next call continues there.
            dataPtr = (IntPtr)data;
            value |= b << shift;

            return value;
        }

        internal static unsafe int DecodeVarInt(ref nint dataPtr, ref nint maxDataPtr, ref nint data2Ptr)
        {
            int value = 0;
            int shift = 0;

            // maxDataPtr is zero once the switch to the second segment has happened. This handles
            // a value that starts exactly at the segment end.
            if (maxDataPtr != IntPtr.Zero && (nuint)dataPtr >= (nuint)maxDataPtr)
            {
                dataPtr = data2Ptr;
                maxDataPtr = IntPtr.Zero;
            }

            byte* data = (byte*)dataPtr;
            byte b;
            // If the most significant bit (MSB) is 1, this indicates that there are more bytes to be read, 
            // and the integer is not fully encoded in the current byte.
            while (((b = *data++) & 0x80) != 0)
            {
                value |= (b & 0x7f) << shift;
                shift += 7;
                // Checked after each continuation byte, so a value may be split across the wrap.
                if (maxDataPtr != IntPtr.Zero && (nuint)(nint)data >= (nuint)maxDataPtr)
                {
                    data = (byte*)data2Ptr;
                    maxDataPtr = IntPtr.Zero;
                }
            }

            dataPtr = (IntPtr)data;
            value |= b << shift;

            return value;
        }
    }
}
