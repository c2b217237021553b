/*
 * Holds one entry of a defect file and converts it to and from disk: a main header, then either
 * per-lane headers or a reference header, then blob or image data, defect areas and serialized
 * defect masks. On the write side, SetDefectData or SetReferenceData fills m_entryHeader and
 * computes CurrentEntrySize, and WriteDefectHeaderAndData or WriteReferenceHeaderAndData then
 * writes headers and payload to a KernelFile. On the read side, ReadHeader seeks to an entry,
 * ReadDefectData or ReadReferenceData consumes its payload, and SkipData jumps to the next entry.
 * The Parse methods turn raw header bytes of the older layouts (version 3 and below) and of the
 * current one into MainEntryV2. Dimensions parsed from a reference entry persist in the Associated
 * properties and are used when later defect entries decode their defect areas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Infrastructure;
using TubeInterop;
using AuxiliaryFunctions;
using Native;

namespace TubeRecorder.DefectFile
{
    public partial class DefectFileEntryData
    {
        private readonly static JalbeNix.ServiceRegistry.ILaneService m_LaneService= JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Lane] as JalbeNix.ServiceRegistry.ILaneService;
        /// <summary>
        /// Size of the header of reference entry.
        /// </summary>
        public readonly static int REFERENCE_ENTRY_HEADER_SIZE = Marshal.SizeOf<ReferenceEntryV1>();
        /// <summary>
        /// Size of the header of defect entry.
        /// </summary>
        public readonly static int SINGLE_LANE_ENTRY_HEADER_SIZE = Marshal.SizeOf<LaneEntryV2>();
        /// <summary>
        /// Size of the header of defect or reference entry.
        /// </summary>
        public readonly static int ENTRY_HEADER_SIZE = Marshal.SizeOf<MainEntryV2>();

        /// <summary>
        /// Size of the version header.
        /// </summary>
        public readonly static int VERSION_HEADER_SIZE = Marshal.SizeOf<MainEntryVersionHeader>();

        /// <summary>
        /// Used in place of the stored headerSize whenever Version is 0, both in the HeaderSize
        /// property and in ParseVersionInfo.
        /// </summary>
        public const int VERSION_0_HEADER_SIZE = 94;

        /// <summary>
        /// Current version of the header.
        /// </summary>
        public const ushort CURRENT_HEADER_VERSION = 4;

        /// <summary>
        /// Largest of the main header, 64 lane headers (one per bit of a 64-lane mask) and the
        /// reference header, so a buffer of this size can hold whichever of these header blocks an
        /// entry carries.
        /// </summary>
        private static readonly int REQUIRED_HEADER_BUFFER_SIZE = Math.Max(ENTRY_HEADER_SIZE, Math.Max(64 * SINGLE_LANE_ENTRY_HEADER_SIZE, REFERENCE_ENTRY_HEADER_SIZE));

        /// <summary>
        /// Represents main header of file entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        struct MainEntryV2
        {
            /// <summary>
            /// Initializes v2 from v1.
            /// </summary>
            /// <param name="v1">Version 1 item.</param>
            [Obsolete]
            public MainEntryV2(MainEntryV1 v1)
            {
                // The V1 layout stores lane masks as 4-byte uint values, so the converted header
                // records LaneTypeSize 4 whatever the version header held, while the uint masks
                // are widened into LaneType below.
                m_VersionHeader = v1.m_VersionHeader;
                m_VersionHeader.LaneTypeSize = MainEntryV1.LaneTypeSize;
                m_InspectionDefectType = v1.m_InspectionDefectType;
                NumberOfStoredDefectAreas = v1.NumberOfStoredDefectAreas;
                SizeOfStoredDefectAreas = v1.SizeOfStoredDefectAreas;
                defectiveLanes = (LaneType)v1.defectiveLanes;
                ReferenceEntryNumber = v1.ReferenceEntryNumber;
                RegX = v1.RegX;
                RegY = v1.RegY;
                TotalNumberOfBlobs = v1.TotalNumberOfBlobs;
                NumberOfStoredBlobs = v1.NumberOfStoredBlobs;
                SizeOfStoredBlobsData = v1.SizeOfStoredBlobsData;
                RegQuality = v1.RegQuality;
                MediumDefectiveLaneMask = (LaneType)v1.MediumDefectiveLaneMask;
                LargeDefectiveLaneMask = (LaneType)v1.LargeDefectiveLaneMask;
            }

            /// <summary>
            /// Version-independent prefix shared with MainEntryV1; the properties below forward to
            /// it so both layouts expose the same entry number, type, size, line, repeat and
            /// version fields. Field order in these sequential structs is the on-disk order, so
            /// adding, removing or reordering fields changes the file format.
            /// </summary>
            private MainEntryVersionHeader m_VersionHeader;
            /// <summary>
            /// First part of the main header.
            /// </summary>
            public ulong CurrentEntryNumber
            {
                get { return m_VersionHeader.CurrentEntryNumber; }
                set { m_VersionHeader.CurrentEntryNumber = value; }
            }

            public nqDefectFileEntryType CurrentEntryType
            {
                get { return m_VersionHeader.CurrentEntryType; }
                set { m_VersionHeader.CurrentEntryType = value; }
            }

            public long CurrentEntrySize
            {
                get { return m_VersionHeader.CurrentEntrySize; }
                set { m_VersionHeader.CurrentEntrySize = value; }
            }

            public ulong CurrentProcessedLine
            {
                get { return m_VersionHeader.CurrentProcessedLine; }
                set { m_VersionHeader.CurrentProcessedLine = value; }
            }

            public ulong CurrentRepeatNumber
            {
                get { return m_VersionHeader.CurrentRepeatNumber; }
                set { m_VersionHeader.CurrentRepeatNumber = value; }
            }

            public ushort Version
            {
                get { return m_VersionHeader.Version; }
                set { m_VersionHeader.Version = value; }
            }

            private ushort m_InspectionDefectType; // 2 bytes in the file

            short headerSize
            {
                get { return m_VersionHeader.headerSize; }
                set { m_VersionHeader.headerSize = value; }
            }

            public short LaneTypeSize
            {
                get { return m_VersionHeader.LaneTypeSize; }
                set { m_VersionHeader.LaneTypeSize = value; }
            }

            public int NumberOfStoredDefectAreas;
            public int SizeOfStoredDefectAreas;
            /// <summary>
            /// Upper 16 bits of RegX hold the reference columns in use and the lower 16 bits the
            /// reference width; reference entries use RegX and RegY this way instead of as
            /// positions. Example: columns 3 and width 1024 give RegX = 3&lt;&lt;16 | 1024 =
            /// 197632. The getter uses an arithmetic shift, so an upper half of 0x8000 or more
            /// reads back negative.
            /// </summary>
            public int ReferenceColumnsInUse
            {
                get
                {
                    return RegX >> 16;
                }
                set
                {
                    RegX = (RegX & 0x00FFFF) | (value << 16);
                }
            }
            /// <summary>
            /// The setter keeps the upper half and replaces the lower 16 bits, so the width is
            /// truncated to 0..65535; the getter masks out the columns.
            /// </summary>
            public int ReferenceWidth
            {
                get
                {
                    return RegX & 0x00FFFF;
                }
                set
                {
                    RegX = (RegX & unchecked((int)0xFFFF0000)) | (value & 0x00FFFF);
                }
            }
            /// <summary>
            /// Same packing as the column and width pair, but in RegY: rows in use in the upper 16
            /// bits, height in the lower 16 bits.
            /// </summary>
            public int ReferenceRowsInUse
            {
                get
                {
                    return RegY >> 16;
                }
                set
                {
                    RegY = (RegY & 0x00FFFF) | (value << 16);
                }
            }

            public int ReferenceHeight
            {
                get
                {
                    return RegY & 0x00FFFF;
                }
                set
                {
                    RegY = (RegY & unchecked((int)0xFFFF0000)) | (value & 0x00FFFF);
                }
            }

            /// <summary>
            /// Raw lane mask as stored; for version 0 headers it sits one bit higher than the lane
            /// numbering, which the DefectiveLanes property corrects.
            /// </summary>
            LaneType defectiveLanes;

            public uint ReferenceEntryNumber;
            public int RegX;
            public int RegY;
            public uint TotalNumberOfBlobs;
            public uint NumberOfStoredBlobs;
            public int SizeOfStoredBlobsData;
            public double RegQuality;
            /// <summary>
            /// Signifies that current entry is reference.
            /// </summary>
            /// <remarks>
            ///CurrentEntryNumber must indicate the current entry number of reference, always none-zero combined with Lane none-zero.
            /// </remarks>
            public bool IsReference
            {
                // Uses the raw field, not the version-adjusted DefectiveLanes: an entry whose
                // reference number equals its own number and which has no defective lanes counts
                // as a reference, which is exactly how SetReferenceData builds one.
                get
                {
                    return ReferenceEntryNumber == CurrentEntryNumber && defectiveLanes.IsEmpty;
                }
            }
            /// <summary>
            /// Counts set bits of the adjusted lane mask; this is also the number of lane headers
            /// that TotalMainHeaderSize and ParseLanesHeader expect for a non-reference entry.
            /// </summary>
            public int NumberOfDefectiveLanes
            {
                get
                {
                    return DefectiveLanes.SetLanes.Count();
                }
            }

            /// <summary>
            /// Version 0 files store lane masks shifted up by one bit; shifting right by one maps
            /// them to lane numbers from 0. Example: stored 0b110 reads as 0b11, lanes 0 and 1.
            /// Later versions return the mask unchanged, and the setter stores the value as given.
            /// </summary>
            public LaneType DefectiveLanes
            {
                get
                {
                    if (Version == 0)
                    {
                        return (LaneType)((ulong)defectiveLanes >> 1);
                    }
                    return defectiveLanes;

                }
                set
                {
                    defectiveLanes = value;
                }
            }

            public LaneType MediumDefectiveLaneMask;
            public LaneType LargeDefectiveLaneMask;

            /// <summary>
            /// For versions 0 and 1 the stored value is ignored and the type is derived from the
            /// entry type: a dfeDefect entry reports InspectionDefect, anything else NoDefect. From
            /// version 2 the stored 2-byte value is cast to the enum.
            /// </summary>
            public InspectionDefectType InspectionDefectType
            {
                get
                {
                    if (Version < 2)
                    {
                        if (CurrentEntryType == nqDefectFileEntryType.dfeDefect)
                        {
                            return InspectionDefectType.InspectionDefect;
                        }
                        else
                        {
                            return InspectionDefectType.NoDefect;
                        }
                    }

                    return (InspectionDefectType)m_InspectionDefectType;
                }
                set
                {
                    m_InspectionDefectType = (ushort)value;
                }
            }

            /// <summary>
            /// Version 0 headers report the fixed VERSION_0_HEADER_SIZE; later versions report the
            /// stored headerSize. The setter narrows the value to short.
            /// </summary>
            public int HeaderSize
            {
                get
                {
                    if (Version == 0)
                    {
                        return VERSION_0_HEADER_SIZE;
                    }
                    return headerSize;
                }
                set
                {
                    headerSize = (short)value;
                }
            }
        }

        /// <summary>
        /// Per-lane header of 8 bytes used for version 1 and later: one bit per defective image of
        /// the lane, and the lane number. SetDefectData fills these and ParseLanesHeader reads them
        /// back, packed one after another in m_laneHeaders.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct LaneEntryV2
        {
            public uint DefectiveImageMask;
            public int LaneIndex;
            /// <summary>
            /// Converts a version 0 lane header without reading any of its fields: the image mask
            /// becomes 1, so only image 0 counts as defective, and LaneIndex is left for
            /// ParseLanesHeader to assign.
            /// </summary>
            public void Assign(LaneEntryV1 other)
            {
                DefectiveImageMask = 1;
            }
        }

        /// <summary>
        /// Version 0 lane header of six 4-byte fields, 24 bytes; only its size is used, for
        /// stepping over records in ParseLanesHeader and in LaneInfoSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct LaneEntryV1
        {
            public int Reserved1;
            public uint Reserved2;
            public uint Reserved3;
            public uint Reserved4;
            public uint Reserved5;
            public uint Reserved6;
        }

        /// <summary>
        /// Represents main header of file entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [Obsolete]
        struct MainEntryV1
        {
            /// <summary>
            /// Header layout for versions up to 3, read by ParseMainHeader and converted through
            /// the MainEntryV2 constructor; its lane masks are 4-byte uint values, hence the
            /// LaneTypeSize constant of 4.
            /// </summary>
            internal MainEntryVersionHeader m_VersionHeader;
            internal ushort m_InspectionDefectType; // 2 bytes in the file

            public int NumberOfStoredDefectAreas;
            public int SizeOfStoredDefectAreas;
            internal uint defectiveLanes;

            public uint ReferenceEntryNumber;
            public int RegX;
            public int RegY;
            public uint TotalNumberOfBlobs;
            public uint NumberOfStoredBlobs;
            public int SizeOfStoredBlobsData;
            public double RegQuality;
            public uint MediumDefectiveLaneMask;
            public uint LargeDefectiveLaneMask;
            public const int LaneTypeSize = 4;
        }

        /// <summary>
        /// Common prefix of every main header version; ParseVersionInfo reads only this part to
        /// obtain the version and header size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        struct MainEntryVersionHeader
        {
            /// <summary>
            /// First part of the main header.
            /// </summary>
            public ulong CurrentEntryNumber;
            public nqDefectFileEntryType CurrentEntryType;
            public long CurrentEntrySize;
            public ulong CurrentProcessedLine; // this could be different from CurrentInspectionPosition in case of processing time overflow
            public ulong CurrentRepeatNumber;
            public ushort Version;
            public short headerSize;
            public short LaneTypeSize;
        }

        /// <summary>
        /// Structure to hold defect file entry reference information.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct ReferenceEntryV1
        {
            /// <summary>
            /// Header that follows the main header of a reference entry: the used pixel count
            /// followed by 63 reserved ints, 256 bytes in total with 4-byte packing.
            /// </summary>
            public uint TotalNumberOfUsedPixels;
            public unsafe struct z { public fixed int FixedElementField[63]; }
            z reserved;
        }

        public int NumberOfDefectiveLanes
        {
            get
            {
                return m_entryHeader.NumberOfDefectiveLanes;
            }
        }

        /// <summary>
        /// Dimensions of the most recently parsed reference entry, set only in ParseMainHeader;
        /// they stay in place while following defect entries are read, and ReadDefectData uses the
        /// rows and columns to size the defect image buffer.
        /// </summary>
        public int AssociatedReferenceColumnsInUse { get; private set; }
        public int AssociatedReferenceRowsInUse { get; private set; }
        public int AssociatedReferenceWidth { get; private set; }
        public int AssociatedReferenceHeight { get; private set; }

        /// <summary>
        /// Current Entry Info
        /// </summary>
        public readonly DefectFileEntryLane CurrentLane;
        public readonly DefectFileEntryBlob CurrentBlob;
        private long m_EntryPosition = 0;
        private MainEntryV2 m_entryHeader;
        private ReferenceEntryV1 m_referenceHeader;

        /// <summary>
        /// Headers for current entry or repeat.
        /// </summary>
        internal LaneEntryV2[] m_laneHeaders = new LaneEntryV2[64];

        /// <summary>
        /// Number of blobs for current entry or repeat.
        /// </summary>
        public uint NumberOfStoredBlobs
        {
            get { return m_entryHeader.NumberOfStoredBlobs; }
            set { m_entryHeader.NumberOfStoredBlobs = value; }
        }
        
        /// <summary>
        /// True if current entry is a reference.
        /// </summary>
        public bool IsReference
        {
            get { return m_entryHeader.IsReference; }
        }

        /// <summary>
        /// Current entry number.
        /// </summary>
        public ulong CurrentEntryNumber
        {
            get { return m_entryHeader.CurrentEntryNumber; }
        }

        /// <summary>
        /// Current entry processed line.
        /// </summary>
        internal ulong CurrentProcessedLine
        {
            get { return m_entryHeader.CurrentProcessedLine; }
        }

        /// <summary>
        /// Current entry repeat number.
        /// </summary>
        public ulong CurrentRepeatNumber
        {
            get { return m_entryHeader.CurrentRepeatNumber; }
        }

        /// <summary>
        /// Current entry size.
        /// </summary>
        internal long CurrentEntrySize
        {
            get { return m_entryHeader.CurrentEntrySize; }
        }

        /// <summary>
        /// Defective lane mask.
        /// </summary>
        public LaneType DefectiveLanes
        {
            get { return m_entryHeader.DefectiveLanes; }
        }

        /// <summary>
        /// 4 for headers converted from versions up to 3, 8 for entries built by SetDefectData or
        /// SetReferenceData.
        /// </summary>
        public int CurrentLaneTypeSize
        {
            get { return m_entryHeader.LaneTypeSize; }
        }

        public LaneType MediumDefectiveLanes
        {
            get { return m_entryHeader.MediumDefectiveLaneMask; }
        }

        public LaneType LargeDefectiveLanes
        {
            get { return m_entryHeader.LargeDefectiveLaneMask; }
        }

        /// <summary>
        /// Defective lanes that are in neither the large nor the medium mask. Example: defective
        /// 0b1111, large 0b0001, medium 0b0010 gives small 0b1100.
        /// </summary>
        public LaneType SmallDefectiveLanes
        {
            get { return m_entryHeader.DefectiveLanes & (LaneType)~(ulong)(m_entryHeader.LargeDefectiveLaneMask | m_entryHeader.MediumDefectiveLaneMask); }
        }

        /// <summary>
        /// Total number of blobs, specified in header.
        /// </summary>
        internal uint TotalNumberOfBlobs
        {
            get { return m_entryHeader.TotalNumberOfBlobs; }
        }

        /// <summary>
        /// Size of stored blobs.
        /// </summary>
        internal int ReferenceAndDefectSize
        {
            get { return m_entryHeader.SizeOfStoredBlobsData; }
        }

        /// <summary>
        /// Version 0 entries have no defect area section, so the stored size is ignored and 0
        /// returned; SkipDefectArea relies on this.
        /// </summary>
        internal int DefectAreaSize
        {
            get { return (m_entryHeader.Version == 0) ? 0 : m_entryHeader.SizeOfStoredDefectAreas; }
        }

        /// <summary>
        /// Active size of data, if decoded as blobs.
        /// </summary>
        internal int DataSize
        {
            // Everything after the main header: lane or reference headers, blob data, defect areas
            // and, for defect entries, the serialized masks that WriteDefectHeaderAndData adds to
            // CurrentEntrySize.
            get { return (int)CurrentEntrySize - m_entryHeader.HeaderSize; }
        }

        /// <summary>
        /// Entry position in the inspection file.
        /// </summary>
        internal long EntryPosition
        {
            get { return m_EntryPosition; }
        }

        /// <summary>
        /// Gets defect X position.
        /// </summary>
        public int RegX
        {
            get { return m_entryHeader.RegX; }
        }

        /// <summary>
        /// Gets defect Y position.
        /// </summary>
        public int RegY
        {
            get { return m_entryHeader.RegY; }
        }

        /// <summary>
        /// Gets registration quality
        /// </summary>
        public double RegQuality
        {
            get { return m_entryHeader.RegQuality; }
        }

        public FileMapping ReferenceData;
        public FileMapping BlobsData;
        /// <summary>
        /// Capacity of each FileMapping created by the constructor; ReadDefectData and
        /// ReadReferenceData refuse payloads larger than this before reading into the mapping.
        /// </summary>
        internal const UInt32 MaxSizeOfReferenceDataOrBlobsData = 390000000;
        /// <summary>
        /// Create the defect entry object.
        /// </summary>
        public DefectFileEntryData(bool allocateBlob = true, bool allocateRef = true)
        {
            // The lane and blob views are given this instance. BlobsData is used by ReadDefectData
            // and AllBlobsBounds, ReferenceData by ReadReferenceData, so an instance built without
            // one of them must not reach those members.
            CurrentLane = new DefectFileEntryLane(this);
            CurrentBlob = new DefectFileEntryBlob(this);
            if (allocateBlob)
                BlobsData = new FileMapping(MaxSizeOfReferenceDataOrBlobsData);
            if (allocateRef)
                ReferenceData = new FileMapping(MaxSizeOfReferenceDataOrBlobsData);
        }

        /// <summary>
        /// Current entry type.
        /// </summary>
        public nqDefectFileEntryType Type
        {
            get
            {
                return m_entryHeader.CurrentEntryType;
            }
        }

        /// <summary>
        /// Gets entry version.
        /// </summary>
        public ushort Version
        {
            get
            {
                return m_entryHeader.Version;
            }
        }

        /// <summary>
        /// Gets number of the reference entry.
        /// </summary>
        internal uint ReferenceEntryNumber
        {
            get
            {
                return m_entryHeader.ReferenceEntryNumber;
            }
        }

        /// <summary>
        /// Gets total number of used pixels.
        /// </summary>
        public uint TotalNumberOfUsedPixels
        {
            get
            {
                return m_referenceHeader.TotalNumberOfUsedPixels;
            }
        }

        /// <summary>
        /// Returns a bit mask indicating what are the images in defect.
        /// </summary>
        public uint DefectiveImageMask
        {
            // ORs the image masks of the filled lane headers, which occupy the first
            // NumberOfDefectiveLanes slots. Example: lane masks 0b001 and 0b100 give 0b101, so an
            // image defective in any lane is flagged.
            get
            {
                uint mask = 0;
                for (int i = 0; i < m_entryHeader.NumberOfDefectiveLanes; i++)
                {
                    mask |= m_laneHeaders[i].DefectiveImageMask;
                }

                return mask;
            }
        }

        /// <summary>
        /// First defective image from defective lanes in current entry.
        /// </summary>
        public int FirstDefectiveImageIndex
        {
            get
            {
                return GetFirstSetBit(DefectiveImageMask);
            }
        }

        /// <summary>
        /// Scans from bit 0 upward and returns the index of the lowest set bit, or -1 for a zero
        /// mask. Example: 0b1000 returns 3, 0b1010 returns 1.
        /// </summary>
        internal static int GetFirstSetBit(uint mask)
        {
            for (int i = 0; i < 32; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Defect type of current entry.
        /// </summary>
        public InspectionDefectType InspectionDefectType
        {
            get { return m_entryHeader.InspectionDefectType; }
        }

        /// <summary>
        /// Size of the image lane entries to read after the main header.
        /// </summary>
        public int LaneInfoSize
        {
            // Version 0 lane headers are 24-byte LaneEntryV1 records; every later version uses
            // 8-byte LaneEntryV2.
            get
            {
                if (m_entryHeader.Version != 0)
                {
                    return Marshal.SizeOf<LaneEntryV2>();
                }
                else
                {
                    return Marshal.SizeOf<LaneEntryV1>();
                }
            }
        }

        /// <summary>
        /// Size of the image entry header.
        /// </summary>
        public int EntryInfoSize
        {
            get
            {
                return m_entryHeader.HeaderSize;
            }
        }
        /// <summary>
        /// Size of the image lane entries to read after the main header.
        /// </summary>
        public int LanesHeaderSize
        {
            get
            {
                return LaneInfoSize * m_entryHeader.NumberOfDefectiveLanes;
            }
        }

        /// <summary>
        /// Main header plus the block that follows it: the 256-byte reference header for a
        /// reference entry (none for version 0), otherwise one lane header per defective lane.
        /// Example: a version 4 defect entry with three defective lanes gives HeaderSize + 3 * 8.
        /// </summary>
        public int TotalMainHeaderSize
        {
            get
            {
                return EntryInfoSize + (m_entryHeader.IsReference ? ((m_entryHeader.Version == 0) ? 0 : REFERENCE_ENTRY_HEADER_SIZE) : LanesHeaderSize);
            }
        }


        /// <summary>
        /// Prepares the header for a reference image entry. The entry points at itself as its
        /// reference and has an empty lane mask, which makes IsReference true; the reference grid
        /// and image dimensions are packed into RegX and RegY instead of positions.
        /// </summary>
        internal void SetReferenceData(uint aCurrentEntryIndex,
            nqDefectFileEntryType aCurrentEntryType,
            ulong aCurrentProcessedLine,
            int aCurrentRepeatNumber,
            int aColumnsInUse,
            int aRowsInUse,
            double aRegQuality,
            int aSizeOfStoredBlobsData,
            int aWidth, int aHeight,
            uint aTotalNumberOfUsedPixels)
        {
            m_entryHeader.ReferenceEntryNumber = aCurrentEntryIndex;
            m_entryHeader.CurrentEntryNumber = aCurrentEntryIndex;

            m_entryHeader.DefectiveLanes = (LaneType)0;
            m_entryHeader.MediumDefectiveLaneMask = (LaneType)0;
            m_entryHeader.LargeDefectiveLaneMask = (LaneType)0;

            m_entryHeader.CurrentEntryType = aCurrentEntryType;
            m_entryHeader.CurrentProcessedLine = aCurrentProcessedLine;
            m_entryHeader.CurrentRepeatNumber = (ulong)aCurrentRepeatNumber;
            // Entries built here record 8-byte lane masks and the current header version 4, so
            // ParseMainHeader reads them back directly as MainEntryV2.
            m_entryHeader.LaneTypeSize = 8;
            m_entryHeader.NumberOfStoredDefectAreas = 0;
            m_entryHeader.SizeOfStoredDefectAreas = 0;

            m_entryHeader.Version = CURRENT_HEADER_VERSION;
            m_entryHeader.HeaderSize = ENTRY_HEADER_SIZE;

            m_entryHeader.TotalNumberOfBlobs = 1; //exist for reference entry type
            m_entryHeader.NumberOfStoredBlobs = 1; //exist for reference entry type
            m_entryHeader.SizeOfStoredBlobsData = aSizeOfStoredBlobsData;
            m_entryHeader.ReferenceColumnsInUse = aColumnsInUse;
            m_entryHeader.ReferenceRowsInUse = aRowsInUse;
            m_entryHeader.ReferenceWidth = aWidth;
            m_entryHeader.ReferenceHeight = aHeight;
            m_entryHeader.RegQuality = aRegQuality;

            // Example: a 1000-byte reference image gives ENTRY_HEADER_SIZE + 256 + 1000; there are
            // no lane headers and no defect masks.
            m_entryHeader.CurrentEntrySize =
                ENTRY_HEADER_SIZE
                + REFERENCE_ENTRY_HEADER_SIZE
                + aSizeOfStoredBlobsData; // defect area is not used for reference

            m_referenceHeader.TotalNumberOfUsedPixels = aTotalNumberOfUsedPixels;
        }

        /// <summary>
        /// Prepares the header and lane headers of a defect entry from the inspection result. Lane
        /// headers are packed: only unmasked lanes with at least one defective image get a slot, in
        /// lane order, and the lane mask gets their bit. CurrentEntrySize excludes the serialized
        /// defect masks, which WriteDefectHeaderAndData adds, so that method must run after this
        /// one and once per entry.
        /// </summary>
        public void SetDefectData(uint aCurrentEntryIndex,
            InspectionDefectType type,
            ulong aCurrentProcessedLine,
            int aCurrentRepeatNumber,
            uint aReferenceEntryNumber,
            int aRegX,
            int aRegY,
            double aRegQuality,
            uint aTotalNumberOfBlobs,
            uint aNumberOfStoredBlobs,
            int aSizeOfStoredBlobsData,
            DefectFileEntryDefectAreas defectAreas,
            DefectPixelCounts aLaneImageDefects,
            WasteState[] wasteStates,
            ILaneDefectSizeClassification masks)
        {
            m_entryHeader.ReferenceEntryNumber = aReferenceEntryNumber;
            m_entryHeader.CurrentEntryNumber = aCurrentEntryIndex;
            // A type above NoDefect marks the entry as a defect; NoDefect yields a dfeReference
            // entry type while the lane data is still filled below.
            m_entryHeader.CurrentEntryType = type > InspectionDefectType.NoDefect ? nqDefectFileEntryType.dfeDefect : nqDefectFileEntryType.dfeReference;
            m_entryHeader.CurrentProcessedLine = aCurrentProcessedLine;
            m_entryHeader.CurrentRepeatNumber = (ulong)aCurrentRepeatNumber;
            m_entryHeader.LaneTypeSize = 8;
            m_entryHeader.NumberOfStoredDefectAreas = defectAreas.Count;
            m_entryHeader.SizeOfStoredDefectAreas = defectAreas.StorageSize;

            m_entryHeader.Version = CURRENT_HEADER_VERSION;
            m_entryHeader.HeaderSize = ENTRY_HEADER_SIZE;

            m_entryHeader.TotalNumberOfBlobs = aTotalNumberOfBlobs;
            m_entryHeader.NumberOfStoredBlobs = aNumberOfStoredBlobs;
            m_entryHeader.SizeOfStoredBlobsData = aSizeOfStoredBlobsData;

            m_entryHeader.RegX = aRegX;
            m_entryHeader.RegY = aRegY;
            m_entryHeader.RegQuality = aRegQuality;
            m_entryHeader.InspectionDefectType = type;

            ulong defectiveLaneMask = 0;
            var laneIndex = 0;
            //Save defect masks per lane image.
            for (int laneNr = 0; laneNr < aLaneImageDefects.LaneCount; laneNr++)
            {
                // Lanes beyond the waste state array are not examined, so the loop covers at most
                // wasteStates.Length lanes.
                if (laneNr >= wasteStates.Length)
                    break;

                // Discard masked lanes.
                if (wasteStates[laneNr] == WasteState.Masked)
                    continue;
                // Writes straight into the next free slot; a lane that turns out clean leaves
                // laneIndex unchanged, so the next lane overwrites that slot. Example: lanes 0..3
                // with lane 1 masked, lane 2 clean and lanes 0 and 3 defective fill slots 0 and 1
                // with lanes 0 and 3 and give mask 0b1001.
                ref var header = ref m_laneHeaders[laneIndex];

                header.DefectiveImageMask = 0;
                for (int imageNr = 0; imageNr < aLaneImageDefects.ImageCount; imageNr++)
                {
                    if (aLaneImageDefects[imageNr, laneNr] != 0)
                    {
                        header.DefectiveImageMask |= (uint)1 << imageNr;
                        header.LaneIndex = laneNr;
                    }
                }

                if (header.DefectiveImageMask != 0)
                {
                    // Lane numbers up to 63 fit into this 64-bit mask.
                    defectiveLaneMask |= (ulong)1 << laneNr;
                    laneIndex++;
                }
            }

            // Version is already 4 here, so DefectiveLanes reads this mask unshifted and
            // NumberOfDefectiveLanes equals the number of slots filled above.
            m_entryHeader.DefectiveLanes = (LaneType)defectiveLaneMask;
            m_entryHeader.MediumDefectiveLaneMask = masks.MediumDefectLanesMask;
            m_entryHeader.LargeDefectiveLaneMask = masks.LargeDefectLanesMask;

            // Lane headers count 8 bytes each at version 4. Example: a 100-byte header, 2 lanes,
            // 500 blob bytes and 40 area bytes give 100 + 16 + 500 + 40 = 656, before the masks
            // are added.
            m_entryHeader.CurrentEntrySize = EntryInfoSize
                + LaneInfoSize * m_entryHeader.NumberOfDefectiveLanes
                + m_entryHeader.SizeOfStoredBlobsData
                + m_entryHeader.SizeOfStoredDefectAreas;
        }

        /// <summary>
        /// Writes a mask of four parts as one flag byte, bit i set when part i is non-empty,
        /// followed by each non-empty part in order. The returned size assumes 8 bytes per written
        /// part, matching the 33-byte buffer. Example: parts 0 and 2 non-empty give flag 0b101 and
        /// 17 bytes.
        /// </summary>
        internal unsafe uint SerializeDefectMask(BinaryWriter w, DefectMask f)
        {
            byte[] buf = new byte[33]; //4*8+1;
            fixed (byte* bbuf = buf)
            {
                int sCount = 0;
                byte* head = bbuf;
                byte flagByte = 0;

                byte* data = bbuf + 1;
                for (int i = 0; i < 4; i++)
                {
                    var l = f[i];
                    if (!l.IsEmpty)
                    {
                        flagByte |= (byte)(1 << i);
                        data += l.Write(data);
                        sCount++;
                    }
                }
                *head = flagByte;

                int size = sCount * 8 + 1;
                w.Write(buf, 0, size);
                return (uint)size;
            }
        }
        /// <summary>
        /// Writes a count byte, then for each compressed entry a 4-byte int code and its serialized
        /// mask. The count is known only after the loop, so a 0 placeholder is written at pos1,
        /// patched afterwards, and the stream returned to pos2. Example: two entries with one-part
        /// masks return 1 + 2 * (4 + 9) = 27.
        /// </summary>
        internal uint SerializeFlagedMask<T>(BinaryWriter file, FlagedMasks<T> f) where T : Enum
        {
            uint addedSize = 1;
            var dict = f.GetCompressedMasks();

            long pos1 = file.BaseStream.Position;
            file.Write((byte)0);
            byte count = 0;
            foreach (var kvp in dict)
            {
                // Each enum flag value is stored as an int, so every enum type T uses the same
                // 4-byte code.
                var code = System.Convert.ToInt32(kvp.Value);
                file.Write(code);
                addedSize += 4 + SerializeDefectMask(file, kvp.Key);
                count++;
            }
            long pos2 = file.BaseStream.Position;
            file.BaseStream.Position = pos1;
            file.Write(count);
            file.BaseStream.Position = pos2;
            return addedSize;
        }
        /// <summary>
        /// Reused scratch stream for the serialized masks; each write rewinds it to 0 and only the
        /// first msize bytes of its buffer are written out, so leftover bytes from a longer earlier
        /// entry are ignored.
        /// </summary>
        BinaryWriter m_FlagedMaskWriter = new BinaryWriter(new MemoryStream(1024));
        /// <summary>
        /// Writes a defect entry: headers, blob data, defect areas and the five serialized mask
        /// groups, in that order, which is the order ReadDefectData reads them back. Returns the
        /// total bytes written and throws IOException when any write is short.
        /// </summary>
        internal unsafe uint WriteDefectHeaderAndData(KernelFile file, IDefectStreamInfo aMemoryData, DefectFileEntryDefectAreas defectAreas, int regX, ILaneImageDefectMatrix defectMatrix)
        {
            m_FlagedMaskWriter.BaseStream.Position = 0;
            // The masks are serialized into memory first so their size is known and can be added
            // to CurrentEntrySize before the header is written.
            var msize = this.SerializeFlagedMask(m_FlagedMaskWriter, defectMatrix.Inspection) +
                this.SerializeFlagedMask(m_FlagedMaskWriter, defectMatrix.Measurement) +
                this.SerializeFlagedMask(m_FlagedMaskWriter, defectMatrix.DeltaE) +
                this.SerializeFlagedMask(m_FlagedMaskWriter, defectMatrix.Barcode) +
                this.SerializeFlagedMask(m_FlagedMaskWriter, defectMatrix.NumberRecognition);
            // Adds to the size computed by SetDefectData; calling this twice without SetDefectData
            // in between would count the masks twice.
            m_entryHeader.CurrentEntrySize += msize;
            // Keeps the written matrix so DefectMatrix reports it after writing.
            m_LaneImageDefectMatrix = defectMatrix;

            // Write instance header and the entry.
            UInt32 headerBytesWritten = WriteEntryHeaders(file);

            long dataBytesWritten = 0;
            // The source data may come in two blocks; each is written in full and checked, the
            // second only when non-empty.
            if (m_entryHeader.SizeOfStoredBlobsData > 0)
            {
                using (var sizes = aMemoryData.DataBuffer.DefaultReader.GetBlocks(aMemoryData.StartPos, aMemoryData.Size))
                {
                    if (file.WriteFile(sizes.FirstPtr, sizes.FirstSize, out long numberOfBytesWritten1)
                        == false
                        || numberOfBytesWritten1 != sizes.FirstSize)
                        throw new IOException("Write defect file entry memory failed: not all data are successfully written during write of entry header!");
                    dataBytesWritten += numberOfBytesWritten1;
                    if (sizes.SecondSize > 0)
                    {
                        if (file.WriteFile(sizes.SecondPtr, sizes.SecondSize, out long numberOfBytesWritten2)
                            == false || numberOfBytesWritten2 != sizes.SecondSize)
                            throw new IOException("Write defect file entry memory failed: not all data are successfully written during write of entry header!");
                        dataBytesWritten += numberOfBytesWritten2;
                    }
                }
            }

            uint defectAreasStorageSize = 0;
            // Defect areas are written only when SetDefectData recorded a non-zero storage size,
            // and the size actually written is added to the return value.
            if (m_entryHeader.SizeOfStoredDefectAreas > 0)
            {
                defectAreasStorageSize = (defectAreas.Write(file, regX));
            }


            // GetBuffer exposes the stream's whole buffer, so it is pinned and only msize bytes
            // are passed to WriteFile.
            fixed (byte* ptr = ((MemoryStream)m_FlagedMaskWriter.BaseStream).GetBuffer())
            {
                if ((file.WriteFile((IntPtr)ptr, msize, out long numberOfBytesWritten3)) == false
                    || msize != numberOfBytesWritten3)
                    throw new IOException("Write defect file entry memory failed: not all data are successfully written during write of entry!");
            }
            return headerBytesWritten + (uint)dataBytesWritten + defectAreasStorageSize + msize;
        }

        /// <summary>
        /// Writes a reference entry's headers and then the image rows. Each row writes columns
        /// times bytes per pixel and the pointer advances by the stride, so row padding is not
        /// stored. Example: 100 columns at 3 bytes with stride 304 writes 300 bytes per row and
        /// moves 304.
        /// </summary>
        internal UInt32 WriteReferenceHeaderAndData(KernelFile file, IntPtr aReferenceImage, int aNumberOfColumns, int aNumberOfRows, int aStride, int aBytesPerPixel)
        {

            // Write instance header and the entry.
            UInt32 headerBytesWritten = WriteEntryHeaders(file);

            int lineSize = aNumberOfColumns * aBytesPerPixel;
            int imageSize = lineSize * aNumberOfRows;
            UInt32 dataBytesWritten = 0;
            if (imageSize > 0)
            {
                IntPtr ptr = aReferenceImage;
                for (int rowNr = 0; rowNr < aNumberOfRows; rowNr++)
                {
                    if (file.WriteFile(ptr, lineSize, out long numberOfBytesWritten)
                        == false || numberOfBytesWritten != lineSize)
                        throw new IOException("Write defect file entry image failed: not all data are successfully written during write of entry header!");
                    dataBytesWritten += (UInt32)numberOfBytesWritten;
                    ptr += aStride;
                }
            }

            // The total must equal columns × bytes per pixel × rows; for an empty image both are 0
            // and no row is written.
            if (dataBytesWritten != imageSize)
                throw new IOException("Write defect file entry image failed: wrong memory data size written to file!");

            return headerBytesWritten + dataBytesWritten;
        }

        /// <summary>
        /// Seeks to the absolute entry position and checks that the pointer landed there before
        /// ReadEntryHeaders reads the headers; its result is returned.
        /// </summary>
        internal int ReadHeader(KernelFile file, long aFilePosition)
        {
            // Navigate to the entry.
            if (file.SetFilePointerEx(aFilePosition, out var newPosition, Kernel32.MoveMethod.FILE_BEGIN) == false
                || newPosition != aFilePosition)
                throw new IOException(string.Format("Inconsistence detected during read of reference entry: file position {0} is not available.", aFilePosition));

            return ReadEntryHeaders(file);
        }
        /// <summary>
        /// Entries of version 3 and later carry the five serialized mask groups after the defect
        /// areas; older entries only have the size masks in the main header.
        /// </summary>
        public bool UseDefectMatrix
        {
            get
            {
                return this.m_entryHeader.Version >= 3;
            }
        }
        /// <summary>
        /// Reads the payload of a defect entry after its headers: blob data into BlobsData, then
        /// defect areas, then the defect matrix. With no defectImageBuffer the defect areas are
        /// skipped and an empty sequence returned; otherwise they are decoded using the rows and
        /// columns of the last parsed reference entry. Returns the bytes consumed.
        /// </summary>
        internal unsafe int ReadDefectData(KernelFile file, int laneTypeSize, ExclusiveNativeBuffer defectImageBuffer, out IEnumerable<DefectAreaHeaderV3> defectAreas)
        {
            int totalBytesRead = 0;
            long bytesRead;

            byte* blobData;
            blobData = (byte*)BlobsData.Ptr;
            IntPtr test = (IntPtr)blobData;

            // The unsigned comparison also rejects a negative stored size, which casts to a very
            // large value; a reference entry or a short read throws.
            if (m_entryHeader.IsReference == false
                && (UInt32)this.ReferenceAndDefectSize <= MaxSizeOfReferenceDataOrBlobsData
                && file.ReadFile(test, (UInt32)this.ReferenceAndDefectSize, out bytesRead)
                && (UInt32)this.ReferenceAndDefectSize == bytesRead)
                totalBytesRead += (int)bytesRead;
            else
                throw new IOException("Couldn't read defect data!");

            // read defect areas here
            if (defectImageBuffer == null)
            {
                totalBytesRead += SkipDefectArea(file);
                defectAreas = Array.Empty<DefectAreaHeaderV3>();
            }
            else
            {
                defectImageBuffer.RowsInUse = this.AssociatedReferenceRowsInUse;
                defectImageBuffer.ColumnsInUse = this.AssociatedReferenceColumnsInUse;
                var defectImage = new DefectFileEntryDefectAreas(m_entryHeader.NumberOfStoredDefectAreas, m_entryHeader.Version, defectImageBuffer);

                totalBytesRead += (int)defectImage.Read(file, 0);
                defectAreas = defectImage.DefectAreas;
            }
            // Mask groups are read in the same order WriteDefectHeaderAndData writes them;
            // changing either order breaks reading.
            if (UseDefectMatrix)
            {
                totalBytesRead += this.ReadFlagedMask<nqDefectBlobFlags>(file, laneTypeSize, out var inspection);
                totalBytesRead += this.ReadFlagedMask<MeasurementFailure>(file, laneTypeSize, out var measurement);
                totalBytesRead += this.ReadFlagedMask<DeltaEDefectType>(file, laneTypeSize, out var deltaE);
                totalBytesRead += this.ReadFlagedMask<BarcodeDetectionErrorId>(file, laneTypeSize, out var barcode);
                totalBytesRead += this.ReadFlagedMask<NumberRecognitionErrorId>(file, laneTypeSize, out var numberRecognition);
                m_LaneImageDefectMatrix = new LaneImageDefectMatrix()
                {
                    Barcode = barcode,
                    DeltaE = deltaE,
                    Inspection = inspection,
                    Measurement = measurement,
                    NumberRecognition = numberRecognition,
                };
            }
            else
            {
                // Before version 3 no matrix is stored, so one is rebuilt from the header lane
                // masks: large and medium lanes get their flags and the remaining defective lanes
                // get the small flag, as in SmallDefectiveLanes.
                m_LaneImageDefectMatrix = new LaneImageDefectMatrix()
                {
                    Inspection = new FlagedMasks<nqDefectBlobFlags>(),
                    Barcode = new FlagedMasks<BarcodeDetectionErrorId>(),
                    DeltaE = new FlagedMasks<DeltaEDefectType>(),
                    Measurement = new FlagedMasks<MeasurementFailure>(),
                    NumberRecognition = new FlagedMasks<NumberRecognitionErrorId>()
                };
                //legacy data respresentation.
                m_LaneImageDefectMatrix.Inspection.Or(nqDefectBlobFlags.dbfBlobDefectLarge, new LaneImageMask(m_entryHeader.LargeDefectiveLaneMask));
                m_LaneImageDefectMatrix.Inspection.Or(nqDefectBlobFlags.dbfBlobDefectMedium, new LaneImageMask(m_entryHeader.MediumDefectiveLaneMask));
                m_LaneImageDefectMatrix.Inspection.Or(nqDefectBlobFlags.dbfBlobDefectSmall, new LaneImageMask((LaneType)~(ulong)(m_entryHeader.LargeDefectiveLaneMask | m_entryHeader.MediumDefectiveLaneMask) & m_entryHeader.DefectiveLanes));
                //when defect matrix is present this data is loaded instead.
            }

            return totalBytesRead;
        }

        /// <summary>
        /// Reads a reference entry's image bytes into ReferenceData and then skips the defect area
        /// section, which is empty for entries built by SetReferenceData. Throws IOException if the
        /// entry is not a reference, its size exceeds the mapping or the read is short.
        /// </summary>
        internal unsafe int ReadReferenceData(KernelFile file)
        {
            int totalBytesRead = 0;
            long bytesRead;

            byte* refData;
            refData = (byte*)ReferenceData.Ptr;
            IntPtr test = (IntPtr)refData;

            if (m_entryHeader.IsReference
                && (UInt32)this.ReferenceAndDefectSize <= MaxSizeOfReferenceDataOrBlobsData
                && file.ReadFile(test, (UInt32)this.ReferenceAndDefectSize, out bytesRead)
                && (UInt32)this.ReferenceAndDefectSize == bytesRead)
            {
                totalBytesRead += (int)bytesRead;
                totalBytesRead += SkipDefectArea(file);
            }
            else
                throw new IOException("Couldn't read reference image data!");

            return totalBytesRead;
        }

        /// <summary>
        /// Moves to the first byte after this entry, EntryPosition + CurrentEntrySize, regardless
        /// of how much of the entry has been read.
        /// </summary>
        internal void SkipData(KernelFile file)
        {
            if (file.SetFilePointerEx(EntryPosition + CurrentEntrySize, out _, Kernel32.MoveMethod.FILE_BEGIN) == false)
                throw new IOException("ReadNext failed read blob data: not all data are successfully read!");
        }

        /// <summary>
        /// Null object until a defect entry is written or read; ReadDefectData and
        /// WriteDefectHeaderAndData replace it.
        /// </summary>
        ILaneImageDefectMatrix m_LaneImageDefectMatrix = NullLaneImageDefectMatrix.Instance;
        public ILaneImageDefectMatrix DefectMatrix { get { return this.m_LaneImageDefectMatrix; } }

        /// <summary>
        /// Steps over the defect area section relative to the current position and returns its
        /// size; for version 0 this is a zero-length seek.
        /// </summary>
        int SkipDefectArea(KernelFile file)
        {
            if (file.SetFilePointerEx(DefectAreaSize, out _, Kernel32.MoveMethod.FILE_CURRENT) == false)
                throw new IOException("ReadNext failed read blob data: not all data are successfully read!");
            return DefectAreaSize;
        }

        /// <summary>
        /// Versions up to 3 are read in the V1 layout and converted; later versions are read
        /// directly as MainEntryV2. For a reference entry its packed grid and image dimensions are
        /// copied to the Associated properties, where they remain for subsequent defect entries.
        /// </summary>
        unsafe void ParseMainHeader(int version, IntPtr dataPtr)
        {
            // backwards compatibility with older header formats
            if (version <= 3)
            {
                MainEntryV1 v1MainEntryHeader = Marshal.PtrToStructure<MainEntryV1>(dataPtr);
                m_entryHeader = new MainEntryV2(v1MainEntryHeader);
            }
            else
            {
                m_entryHeader = Marshal.PtrToStructure<MainEntryV2>(dataPtr);
            }

            // If entry is a reference, update its meta info.
            if (m_entryHeader.IsReference)
            {
                this.AssociatedReferenceColumnsInUse = m_entryHeader.ReferenceColumnsInUse;
                this.AssociatedReferenceRowsInUse = m_entryHeader.ReferenceRowsInUse;
                this.AssociatedReferenceWidth = m_entryHeader.ReferenceWidth;
                this.AssociatedReferenceHeight = m_entryHeader.ReferenceHeight;
            }
        }

        /// <summary>
        /// Reads only the common version prefix; version 0 headers use VERSION_0_HEADER_SIZE
        /// instead of the stored size, so the result is the main header's byte count for any
        /// version.
        /// </summary>
        unsafe (int version, int headerSize) ParseVersionInfo(IntPtr dataPtr)
        {
            var vheader = Marshal.PtrToStructure<MainEntryVersionHeader>(dataPtr);
            var version = vheader.Version;
            var vs = vheader.Version != 0 ? (int)vheader.headerSize : VERSION_0_HEADER_SIZE;

            return (version, vs);
        }

        unsafe void ParseReferenceHeader(IntPtr dataPtr)
        {
            m_referenceHeader = Marshal.PtrToStructure<ReferenceEntryV1>(dataPtr);
        }
        /// <summary>
        /// Fills m_laneHeaders from the lane header block after the main header. Version 0 stores
        /// one 24-byte record per set lane bit, walked in bit order with LaneIndex set to the bit
        /// number; later versions store NumberOfDefectiveLanes 8-byte records that already carry
        /// their lane index.
        /// </summary>
        unsafe void ParseLanesHeader(IntPtr lanesPtr)
        {
            //in case defect lanes is not set there are no lane entries.
            if (m_entryHeader.DefectiveLanes.IsEmpty)
                return;

            if (m_entryHeader.Version == 0)
            {
                // currentLaneNumber advances with i, so it always equals the bit position being
                // tested.
                int currentLaneNumber = 0;
                int laneIndex = 0;
                for (int i = 0; i < 64; i++)
                {
                    if (m_entryHeader.DefectiveLanes.IsSet(i))
                    {
                        m_laneHeaders[laneIndex].Assign(Marshal.PtrToStructure<LaneEntryV1>(lanesPtr));
                        m_laneHeaders[laneIndex].LaneIndex = currentLaneNumber;
                        lanesPtr += Marshal.SizeOf<LaneEntryV1>();
                        laneIndex++;
                    }
                    currentLaneNumber++;
                }
            }
            else
            {
                for (int i = 0; i < m_entryHeader.NumberOfDefectiveLanes; i++)
                {
                    m_laneHeaders[i] = Marshal.PtrToStructure<LaneEntryV2>(lanesPtr);
                    lanesPtr += SINGLE_LANE_ENTRY_HEADER_SIZE;
                }
            }


        }

        /// <summary>
        /// Gets the blob bounding rectangles of current defect file entry. Returns null when no intersection box is present.
        /// </summary>
        public unsafe Rectangle? AllBlobsBounds
        {
            // Seeks the shared CurrentBlob to each stored blob in turn and unions their
            // rectangles; with zero blobs the result is null. CurrentBlob is left on the last blob
            // afterwards, so code that was reading another blob must seek again.
            get
            {
                Rectangle? box = null;
                var refData = (byte*)this.BlobsData.Ptr;
                for (uint i = 0; i < NumberOfStoredBlobs; i++)
                {
                    CurrentBlob.SeekAndParseHeader(i, Version);

                    if (box.HasValue == false)
                    {
                        box = CurrentBlob.Rect;
                    }
                    else
                        box = Rectangle.Union(box.Value, CurrentBlob.Rect);


                }
                return box;
            }
        }

    }

}
