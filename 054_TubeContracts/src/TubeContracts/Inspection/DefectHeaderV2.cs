/*
 * Byte-packed defect header with no padding, so field offsets are fixed; the fields up to
 * NumberOfDefectPixelsStructured take 28 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace TubeContracts.Inspection
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Obsolete]
    public struct DefectHeaderV2
    {
        public UInt16 m_DefectFlags;
        public Int32 NumberOfDefectPixels;
        public Int32 NumberOfRLEBlocks;
        public Int32 SizeOfRLEBlocks;
        public UInt16 x1;
        public UInt16 y1;
        public UInt16 x2;
        public UInt16 y2;
        public byte m_Version;
        public byte m_HeaderSize;
        public Int32 NumberOfDefectPixelsStructured;
        //V2.2 additional fields
        public uint LaneMask;
        public byte ImageMask;
    }
}
