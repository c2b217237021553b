/*
 * Finds one defect record in a buffer of variable-length records and reads its bounding box,
 * counts and sizes. Call SeekAndParseHeader first, since every property reads the header it
 * stores.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using TubeContracts.Inspection;

namespace TubeRecorder.DefectFile
{
    public class DefectFileEntryBlob
    {
        private DefectFileEntryData entryData;
        private DefectHeaderV3 m_Header;

        public nqDefectBlobFlags DefectFlags => m_Header.DefectFlags;

        public ushort Left => m_Header.x1;

        public ushort Top => m_Header.y1;

        /// <summary>
        /// Both edges are inclusive, so x1 = 10 and x2 = 12 give a width of 3.
        /// </summary>
        public int Width => (m_Header.x2 - m_Header.x1) + 1;

        public int Height => (m_Header.y2 - m_Header.y1) + 1;

        public Rectangle Rect => new Rectangle(Left, Top, Width, Height);

        public int NumberOfDefectPixels => m_Header.NumberOfDefectPixels;

        public int NumberOfRleBlocks => m_Header.NumberOfRLEBlocks;

        public int HeaderSize => m_Header.HeaderSize;

        public int RLESize => m_Header.RLESize;

        public int Version => m_Header.Version;

        public int VisualDataOffset { get; private set; }

        public DefectFileEntryBlob(DefectFileEntryData aDefectFileEntryData)
        {
            entryData = aDefectFileEntryData;
        }

        public unsafe void SeekAndParseHeader(uint aIndex, int defectEntryVersion)
        {
            byte* pBuffer = (byte*)(void*)entryData.BlobsData.Ptr;
            byte* pos = pBuffer;
            DefectHeaderV3 header = ReadHeader(defectEntryVersion, pos);
            // Records differ in length, so reaching index n takes n RecordSize steps from the
            // start. Index 0 reads only the first header.
            for (uint i = 0; i < aIndex; ++i)
            {
                pos += header.RecordSize;
                header = ReadHeader(defectEntryVersion, pos);
            }
            m_Header = header;
            // This is the offset of the byte after this record's header. A record at 200 with a
            // 32-byte header gives 232.
            this.VisualDataOffset = (int)(pos - pBuffer) + header.HeaderSize;
        }

        private unsafe static DefectHeaderV3 ReadHeader(int defectEntryVersion, byte* pos)
        {
            DefectHeaderV3 header;
            // Versions below 4 use the older layout, which is converted so callers see one header
            // type.
            if (defectEntryVersion < 4)
            {
                header = new DefectHeaderV3(Marshal.PtrToStructure<DefectHeaderV2>((IntPtr)pos));
            }
            else
            {
                header = Marshal.PtrToStructure<DefectHeaderV3>((IntPtr)pos);
            }
            return header;
        }
    }
}
