/*
 * Byte-packed legacy defect header where Pack = 1 removes padding, giving 22 bytes: a UInt16 of
 * flags, three Int32 counts and four UInt16 coordinates.
 */
using System;
using System.Runtime.InteropServices;

namespace TubeContracts.Inspection
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Obsolete]
    struct DefectHeaderV1
    {
        public UInt16 DefectFlags;	//flags..
        public Int32 NumberOfDefectPixels;
        public Int32 NumberOfRLEBlocks;
        public Int32 NumberOfWrittenPixels;
        public UInt16 x1;
        public UInt16 y1;
        public UInt16 x2;
        public UInt16 y2;
    }
}
