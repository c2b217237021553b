using System;
using System.Runtime.InteropServices;

using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace TubeRecorder.DefectFile
{
    /// <summary>
    /// File version 21:
    /// Based on TubeScan version tagged 2.7 which is what we've been using for last 2 years or so
    /// Lane different from ABW
    /// 
    /// File version 22:
    ///  Header size included now
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DefectFileHeaderStruct
    {
        /// <summary>
        /// Written first so a reader can tell how many header bytes to consume, even when the
        /// writer's header is larger than its own.
        /// </summary>
        public Int32    FileHeaderSize;                 // sizeof(FileHeaderStruct)
        /// <summary>
        /// Readers should check this before trusting any later field, since the layout differs
        /// between file versions.
        /// </summary>
        public UInt32   FileVersion;                    // 23
        public Int32    EntryInfoSize;                  // sizeof(DefectAreaStruct)
        public Int32    LaneInfoSize;                   // sizeof(LaneInfoStruct)
        public UInt32   ActiveLanes;                    // Number active counter's this recording            
        public UInt32   ReferenceEntryWidth;            // Reference entry width
        public UInt32   ReferenceEntryHeight;           // Reference entry height
        public UInt32   ReferenceEntryMaxColumns;       // Reference entry max columns
        public UInt32   ReferenceEntryMaxRows;          // Reference entry max rows
        public Int32    ReferenceInfoSize;              // sizeof(ReferenceEntryStruct)
        public UInt32   MaxBlobSize;                    // Maximum size of a blob
        public UInt32   MaxReferenceSize;               // Maximum size of a reference entry
        /// <summary>
        /// UtcTicks are 100 ns units, so one second adds 10,000,000.
        /// </summary>
        public Int64    UtcTicks;                       // Utc ticks since 1/1/0001
        public Int64    FileSize;                       // File size
        /// <summary>
        /// Expected to equal ReferenceEntries plus DefectEntries.
        /// </summary>
        public UInt64   TotalEntries;                   // Total number of both defect and reference entries
        public UInt64   ReferenceEntries;               // Reference entries
        public UInt64   DefectEntries;                  // Defect entries
        public UInt32   MaxDefectAreaSize;              // Max defect area size
        public Int32    NotInspectedCount;              // Number of not inspected events
        public Int32    RepeatCount;                    // Number of repeats
        public Int32    Reserved0;                      // Reserved0. Flags indicating different configuration.
    }

    /// <summary>
    /// The member's value is fixed at 59; code that compares against it depends on that number.
    /// </summary>
    internal enum FileErrors
    {
        ERROR_UNEXP_NET_ERR = 59
    }

    /// <summary>
    /// Stored as a 16-bit value, so each entry kind must fit in a ushort.
    /// </summary>
    public enum nqDefectFileEntryType : ushort
    {
        /// <summary>
        /// Will be stored in the first 256 (nqFileVersion01Max) bytes of a DefectFile. Name is subject 
        /// to change. Reference entries in the file are not based on time.
        /// </summary>
        dfeReference = 1,
        /// <summary>
        /// A defect outside the reference entry area.
        /// </summary>
        dfeDefect
    };

    /// <summary>
    /// Pack = 1 leaves no padding, so the field order and sizes fix the exact on-disk byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Obsolete]
    public struct DefectAreaHeaderV2
    {
        public UInt16 DefectType;                                                           // 2 bytes, an InspectionDefectType
        public UInt16 X;                                                                    // (X, Y) of top left corner of defect within one image
        public UInt16 Y;
        public UInt16 Width;
        public UInt16 Height;
        /// <summary>
        /// Lane mask for counted lanes. (One bit per lane/counter)
        /// </summary>
        public UInt32 LaneMask;                                                             // 4 bytes
        /// <summary>
        /// Inserting or reordering fields here moves every later byte offset and breaks files
        /// already written.
        /// </summary>
        public UInt32 SubDefectType;
        public VDPAddResult ValidationDefectType;
        public Int32 ID;
        public double MeasurementDifferenceMM;
        /// <summary>
        /// Identifies where in the image split the defect was detected. 
        /// It's a binary mask where each bit identifies one camera (1-8)
        /// </summary>
        public byte ImageMask; // Bit0 - Camera1, bit1 - Camera2, bit2 - Camera3, ... bit7 - Camera8
    }

    /// <summary>
    /// Pack = 4 aligns each field on four bytes, so this V1 layout differs from V2 in both field
    /// widths and packing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Obsolete]
    internal struct DefectAreaHeaderV1
    {
        public Int32 X; // Sample index of first sample
        public Int32 Y;
        public Int32 Width;
        public Int32 Height;
    }
}
