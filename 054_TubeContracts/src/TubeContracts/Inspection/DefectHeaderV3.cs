/*
 * Describes one defect record with a fixed memory layout: a header, then an area of RLE blocks,
 * then 3 bytes for each pixel. It converts a version 2 header and derives the record's sizes and
 * offsets from its fields. A header counts as version 0 when `dbfHeaderNotV0` is clear in the
 * stored flags. For such a header, `Version`, `DefectFlags` and the size properties fall back to
 * older rules, so readers should use these properties rather than the raw fields.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TubeContracts.Inspection
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DefectHeaderV3
    {
        public const int VERSION = 3;

        private nqDefectBlobFlags m_DefectFlags;
        public int NumberOfDefectPixels;
        public int NumberOfRLEBlocks;
        public int SizeOfRLEBlocks;
        public UInt16 x1;
        public UInt16 y1;
        public UInt16 x2;
        public UInt16 y2;
        private Byte m_Version;
        private Byte m_HeaderSize;
        public int NumberOfDefectPixelsStructured;
        public LaneType LaneMask;
        public byte ImageMask;

        /// <summary>
        /// Copies every field one to one, casting the flags, the lane mask and the image mask to
        /// this version's types, so `m_Version` and `m_HeaderSize` keep the source's values.
        /// </summary>
        [Obsolete]
        public DefectHeaderV3(DefectHeaderV2 v2)
        {
            m_DefectFlags = (nqDefectBlobFlags) v2.m_DefectFlags;
            NumberOfDefectPixels = v2.NumberOfDefectPixels;
            NumberOfRLEBlocks = v2.NumberOfRLEBlocks;
            SizeOfRLEBlocks = v2.SizeOfRLEBlocks;
            x1 = v2.x1;
            y1 = v2.y1;
            x2 = v2.x2;
            y2 = v2.y2;
            m_Version = v2.m_Version;
            m_HeaderSize = v2.m_HeaderSize;
            NumberOfDefectPixelsStructured = v2.NumberOfDefectPixelsStructured;
            LaneMask = (LaneType)v2.LaneMask;
            ImageMask = v2.ImageMask;
        }

        /// <summary>
        /// `FromLTRB` treats x2 and y2 as right and bottom, so x1=10 and x2=30 give a width of 20.
        /// </summary>
        public Rectangle Rect => Rectangle.FromLTRB(x1, y1, x2, y2);

        /// <summary>
        /// Pairs the lane mask with `ImageMask` cast to `ImageType`, so lane and image are read as
        /// one combined mask.
        /// </summary>
        public LaneImageMask LaneImageMask => new LaneImageMask(LaneMask, (ImageType) ImageMask);

        public nqDefectBlobFlags DefectFlags
        {
            get
            {
                // A set `dbfHeaderNotV0` bit means the flags are already in the current layout and
                // are returned as stored.
                if ((m_DefectFlags & nqDefectBlobFlags.dbfHeaderNotV0) != 0)
                {
                    return m_DefectFlags;
                }
                else
                {
                    // conversion of old v0 flags ~ very ugly bit operations
                    nqDefectBlobFlagsOld m_OldFlags = (nqDefectBlobFlagsOld) (ushort) (int) m_DefectFlags;
                    // Only the low 16 bits are kept, and only bits 3 to 7 survive. Bits 5 to 7
                    // move down to bits 0 to 2, and bits 3 and 4 move up to bits 12 and 13. For
                    // example, an old value of 0x28 gives 0x1001.
                    return (nqDefectBlobFlags) ( (((ushort) m_OldFlags) & 224) >> 5 | (((ushort) m_OldFlags) & 24) << 9 );
                }
            }
            set { m_DefectFlags = value; }
        }

        public int NumberOfDefectPixelsUnstructured
        {
            get
            {
                // Reads through `DefectFlags`, so version 0 flags are converted before the splash
                // test. Without that flag the result is 0, whatever the structured count is.
                if ((DefectFlags & nqDefectBlobFlags.dbfSplash) != 0)
                {
                    return NumberOfDefectPixels - NumberOfDefectPixelsStructured; // unstructured = all defect pixel (structured or unstructured) minus structured
                }
                return 0;
            }
        }

        public int HeaderSize
        {
            // Version 0 records take the size of `DefectHeaderV1` as their header size. The setter
            // truncates to a byte, so values above 255 wrap.
            get { return Version == 0 ? Marshal.SizeOf<DefectHeaderV1>() : m_HeaderSize; }
            set { m_HeaderSize = (byte) value; }
        }

        public int RLESize
        {
            // In version 0 records each RLE block takes 4 bytes. Later versions store the byte
            // size directly.
            get { return Version == 0 ? NumberOfRLEBlocks * 4 : SizeOfRLEBlocks; }
            set { SizeOfRLEBlocks = value; }
        }

        /// <summary>
        /// Each pixel takes 3 bytes. Version 0 keeps the pixel count in `SizeOfRLEBlocks`, which
        /// `NumberOfWrittenPixels` mirrors.
        /// </summary>
        public int PixelSize => Version == 0 ? SizeOfRLEBlocks * 3 : NumberOfDefectPixels * 3;

        /// <summary>
        /// A header of 40 bytes, 16 RLE bytes and 10 pixels give 40+16+30 = 86 bytes.
        /// </summary>
        public int RecordSize => HeaderSize + RLESize + PixelSize;

        public int PixelOffset => HeaderSize + RLESize;

        public int RLEOffset => HeaderSize;

        public int NumberOfWrittenPixels => Version == 0 ? SizeOfRLEBlocks : NumberOfDefectPixels;



        public byte Version
        {
            // Returns 0 whenever the flag is clear, even if `m_Version` holds another value.
            get => (m_DefectFlags & nqDefectBlobFlags.dbfHeaderNotV0) != 0 ? m_Version : (Byte) 0; 
            set => m_Version = value;
        }


    }
}
