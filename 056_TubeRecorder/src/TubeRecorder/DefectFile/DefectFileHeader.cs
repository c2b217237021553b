/*
 * Holds the fixed header of a defect file and moves it between a KernelFile and
 * DefectFileHeaderStruct as raw bytes. The constructor sets FileVersion 2, takes the record sizes
 * from DefectFileEntryData and zeroes every counter. Each Max* setter only raises its stored
 * value, so callers can report every new size and the header keeps the largest. Write puts the
 * struct at the current file position. WriteAtBegin rewrites it at offset 0 and then leaves the
 * pointer at the end of the file. Read loads the struct and skips any header bytes that the struct
 * does not cover.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TubeInterop;

namespace TubeRecorder.DefectFile
{
#pragma warning disable 1591
    public class DefectFileHeader
    {
        internal DefectFileHeaderStruct Header;

        public DefectFileHeader(UInt32 aNumberOfActiveLanes, UInt32 aReferenceEntryWidth, UInt32 aReferenceEntryHeight)
        {
            Header.FileVersion = 2;
            // Read compares this stored size with the marshalled struct size to decide how many
            // extra header bytes to step over.
            Header.FileHeaderSize = Marshal.SizeOf(Header);
            Header.ReferenceInfoSize = DefectFileEntryData.REFERENCE_ENTRY_HEADER_SIZE;
            Header.ActiveLanes = aNumberOfActiveLanes;
            Header.ReferenceEntryWidth = aReferenceEntryWidth;
            Header.ReferenceEntryHeight = aReferenceEntryHeight;
            Header.EntryInfoSize = DefectFileEntryData.ENTRY_HEADER_SIZE;
            Header.LaneInfoSize = DefectFileEntryData.SINGLE_LANE_ENTRY_HEADER_SIZE;
            Header.MaxBlobSize = 0;
            Header.MaxReferenceSize = 0;
            Header.UtcTicks = 0;
            Header.FileSize = 0;
            Header.TotalEntries = 0;
            Header.ReferenceEntries = 0;
            Header.DefectEntries = 0;
            Header.ReferenceEntryMaxColumns = 0;
            Header.ReferenceEntryMaxRows = 0;
            Header.MaxDefectAreaSize = 0;
            Header.RepeatCount = 0;
            Header.NotInspectedCount = 0;
            Header.Reserved0 = 0;
        }

        internal int FileHeaderSize { get { return Header.FileHeaderSize; } }

        internal int EntryInfoSize { get { return Header.EntryInfoSize; } }

        internal int LaneInfoSize { get { return Header.LaneInfoSize; } }

        /// <summary>
        /// Version 1 files do not use the stored ReferenceInfoSize; the marshalled size of the
        /// ReferenceEntryV1 layout is returned instead.
        /// </summary>
        internal int ReferenceInfoSize
        {
            get
            {
                if (Header.FileVersion > 1)
                    return Header.ReferenceInfoSize;
                return Marshal.SizeOf<DefectFileEntryData.ReferenceEntryV1>();
            }
        }

        /// <summary>
        /// The setter keeps the maximum: setting 100 and then 80 leaves 100.
        /// </summary>
        internal UInt32 MaxBlobSize { get { return Header.MaxBlobSize; } set { Header.MaxBlobSize = Math.Max(value, Header.MaxBlobSize); } }

        /// <summary>
        /// Version 1 headers report 0 here, whatever the stored field holds.
        /// </summary>
        internal UInt32 MaxDefectAreaSize
        {
            get
            {
                if (Header.FileVersion > 1)
                    return Header.MaxDefectAreaSize;
                return 0;
            }
            set
            {
                Header.MaxDefectAreaSize = Math.Max(value, Header.MaxDefectAreaSize);
            }
        }

        internal UInt32 MaxReferenceSize { get { return Header.MaxReferenceSize; } set { Header.MaxReferenceSize = Math.Max(value, Header.MaxReferenceSize); } }

        internal UInt32 ReferenceEntryMaxColumns { get { return Header.ReferenceEntryMaxColumns; } set { Header.ReferenceEntryMaxColumns = Math.Max(value, Header.ReferenceEntryMaxColumns); } }

        internal UInt32 ReferenceEntryMaxRows { get { return Header.ReferenceEntryMaxRows; } set { Header.ReferenceEntryMaxRows = Math.Max(value, Header.ReferenceEntryMaxRows); } }

        /// <summary>
        /// The value is stored as raw ticks, so the rebuilt DateTime has Kind Unspecified, and
        /// LocalTime's ToLocalTime treats it as UTC.
        /// </summary>
        internal DateTime UtcTime { get { return new DateTime(Header.UtcTicks); } set { Header.UtcTicks = value.Ticks; } }

        internal DateTime LocalTime { get { return UtcTime.ToLocalTime(); } }

        internal Int64 FileSize { get { return Header.FileSize; } set { Header.FileSize = value; } }

        internal UInt64 TotalEntries { get { return Header.TotalEntries; } set { Header.TotalEntries = value; } }

        internal UInt64 ReferenceEntries { get { return Header.ReferenceEntries; } set { Header.ReferenceEntries = value; } }

        internal UInt64 DefectEntries { get { return Header.DefectEntries; } set { Header.DefectEntries = value; } }

        internal UInt32 ActiveLanes { get { return Header.ActiveLanes; } set { Header.ActiveLanes = value; } }

        internal UInt32 ReferenceEntryWidth { get { return Header.ReferenceEntryWidth; } }

        internal UInt32 ReferenceEntryHeight { get { return Header.ReferenceEntryHeight; } }

        internal int RepeatCount { get { return Header.RepeatCount; } set { Header.RepeatCount = value; } }

        internal int NotInspectedRepeatCount { get { return Header.NotInspectedCount; } set { Header.NotInspectedCount = value; } }

        public unsafe UInt32 Write(KernelFile file)
        {
            Int32 headerSize = Marshal.SizeOf(Header);
            //don't use new byte[] here, because we can have large memory allocations making the stack too big
            byte* headerArray = stackalloc byte[headerSize];

            // fDeleteOld is false because the fresh stack buffer holds no earlier structure to
            // free.
            Marshal.StructureToPtr(Header, new IntPtr(headerArray), false);
            Int64 result;
            // A short write is treated like a failed call, so a partly written header always
            // raises IOException.
            if (!file.WriteFile(new IntPtr(headerArray), headerSize, out result) || result != headerSize)
            {
                throw new IOException("Write defect file header failed: not all data are successfully written!");
            }

            return (uint)result;
        }

        public UInt32 WriteAtBegin(KernelFile file)
        {
            Int64 prevPos;
            // A move of 0 from End returns the file length, which is kept so the pointer can go
            // back to the end after the header is rewritten.
            file.SetFilePointerEx(0, out prevPos, Kernel32.MoveMethod.End);
            Int64 actualPos;
            file.SetFilePointerEx(0, out actualPos, Kernel32.MoveMethod.Begin);

            UInt32 result = Write(file);

            // The pointer ends at the former end of the file, not where it was before the call, so
            // later writes append after the existing data.
            file.SetFilePointerEx(prevPos, out actualPos, Kernel32.MoveMethod.Begin);
            return result;
        }

        public unsafe Int64 Read(KernelFile file)
        {
            int headerSize = Marshal.SizeOf(Header);
            //don't use new byte[] here, because we can have large memory allocations making the stack too big
            byte* headerArray = stackalloc byte[headerSize];

            Int64 tmp;


            // A short read counts as failure, so Header is only replaced after the full struct
            // size has been read.
            if (!file.ReadFile(new IntPtr(headerArray), headerSize, out tmp) || tmp != headerSize)
            {
                throw new IOException("Read defect file header failed: can't read header!");
            }

            //copy to header's struct
            Header = (DefectFileHeaderStruct)Marshal.PtrToStructure(new IntPtr(headerArray), typeof(DefectFileHeaderStruct));

            //skip unknown header part
            if (Header.FileHeaderSize != headerSize)
            {
                // The seek is relative to the current position, so a stored header 16 bytes longer
                // than the struct skips those 16 bytes.
                if (!file.SetFilePointerEx(Header.FileHeaderSize - headerSize, out tmp, Kernel32.MoveMethod.Current))
                    throw new IOException("Couldn't skip unknown header part");
            }
            // The size stated in the file is returned, which is how many bytes the pointer has
            // moved past the header's start.
            return Header.FileHeaderSize;
        }
    }
#pragma warning restore 1591
}
