/*
 * Stores defect-recording index entries as fixed-size binary records behind a header in a .tdi
 * file, and keeps all entries in one preallocated in-memory byte array. In write mode the
 * constructor creates the file and writes the header. Each WriteReferenceEntry or WriteDefectEntry
 * call marshals one record into the array through the CurrentEntry cursor and appends the same
 * bytes to the file. Dispose or UpdateHeader then rewrites the header at offset 0 with the updated
 * counts. In read mode the header and all entries are loaded, older entry layouts are converted to
 * the current one, and the scanned counts are checked against the header; shared and service
 * instances work on memory only, and the remote-stream methods export raw slices of the array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AuxiliaryFunctions.Interop;
using TubeContracts.Inspection;
using TubeInterop;

namespace TubeRecorder.DefectFile.Index
{ 
    /// <summary>
    /// Owns the header object, the entry buffer and two cursors over that buffer; the write handle
    /// exists only for instances built with the writing constructor.
    /// </summary>
    public class nqDefectIndexFile : IDisposable
    {
        /// <summary>
        /// Set once by the chosen constructor: ifmWrite creates a file, ifmRead loads one,
        /// ifmShared reuses another instance's header and buffer, ifmService has a buffer but no
        /// file.
        /// </summary>
        public enum nqDefectIndexFileMode { ifmRead, ifmWrite, ifmShared, ifmService }

        public readonly nqDefectIndexFileMode Mode;

        /// <summary>
        /// Guards Dispose so the header is rewritten and the handle closed at most once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Counters and timestamp written to and read from the first bytes of the file; a shared
        /// instance holds the same object as its source.
        /// </summary>
        private HeaderData indexFileHeader;
        /// <summary>
        /// Entry buffer plus in-memory counts; in a shared instance this is the source's object, so
        /// the source's writes are visible through it.
        /// </summary>
        private IndexEntriesData indexFileEntries;
        /// <summary>
        /// Write cursor used by the Write*Entry methods and ResetToRepeat; it points at the slot
        /// the next entry will fill.
        /// </summary>
        private DefectIndexEntryData indexFileEntry;
        /// <summary>
        /// Separate cursor for GotoAndRead and the Get*Reference lookups, so random reads do not
        /// move the write position.
        /// </summary>
        private DefectIndexEntryData randomFileEntry;
        /// <summary>
        /// Full path with the extension forced to .tdi; empty for shared and service instances.
        /// </summary>
        public readonly string indexFileName;
        /// <summary>
        /// Opened only by the writing constructor and null otherwise, which makes UpdateHeader
        /// return 0 and Dispose skip the header rewrite.
        /// </summary>
        private KernelFile indexFileWritable;

        #region DataTypeDefinitions

        /// <summary>
        /// Holds the entries in the Data array in the EntryV2 layout at INDEX_FILE_ENTRY_SIZE
        /// stride, together with a capacity and running counts of total, reference and defect
        /// entries.
        /// </summary>
        public class IndexEntriesData
        {
            /// <summary>
            /// Capacity in entries; fixes the size of Data and bounds the Increment checks and Next
            /// in append mode.
            /// </summary>
            internal readonly int maxNumberOfEntries;
            /// <summary>
            /// Stride of entries as stored in the file, which can differ from the in-memory stride
            /// when an older file is read.
            /// </summary>
            internal readonly int indexFileEntrySize;
            /// <summary>
            /// Version from the header; a value below CURRENT_HEADER_VERSION makes Read convert
            /// EntryV1 records.
            /// </summary>
            internal readonly int IndexHeaderVersion;
            /// <summary>
            /// Kept separately from the reference and defect counts; Read sets it directly and Scan
            /// derives the other two from the entries.
            /// </summary>
            private int _availableTotalNumberOfEntries;
            private int _availableNumberOfReferenceEntries;
            private int _availableNumberOfDefectEntries;

            // the actual data will be stored in
            public readonly byte[] Data;

            /// <summary>
            /// The setter is used by the outer TotalNumberOfEntries setter so the header and buffer
            /// totals change together.
            /// </summary>
            public int TotalNumberOfEntriesAvailable
            {
                get
                {
                    return _availableTotalNumberOfEntries;
                }
                set
                {
                    _availableTotalNumberOfEntries = value;
                }
            }

            public int NumberOfReferenceEntriesAvailable
            {
                get
                {
                    return _availableNumberOfReferenceEntries;
                }
            }

            public int NumberOfDefectEntriesAvailable
            {
                get
                {
                    return _availableNumberOfDefectEntries;
                }
            }

            /// <summary>
            /// Used for writing and service instances: file stride and version are the current
            /// ones. For example a capacity of 1000 gives Data of 1000 * INDEX_FILE_ENTRY_SIZE
            /// bytes.
            /// </summary>
            public IndexEntriesData(int aMaxNumberOfEntries)
            {
                maxNumberOfEntries = aMaxNumberOfEntries;
                indexFileEntrySize = DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE;
                IndexHeaderVersion = HeaderData.CURRENT_HEADER_VERSION;

                // checked makes an oversized capacity throw OverflowException instead of wrapping
                // to a too-small array.
                Data = new byte[checked(maxNumberOfEntries * indexFileEntrySize)];
            }

            /// <summary>
            /// Used when reading: stride and version come from the header, but Data is sized with
            /// the current stride because old entries are converted into the current layout before
            /// they are stored.
            /// </summary>
            public IndexEntriesData(int aMaxNumberOfEntries, int aIndexFileEntrySize, int version)
            {
                maxNumberOfEntries = aMaxNumberOfEntries;
                indexFileEntrySize = aIndexFileEntrySize;
                IndexHeaderVersion = version;

                Data = new byte[checked(maxNumberOfEntries * DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE)];
            }

            /// <summary>
            /// Reads totalNumberOfEntries records from the current file position, which must be
            /// just after the header, converts them if needed, sets the total and rescans. Returns
            /// the number of bytes taken from the file.
            /// </summary>
            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
            internal unsafe uint Read(KernelFile file, int totalNumberOfEntries)
            {
                // Computed in long so count times stride cannot overflow before validation.
                long bytesToRead = (long)totalNumberOfEntries * indexFileEntrySize;
                // An empty index returns early, leaving the counts unchanged and skipping Scan.
                if (bytesToRead == 0)
                {
                    return 0;
                }
                // A negative count or one above the capacity is rejected before any allocation.
                if (totalNumberOfEntries < 0 || totalNumberOfEntries > maxNumberOfEntries)
                {
                    throw new Exception(string.Format("Invalid number {0} of index file entries.", totalNumberOfEntries));
                }
                // Old-format records must be at least as large as EntryV1, or PtrToStructure in
                // the conversion loop would read past each record.
                if (indexFileEntrySize <= 0 ||
                    (IndexHeaderVersion < HeaderData.CURRENT_HEADER_VERSION && indexFileEntrySize < Marshal.SizeOf<DefectIndexEntryData.EntryV1>()))
                {
                    throw new Exception(string.Format("Invalid index file entry size {0}.", indexFileEntrySize));
                }
                // Current-format records go straight into Data; old-format records need a
                // temporary buffer at the file stride.
                byte[] data = Data;
                if (IndexHeaderVersion < HeaderData.CURRENT_HEADER_VERSION)
                {
                    data = new byte[checked((int)bytesToRead)];
                }
                // For the current version this fails when the file's stride is larger than the
                // in-memory one, e.g. 10 entries of stride S+4 need 10S+40 bytes but Data holds
                // 10S.
                if (data.Length < bytesToRead)
                {
                    throw new Exception(string.Format("Not enough memory reserved to read {0} entries of size {1}. Need {2} bytes but available only {3} bytes.",
                        totalNumberOfEntries, indexFileEntrySize, bytesToRead, Data.Length));
                }
                long readLength;
                bool readSuccess;

                // data is pinned only for the native read so the GC cannot move it while the
                // pointer is in use.
                fixed (byte* dataPtr = data)
                {
                    readSuccess = file.ReadFile((IntPtr)dataPtr, bytesToRead, out readLength);
                }
                // A short read throws, so a truncated file fails construction rather than yielding
                // partial entries.
                if (!readSuccess || readLength != bytesToRead)
                {
                    throw new Exception("Read index file entries failed: not all data are successfully read!");
                }

                // Each EntryV1 is widened into an EntryV2 and marshalled into Data at the current
                // stride.
                if (IndexHeaderVersion < HeaderData.CURRENT_HEADER_VERSION)
                {
                    // we need to convert old data into our current format
                    fixed (byte* src = data)
                    fixed (byte* dst = Data)
                    {
                        // copy from array to array
                        byte* srcPtr = src;
                        byte* dstPtr = dst;

                        for (int ii = 0; ii < totalNumberOfEntries; ii++)
                        {
                            var v1 = Marshal.PtrToStructure<DefectIndexEntryData.EntryV1>((IntPtr)srcPtr);
                            var v2 = new DefectIndexEntryData.EntryV2(v1);
                            Marshal.StructureToPtr(v2, (IntPtr)dstPtr, false);

                            // Source and destination advance by different strides; bytes past the
                            // EntryV1 fields in each old record are skipped.
                            srcPtr += indexFileEntrySize;
                            dstPtr += DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE;
                        }
                    }
                }

                // Set before Scan because the scanning cursor uses this total to know where to
                // stop.
                _availableTotalNumberOfEntries = totalNumberOfEntries;

                Scan();
                return (uint)readLength;
            }

            /// <summary>
            /// Walks every available entry from index 0, rebuilds the reference and defect counts
            /// and checks that each stored entry number equals its position.
            /// </summary>
            private void Scan()
            {
                _availableNumberOfReferenceEntries = 0;
                _availableNumberOfDefectEntries = 0;

                // A private cursor is used so neither instance cursor moves.
                DefectIndexEntryData entryData = new DefectIndexEntryData(this, 0);
                int entryNumber = 0;

                if (entryData.First())
                {
                    do
                    {
                        // Next only moves the index; Update copies the entry bytes into the
                        // cursor's cached struct.
                        entryData.Update();
                        // SetData stores the slot index as the entry number, so a mismatch means
                        // the buffer does not hold a consistent sequence.
                        if (entryData.CurrentEntryNumber != entryNumber)
                        {
                            throw new Exception("Inconsistence detected during scan of index file: entry number does not mach expected number.");
                        }

                        // Classified by EntryV2.IsReference (self-referencing with empty defective
                        // lanes), not by the stored entry type.
                        if (entryData.IsReference)
                        {
                            _availableNumberOfReferenceEntries += 1;
                        }
                        else
                        {
                            _availableNumberOfDefectEntries += 1;
                        }
                        entryNumber += 1;
                    } while (entryData.Next());
                }
            }

            /// <summary>
            /// Guards only the total against the capacity; the outer Write*Entry methods call this
            /// after the entry is already written.
            /// </summary>
            internal void IncrementAvailableTotalEntries()
            {
                if (_availableTotalNumberOfEntries >= maxNumberOfEntries) 
                    throw new Exception("Max number of entries for index file reached.");
                _availableTotalNumberOfEntries += 1;
            }

            /// <summary>
            /// The check uses the sum of reference and defect counts, so both kinds share one
            /// capacity.
            /// </summary>
            internal void IncrementAvailableReferenceEntries()
            {
                if (_availableNumberOfReferenceEntries + _availableNumberOfDefectEntries >= maxNumberOfEntries)
                    throw new Exception("Max number of reference entries for index file reached.");
                _availableNumberOfReferenceEntries += 1;
            }

            internal void IncrementAvailableDefectEntries()
            {
                if (_availableNumberOfReferenceEntries + _availableNumberOfDefectEntries >= maxNumberOfEntries)
                    throw new Exception("Max number of reference defect for index file reached.");
                _availableNumberOfDefectEntries += 1;
            }

            /// <summary>
            /// Used by ResetToRepeat after trimming; no lower bound is checked, so callers must
            /// pass only counts they actually removed.
            /// </summary>
            internal void DecrementAvailableEntries(int referenceEntries, int defectEntries)
            {
                _availableNumberOfReferenceEntries -= referenceEntries;
                _availableNumberOfDefectEntries -= defectEntries;
            }
        }

        /// <summary>
        /// Cursor over an IndexEntriesData buffer: an index plus a cached copy of one entry. Moving
        /// the index does not refresh the cache; Update must be called before the getters reflect
        /// the new position.
        /// </summary>
        public class DefectIndexEntryData
        {
            /// <summary>
            /// Marshalled size of EntryV2 with its Pack = 2 layout; it is the in-memory stride and
            /// the number of bytes Write sends per entry.
            /// </summary>
            public static readonly int INDEX_FILE_ENTRY_SIZE = Marshal.SizeOf<EntryV2>();

            /// <summary>
            /// Pack = 2 fixes the field offsets of the byte layout shared by file, buffer and
            /// remote streams; changing field order or packing changes that layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 2)]
            public struct EntryV2
            {
                public int CurrentEntryNumber;      // most relevant for fast processing, place on first position

                public nqDefectFileEntryType CurrentEntryType; // depending on type a combined structure is used
                /// <summary>
                /// Zeroed by SetData and by the V1 conversion, so the reserved bytes in buffer and
                /// file are zero.
                /// </summary>
                public ushort Reserved0;

                #region defect-related members
                public long DefectFilmPosition;

                // we process 2 lines in parallel => this member is only valid for the first defect line
                public ulong CurrentProcessedLine;

                public int CurrentRepeatNumber;
                /// <summary>
                /// Index of the reference entry this entry belongs to; a reference entry stores its
                /// own index here.
                /// </summary>
                public int ReferenceEntryNumber;

                public LaneType DefectiveLanes;
                public LaneType MediumDefectiveLanesMask;
                public LaneType LargeDefectiveLanesMask;
                #endregion

                /// <summary>
                /// Converts one old record: 64-bit counters are cast down to int and the 32-bit
                /// lane masks go through ulong into LaneType.
                /// </summary>
                [Obsolete]
                public EntryV2(EntryV1 v1)
                {
                    CurrentEntryNumber = (int)v1.CurrentEntryNumber;
                    CurrentEntryType = v1.CurrentEntryType;

                    CurrentProcessedLine = v1.CurrentProcessedLine;
                    CurrentRepeatNumber = (int)v1.CurrentRepeatNumber;

                    DefectFilmPosition = v1.DefectFilmPosition;
                    DefectiveLanes = (LaneType)(ulong)v1.DefectiveLanes;
                    ReferenceEntryNumber = (int)v1.ReferenceEntryNumber;

                    MediumDefectiveLanesMask = (LaneType)(ulong)v1.MediumDefectiveLanesMask;
                    LargeDefectiveLanesMask = (LaneType)(ulong)v1.LargeDefectiveLanesMask;

                    Reserved0 = 0;
                }

                /// <summary>
                /// A reference entry points at itself and has no defective lanes.
                /// </summary>
                public bool IsReference => ReferenceEntryNumber == CurrentEntryNumber && DefectiveLanes.IsEmpty;
            }

            /// <summary>
            /// Old on-disk layout, read only by IndexEntriesData.Read for files whose header
            /// version is below the current one.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 2)]
            [Obsolete]
            public struct EntryV1
            {
                public UInt64 CurrentEntryNumber;      // most relevant for fast processing, place on first position

                public nqDefectFileEntryType CurrentEntryType; // depending on type a combined structure is used

                #region defect-related members
                // we process 2 lines in parallel => this member is only valid for the first defect line
                public UInt64 CurrentProcessedLine;

                public UInt64 CurrentRepeatNumber;

                public Int64 DefectFilmPosition;

                public UInt32 DefectiveLanes;
                public UInt32 ReferenceEntryNumber;
                public UInt32 MediumDefectiveLanesMask;
                public UInt32 LargeDefectiveLanesMask;
                #endregion
            }

            private readonly IndexEntriesData dataEntries;
            /// <summary>
            /// Byte offset of the cursor's slot in Data, computed in long; e.g. index 3 starts at 3
            /// * INDEX_FILE_ENTRY_SIZE.
            /// </summary>
            private long Offset => (long)CurrentIndex * INDEX_FILE_ENTRY_SIZE;

            /// <summary>
            /// Cached entry; filled by Update from Data, or by SetData before it is marshalled into
            /// Data.
            /// </summary>
            private EntryV2 m_CurrentEntry;

            public int CurrentIndex { get; private set; }

            internal DefectIndexEntryData(IndexEntriesData aEntries, int index)
            {
                CurrentIndex = index;
                dataEntries = aEntries;
            }

            /// <summary>
            /// Resets the index to 0 even when empty; the result tells whether entry 0 exists.
            /// </summary>
            public bool First()
            {
                CurrentIndex = 0;
                return dataEntries.TotalNumberOfEntriesAvailable > 0;
            }

            /// <summary>
            /// Leaves the index unchanged when there are no entries.
            /// </summary>
            public bool Last()
            {
                if (dataEntries.TotalNumberOfEntriesAvailable == 0)
                {
                    return false;
                }
                CurrentIndex = dataEntries.TotalNumberOfEntriesAvailable - 1;
                return true;
            }

            /// <summary>
            /// In append mode the bound is the capacity rather than the available total, so the
            /// cursor can move onto the empty slot just past the last written entry. Example:
            /// capacity 4, total 2, index 1 moves to 2 only with appendMode true.
            /// </summary>
            public bool Next(bool appendMode = false)
            {
                if ((appendMode && (CurrentIndex + 1) < dataEntries.maxNumberOfEntries) || ((CurrentIndex + 1) < dataEntries.TotalNumberOfEntriesAvailable))
                {
                    CurrentIndex += 1;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public bool Previous()
            {
                if (CurrentIndex >= 1)
                {
                    CurrentIndex -= 1;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// With checkIndex false any value is accepted, including negatives; Update then throws
            /// when it indexes Data out of range.
            /// </summary>
            public bool SetIndex(int index, bool checkIndex = true)
            {
                if (!checkIndex || ((index >= 0) && (index < dataEntries.TotalNumberOfEntriesAvailable)))
                {
                    CurrentIndex = index;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Copies the EntryV2 at Offset from Data into the cache; &amp;Data[Offset] throws
            /// IndexOutOfRangeException for a slot beyond the array.
            /// </summary>
            public unsafe void Update()
            {
                fixed (byte* fixedArrayPointer = &dataEntries.Data[Offset])
                {
                    m_CurrentEntry = Marshal.PtrToStructure<EntryV2>((IntPtr)fixedArrayPointer);
                }
            }

            /// <summary>
            /// These getters read the cached struct, so they show the entry as of the last Update
            /// or SetData.
            /// </summary>
            public bool IsReference => m_CurrentEntry.IsReference;
            public nqDefectFileEntryType Type => m_CurrentEntry.CurrentEntryType;
            public long DefectFilmPosition => m_CurrentEntry.DefectFilmPosition;

            public int CurrentEntryNumber => m_CurrentEntry.CurrentEntryNumber;
            public ulong CurrentProcessedLine => m_CurrentEntry.CurrentProcessedLine;
            public int CurrentRepeatNumber => m_CurrentEntry.CurrentRepeatNumber;

            public int CurrentReferenceNumber => m_CurrentEntry.ReferenceEntryNumber;

            public LaneType DefectiveLanes => m_CurrentEntry.DefectiveLanes;

            /// <summary>
            /// Appends the current slot's bytes from Data at the file's current position, which in
            /// write mode is just after the previous entry. It sends the buffer, not the cache, so
            /// SetData must run first.
            /// </summary>
            internal unsafe uint Write(KernelFile file)
            {
                long writtenLength;

                int eSize = Marshal.SizeOf<EntryV2>();

                fixed (byte* fixedArrayPointer = &dataEntries.Data[Offset])
                {
                    // A short write throws IOException before the cursor and counters move, so the
                    // counts do not include a partly written entry.
                    if (!file.WriteFile((IntPtr)fixedArrayPointer, eSize, out writtenLength) || (writtenLength != eSize))
                    {
                        throw new IOException("Write index file entry failed: not all data are successfully written!");
                    }
                    return (uint)writtenLength;
                }
            }

            /// <summary>
            /// Fills the cached entry and marshals it into Data at the cursor position; it touches
            /// neither the file nor any counter.
            /// </summary>
            internal unsafe void SetData(nqDefectFileEntryType aCurrentEntryType,
                ulong aCurrentProcessedLine, int aCurrentRepeatNumber,
                long aDefectFilmIndex,
                LaneType aDefectiveLanes,
                LaneType aMediumDefectiveLanes, LaneType aLargeDefectiveLanes,
                int aReferenceEntryNumber)
            {
                // The entry number is set to the slot index, which is what Scan later verifies.
                m_CurrentEntry.CurrentEntryNumber = CurrentIndex;
                m_CurrentEntry.CurrentEntryType = aCurrentEntryType;
                m_CurrentEntry.CurrentProcessedLine = aCurrentProcessedLine;
                m_CurrentEntry.CurrentRepeatNumber = aCurrentRepeatNumber;
                m_CurrentEntry.DefectiveLanes = aDefectiveLanes;
                m_CurrentEntry.DefectFilmPosition = aDefectFilmIndex;
                m_CurrentEntry.ReferenceEntryNumber = aReferenceEntryNumber;
                m_CurrentEntry.MediumDefectiveLanesMask = aMediumDefectiveLanes;
                m_CurrentEntry.LargeDefectiveLanesMask = aLargeDefectiveLanes;
                m_CurrentEntry.Reserved0 = 0;
                fixed (byte* fixedArrayPointer = &dataEntries.Data[Offset])
                {
                    Marshal.StructureToPtr(m_CurrentEntry, (IntPtr)fixedArrayPointer, false);
                }
            }
        }

        /// <summary>
        /// Mirror of the on-disk header: the public fields are edited by the outer class, Write
        /// copies them into IndexHeaderV1 and Read fills them from it.
        /// </summary>
        public class HeaderData
        {
            private IndexHeaderV1 header;

            public int indexFileCurrentVersion = CURRENT_HEADER_VERSION;
            /// <summary>
            /// Marshalled size of IndexHeaderV1 with Pack = 4; entries start right after this many
            /// bytes.
            /// </summary>
            public int indexFileHeaderSize = Marshal.SizeOf<IndexHeaderV1>();

            public int indexFileEntrySize = DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE;

            /// <summary>
            /// Running byte count of header plus entries written; the outer class adds each Write's
            /// result and ResetToRepeat recomputes it.
            /// </summary>
            public long indexFileTotalSize;

            public int indexFileTotalNumberOfEntries;
            public int indexFileNumberOfReferenceEntries;
            public int indexFileNumberOfDefectEntries;

            /// <summary>
            /// The ticks carry no DateTimeKind, and ToLocalTime treats an unspecified kind as UTC.
            /// </summary>
            public DateTime indexFileLocalTime => indexFileUtcTime.ToLocalTime();
            public DateTime indexFileUtcTime
            {
                // Stored as raw ticks so the value round-trips through the 64-bit header field.
                get => new DateTime(indexFileUtcTimeTicks);
                set => indexFileUtcTimeTicks = value.Ticks;
            }
            public long indexFileUtcTimeTicks { get; private set; }

            /// <summary>
            /// Writes the header at the file's current position and returns the byte count; the
            /// caller chooses the position, as WriteAtBegin does.
            /// </summary>
            internal uint Write(KernelFile file)
            {
                header.HeaderSize = indexFileHeaderSize;
                header.HeaderVersion = indexFileCurrentVersion;
                header.EntrySize = indexFileEntrySize;
                header.IndexFileUtcTimeTicks = indexFileUtcTimeTicks;
                header.IndexFileTotalSize = indexFileTotalSize;
                header.IndexFileTotalNumberOfEntries = indexFileTotalNumberOfEntries;
                header.IndexFileNumberOfReferenceEntries = indexFileNumberOfReferenceEntries;
                header.IndexFileNumberOfDefectEntries = indexFileNumberOfDefectEntries;
                header.Reserved0 = 0;
                header.Reserved1 = 0;
                // The struct is marshalled into native memory so WriteFile gets a pointer to its
                // bytes.
                using (var sHeader = new StructurePtr<IndexHeaderV1>(header))
                {
                    long writtenLength;

                    // HeaderSize bytes are written, which equals the struct size unless
                    // indexFileHeaderSize was changed.
                    if (!file.WriteFile(sHeader.DataPointer, header.HeaderSize, out writtenLength) || (writtenLength != header.HeaderSize))
                    {
                        throw new IOException("Write index file header failed: not all data are successfully written!");
                    }
                    return (uint)writtenLength;
                }
            }

            /// <summary>
            /// Rewrites the header at offset 0 and moves the file pointer back to where it was, so
            /// appending entries continues after the last one.
            /// </summary>
            internal uint WriteAtBegin(KernelFile file)
            {
                long bakOffsetPosition;
                // A zero move relative to the current position only reports that position for the
                // restore below.
                file.SetFilePointerEx(0, out bakOffsetPosition, Kernel32.MoveMethod.FILE_CURRENT);

                long offsetPosition;
                file.SetFilePointerEx(0, out offsetPosition, Kernel32.MoveMethod.FILE_BEGIN);

                uint writtenLength = Write(file);

                file.SetFilePointerEx(bakOffsetPosition, out offsetPosition, Kernel32.MoveMethod.FILE_BEGIN);

                return writtenLength;
            }

            /// <summary>
            /// Reads one IndexHeaderV1 from the current position, which must be the start of the
            /// file, and copies its fields into the public fields.
            /// </summary>
            internal uint Read(KernelFile file)
            {
                using (var sHeader = new StructurePtr<IndexHeaderV1>())
                {
                    long offsetPosition;
                    file.SetFilePointerEx(0, out offsetPosition, Kernel32.MoveMethod.FILE_CURRENT);
                    long readLength;
                    if (!file.ReadFile(sHeader.DataPointer, Marshal.SizeOf<IndexHeaderV1>(), out readLength) || (readLength != Marshal.SizeOf<IndexHeaderV1>()))
                    {
                        throw new IOException("Read index file header failed: not all data are successfully read!");
                    }
                    header = sHeader.Data;
                    indexFileHeaderSize = header.HeaderSize;
                    indexFileCurrentVersion = header.HeaderVersion;
                    indexFileEntrySize = header.EntrySize;
                    indexFileUtcTimeTicks = header.IndexFileUtcTimeTicks;
                    indexFileTotalSize = header.IndexFileTotalSize;
                    // The 64-bit counts are narrowed to int to match the int-based entry buffer.
                    indexFileTotalNumberOfEntries = (int)header.IndexFileTotalNumberOfEntries;
                    indexFileNumberOfReferenceEntries = (int)header.IndexFileNumberOfReferenceEntries;
                    indexFileNumberOfDefectEntries = (int)header.IndexFileNumberOfDefectEntries;
                    return (uint)readLength;
                }
            }


            /// <summary>
            /// Pack = 4 fixes the header's byte layout; Write and Read both depend on it matching
            /// the file.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            private struct IndexHeaderV1
            {
                public Int32 HeaderSize;
                public Int32 HeaderVersion;
                public Int32 EntrySize;
                public Int64 IndexFileUtcTimeTicks;
                public Int64 IndexFileTotalSize;
                public Int64 IndexFileTotalNumberOfEntries;
                public Int64 IndexFileNumberOfReferenceEntries;
                public Int64 IndexFileNumberOfDefectEntries;
                public UInt64 Reserved0;
                public UInt64 Reserved1;
            }

            /// <summary>
            /// Files with a lower version store entries as EntryV1 and are converted on read.
            /// </summary>
            public const int CURRENT_HEADER_VERSION = 2;
        }

        #endregion

        #region Constructor/Destructor

        private const string defaultFileExtension = ".tdi";

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The header is rewritten whenever a write handle exists, also on the finalizer path; the
        /// handle is closed only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (indexFileWritable != null)
                {
                    indexFileHeader.WriteAtBegin(indexFileWritable);
                }
                if (disposing)
                {
                    if (indexFileWritable != null)
                    {
                        indexFileWritable.Dispose();
                        indexFileWritable = null;
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Exceptions are swallowed so a failing header write does not escape the finalizer thread.
        /// </summary>
        ~nqDefectIndexFile()
        {
            try
            {
               Dispose(false);
            }
            catch
            { }
        }

        /// <summary>
        /// Publishes the current counts to the file before Dispose; returns the header bytes
        /// written, or 0 when there is no write handle.
        /// </summary>
        public uint UpdateHeader()
        {
            if (indexFileWritable != null)
            {
                return indexFileHeader.WriteAtBegin(indexFileWritable);
            }
            return 0;
        }

        #endregion

        #region Public Members

        public int MaxNumberOfEntries => indexFileEntries.maxNumberOfEntries;

        /// <summary>
        /// Slot of the latest reference written by this instance; defect entries store it as their
        /// ReferenceEntryNumber. It starts at 0.
        /// </summary>
        private int currentIndexOfReferenceEntry;

        public int IndexFileEntrySize => indexFileEntries.indexFileEntrySize;

        public int TotalNumberOfEntries
        {
            get => indexFileHeader.indexFileTotalNumberOfEntries;
            // Updates the header count and the buffer's available total together; the cursors
            // bound their moves by the buffer's total.
            set => indexFileHeader.indexFileTotalNumberOfEntries = indexFileEntries.TotalNumberOfEntriesAvailable = value;
        }
        public int NumberOfReferenceEntries => indexFileHeader.indexFileNumberOfReferenceEntries;

        public int NumberOfDefectEntries => indexFileHeader.indexFileNumberOfDefectEntries;

        public HeaderData Header => indexFileHeader;

        public DefectIndexEntryData CurrentEntry => indexFileEntry;

        public byte[] IndexData => indexFileEntries.Data;

        #endregion

        #region Constructor

        /// <summary>
        /// Write mode: creates or overwrites the .tdi file, allocates the buffer for
        /// aMaxNumberOfEntries entries and writes the initial header so entries follow it. aUtcNow
        /// fixes the header timestamp; without it the current UTC time is used.
        /// </summary>
        public nqDefectIndexFile(string aFilePath, string aFileName, int aMaxNumberOfEntries, DateTime? aUtcNow = null)
        {
            Mode = nqDefectIndexFileMode.ifmWrite;

            indexFileName = Path.ChangeExtension(Path.Combine(aFilePath, aFileName), defaultFileExtension);

            indexFileHeader = new HeaderData();

            indexFileEntries = new IndexEntriesData(aMaxNumberOfEntries);

            indexFileEntry = new DefectIndexEntryData(indexFileEntries, 0);
            randomFileEntry = new DefectIndexEntryData(indexFileEntries, 0);

            indexFileHeader.indexFileUtcTime = aUtcNow ?? (indexFileHeader.indexFileUtcTime = DateTime.UtcNow);

            indexFileWritable = new KernelFile();
            // CREATE_ALWAYS truncates any existing file, and FILE_SHARE_READ lets readers open it
            // while it is being written.
            indexFileWritable.CreateFile(indexFileName,
                Kernel32.EFileAccess.GenericWrite,
                Kernel32.EFileShare.FILE_SHARE_READ,
                Kernel32.ECreationDisposition.CREATE_ALWAYS,
                Kernel32.EFileAttributes.Normal);

            // Leaves the file pointer right after the header, where the first entry is appended.
            WriteHeader();
        }

        /// <summary>
        /// Read mode: loads the header and all entries from an existing file, then closes it. The
        /// buffer's capacity equals the header's entry count, so the instance holds exactly the
        /// stored entries.
        /// </summary>
        public nqDefectIndexFile(string aFilePath, string aFileName)
        {
            Mode = nqDefectIndexFileMode.ifmRead;

            indexFileName = Path.ChangeExtension(Path.Combine(aFilePath, aFileName), defaultFileExtension);

            indexFileHeader = new HeaderData();

            using (KernelFile indexFileReadable = new KernelFile())
            {
                // FILE_SHARE_WRITE allows opening a file that a writer still has open.
                indexFileReadable.CreateFile(indexFileName,
                    Kernel32.EFileAccess.GenericRead,
                    Kernel32.EFileShare.FILE_SHARE_READ | Kernel32.EFileShare.FILE_SHARE_WRITE,
                    Kernel32.ECreationDisposition.OPEN_EXISTING,
                    Kernel32.EFileAttributes.Normal);

                ReadHeader(indexFileReadable);

                indexFileEntries = new IndexEntriesData(indexFileHeader.indexFileTotalNumberOfEntries,
                                                indexFileHeader.indexFileEntrySize,
                                                indexFileHeader.indexFileCurrentVersion);
                indexFileEntries.Read(indexFileReadable, indexFileHeader.indexFileTotalNumberOfEntries);

                indexFileEntry = new DefectIndexEntryData(indexFileEntries, 0);
                randomFileEntry = new DefectIndexEntryData(indexFileEntries, 0);

                // These three checks compare counts rebuilt by Scan with those in the header and
                // throw on any difference. With zero entries Read skips Scan, so all counts stay 0
                // and match a header of zeros.
                if (indexFileEntries.TotalNumberOfEntriesAvailable != indexFileHeader.indexFileTotalNumberOfEntries)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of index file: total number {0} of available entries does not mach expected number {1}.",
                                    indexFileEntries.TotalNumberOfEntriesAvailable, indexFileHeader.indexFileTotalNumberOfEntries));
                }

                if (indexFileEntries.NumberOfReferenceEntriesAvailable != indexFileHeader.indexFileNumberOfReferenceEntries)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of index file: number {0} of available reference entries does not mach expected number {1}.",
                                    indexFileEntries.NumberOfReferenceEntriesAvailable, indexFileHeader.indexFileNumberOfReferenceEntries));
                }

                if (indexFileEntries.NumberOfDefectEntriesAvailable != indexFileHeader.indexFileNumberOfDefectEntries)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of index file: number {0} of available defect entries does not mach expected number {1}.",
                                    indexFileEntries.NumberOfDefectEntriesAvailable, indexFileHeader.indexFileNumberOfDefectEntries));
                }
            }
        }

        /// <summary>
        /// Shares the header and entry buffer with aReferenceInstance but has its own cursors and
        /// no file handle, so disposing it touches nothing on disk.
        /// </summary>
        private nqDefectIndexFile(nqDefectIndexFile aReferenceInstance)
        {
            Mode = nqDefectIndexFileMode.ifmShared;
            indexFileName = string.Empty;

            indexFileHeader = aReferenceInstance.indexFileHeader;
            indexFileEntries = aReferenceInstance.indexFileEntries;

            indexFileEntry = new DefectIndexEntryData(indexFileEntries, 0);
            randomFileEntry = new DefectIndexEntryData(indexFileEntries, 0);
        }

        /// <summary>
        /// Service mode: an empty in-memory buffer of the given capacity with no file; GotoAndRead
        /// skips the range check against the available total in this mode.
        /// </summary>
        public nqDefectIndexFile(int aMaxNumberOfEntries)
        {
            Mode = nqDefectIndexFileMode.ifmService;
            indexFileName = string.Empty;

            indexFileHeader = new HeaderData();

            indexFileEntries = new IndexEntriesData(aMaxNumberOfEntries);

            indexFileEntry = new DefectIndexEntryData(indexFileEntries, 0);
            randomFileEntry = new DefectIndexEntryData(indexFileEntries, 0);
        }

        public nqDefectIndexFile CreateSharedReadOnlyInstance()
        {
            return new nqDefectIndexFile(this);
        }

        #endregion

        #region Private Members

        private void WriteHeader()
        {
            // The header bytes are the first part of indexFileTotalSize.
            indexFileHeader.indexFileTotalSize += indexFileHeader.Write(indexFileWritable);
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Appends a reference entry at the write cursor: it points at its own slot and has zero
        /// lane masks. Later defect entries refer to this slot.
        /// </summary>
        protected internal void WriteReferenceEntry(ulong aCurrentProcessedLine, int aCurrentRepeatNumber, long aDefectFilmIndex)
        {
            CurrentEntry.SetData(nqDefectFileEntryType.dfeReference,
                                 aCurrentProcessedLine, aCurrentRepeatNumber,
                                 aDefectFilmIndex,
                                 (LaneType)0ul, (LaneType)0ul, (LaneType)0ul,
                                 CurrentEntry.CurrentIndex);

            // The file position advances in step with the cursor because each entry is appended
            // right after the previous one.
            indexFileHeader.indexFileTotalSize += CurrentEntry.Write(indexFileWritable);

            currentIndexOfReferenceEntry = CurrentEntry.CurrentIndex;

            // Next must succeed before any counter changes; an entry written into the last slot
            // (index capacity - 1) is stored in buffer and file, then this throws and the counts
            // stay as they were.
            if (!CurrentEntry.Next(true))
            {
                throw new Exception("Max number of entries for index file reached.");
            }

            indexFileEntries.IncrementAvailableTotalEntries();
            indexFileEntries.IncrementAvailableReferenceEntries();

            // The header total is incremented atomically because the remote-stream methods read
            // it; the other counters use plain increments.
            Interlocked.Increment(ref indexFileHeader.indexFileTotalNumberOfEntries);
            indexFileHeader.indexFileNumberOfReferenceEntries += 1;
        }

        /// <summary>
        /// Appends a defect entry linked to the latest reference written by this instance and
        /// returns the number of bytes written for it.
        /// </summary>
        protected internal long WriteDefectEntry(ulong aCurrentProcessedLine, int aCurrentRepeatNumber, long aDefectFilmIndex,
            LaneType aDefectiveLanes, LaneType aMediumDefectiveLanes, LaneType aLargeDefectiveLanes)
        {
            CurrentEntry.SetData(nqDefectFileEntryType.dfeDefect,
                                 aCurrentProcessedLine, aCurrentRepeatNumber,
                                 aDefectFilmIndex,
                                 aDefectiveLanes, aMediumDefectiveLanes, aLargeDefectiveLanes,
                                 currentIndexOfReferenceEntry);

            var defectIndexFileEntry = CurrentEntry.Write(indexFileWritable);
            indexFileHeader.indexFileTotalSize += defectIndexFileEntry;

            if (!CurrentEntry.Next(true))
            {
                throw new Exception("Max number of entries for index file reached.");
            }

            indexFileEntries.IncrementAvailableTotalEntries();
            indexFileEntries.IncrementAvailableDefectEntries();

            Interlocked.Increment(ref indexFileHeader.indexFileTotalNumberOfEntries);
            indexFileHeader.indexFileNumberOfDefectEntries += 1;

            return defectIndexFileEntry;
        }

        /// <summary>
        /// Drops trailing entries whose repeat number is at least aCurrentRepeatNumber, lowers the
        /// counters, truncates the file after the kept entries and puts the write cursor on the
        /// first freed slot. Returns false only when there are no entries.
        /// </summary>
        public bool ResetToRepeat(int aCurrentRepeatNumber)
        {
            int removedReferenceEntriesCount = 0;
            int removedDefectEntriesCount = 0;
            // Tracks how many references would remain, so the last remaining reference is not
            // counted as removed.
            int refEntriesCount = NumberOfReferenceEntries;
            if (CurrentEntry.SetIndex(TotalNumberOfEntries - 1))
            {
                CurrentEntry.Update();
                // Walks backwards from the last entry; entry 0 is not counted because the loop
                // stops at index 0.
                while ((CurrentEntry.CurrentRepeatNumber >= aCurrentRepeatNumber) && (CurrentEntry.CurrentIndex > 0))
                {
                    switch (CurrentEntry.Type)
                    {
                        case nqDefectFileEntryType.dfeReference:
                            // Example: entries R0 rep1, D1 rep1, R2 rep2, D3 rep2, D4 rep2 with
                            // target 2 count D4, D3, then R2 (two references, so one removed), and
                            // stop at D1 with rep1: 3 removed, total 5 becomes 2.
                            if (refEntriesCount > 1)
                            {
                                refEntriesCount -= 1;
                                removedReferenceEntriesCount += 1;
                            }
                            break;
                        case nqDefectFileEntryType.dfeDefect:
                            removedDefectEntriesCount += 1;
                            break;
                    }
                    if (!CurrentEntry.Previous())
                    {
                        break;
                    }
                    CurrentEntry.Update();
                }
                if ((removedReferenceEntriesCount + removedDefectEntriesCount) > 0)
                {
                    TotalNumberOfEntries -= (removedReferenceEntriesCount + removedDefectEntriesCount);
                    Header.indexFileNumberOfDefectEntries -= removedDefectEntriesCount;
                    Header.indexFileNumberOfReferenceEntries -= removedReferenceEntriesCount;
                    indexFileEntries.DecrementAvailableEntries(removedReferenceEntriesCount, removedDefectEntriesCount);
                }
                // Recomputed from counts, e.g. two kept entries give header size + 2 * entry size,
                // which is where the file is cut.
                indexFileHeader.indexFileTotalSize = indexFileHeader.indexFileHeaderSize + indexFileHeader.indexFileEntrySize * TotalNumberOfEntries;

                long moveToPosition;
                indexFileWritable.SetFilePointerEx(indexFileHeader.indexFileTotalSize, out moveToPosition, Kernel32.MoveMethod.FILE_BEGIN);
                // Truncates the file at the pointer, which stays there, so the next written entry
                // follows the last kept one.
                indexFileWritable.SetEndOfFile();

                // Last then Next(true) leaves the cursor on slot TotalNumberOfEntries, e.g. 2 in
                // the example above.
                CurrentEntry.Last();
                CurrentEntry.Update();
                // set index one beyond last entry => next writes will append to the file
                CurrentEntry.Next(true);
                return true;
            }
            return false;
        }

        private uint ReadHeader(KernelFile file)
        {
            return indexFileHeader.Read(file);
        }

        /// <summary>
        /// Returns the shared random cursor positioned on readIndex, or null when outside the
        /// available entries. The reference lookups return the same object, so a later call changes
        /// what an earlier result shows.
        /// </summary>
        internal DefectIndexEntryData GotoAndRead(int readIndex)
        {
            if (randomFileEntry.SetIndex(readIndex, Mode != nqDefectIndexFileMode.ifmService))
            {
                randomFileEntry.Update();
                return randomFileEntry;
            }
            return null;
        }

        /// <summary>
        /// Returns entry 0 if it is a reference, otherwise the entry it points to through
        /// ReferenceEntryNumber; null when empty.
        /// </summary>
        internal DefectIndexEntryData GetFirstReference()
        {
            if (!randomFileEntry.First())
            {
                return null;
            }

            randomFileEntry.Update();
            if (randomFileEntry.IsReference)
            {
                return randomFileEntry;
            }
            // The result of SetIndex is ignored; if the stored number is out of range the cursor
            // stays put and Update rereads the same entry.
            randomFileEntry.SetIndex(randomFileEntry.CurrentReferenceNumber);
            randomFileEntry.Update();
            return randomFileEntry;
        }

        /// <summary>
        /// Like GetFirstReference but starts from the last available entry, giving the reference
        /// the newest entry belongs to.
        /// </summary>
        internal DefectIndexEntryData GetLastReference()
        {
            if (!randomFileEntry.Last())
            {
                return null;
            }

            randomFileEntry.Update();
            if (randomFileEntry.IsReference)
            {
                return randomFileEntry;
            }
            randomFileEntry.SetIndex(randomFileEntry.CurrentReferenceNumber);
            randomFileEntry.Update();
            return randomFileEntry;
        }

        /// <summary>
        /// Number of entries already exported through the remote streams; the next export of new
        /// data starts at this entry.
        /// </summary>
        protected long mRemoteChanges;
        protected long mRemoteUpdateBitMask;

        /// <summary>
        /// Exports every available entry and resets the export position, so a following
        /// GetRemoteStreamOfNewData returns only entries added after this.
        /// </summary>
        public Stream GetRemoteStreamOfAllData()
        {
            mRemoteChanges = 0;

            long currentNumberOfEntries = indexFileHeader.indexFileTotalNumberOfEntries;
            long numberOfNewEntries = currentNumberOfEntries - mRemoteChanges;

            var dataStream = new MemoryStream();
            var binWriter = new BinaryWriter(dataStream);
            // Stream layout: a uint entry count, then, only when the count is positive, an int
            // entry size and count * size raw bytes in the EntryV2 layout.
            binWriter.Write((uint)numberOfNewEntries);
            if (numberOfNewEntries > 0)
            {
                // due to previous memory reservation of complete buffer with [max index file entries size]
                // we need to read specific indexes only
                var blockLength = (int)(DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE * numberOfNewEntries);
                binWriter.Write(DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE);
                // The slice starts at the first unexported entry; e.g. with 5 entries, 3 already
                // exported and stride S, it copies 2 * S bytes from offset 3 * S.
                using (var srcStream = new MemoryStream(IndexData, (int)(mRemoteChanges * DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE), blockLength))
                {
                    // Using the slice length as buffer size copies it in one pass; a zero length
                    // never reaches here because of the check above.
                    srcStream.CopyTo(binWriter.BaseStream, (int)srcStream.Length);
                }
                mRemoteChanges = currentNumberOfEntries;
            }
            // The returned stream's position is at its end after the writes, so a reader must seek
            // to 0 first.
            return dataStream;
        }

        /// <summary>
        /// Exports only entries added since the last export and advances the export position.
        /// </summary>
        public Stream GetRemoteStreamOfNewData()
        {
            long currentNumberOfEntries = indexFileHeader.indexFileTotalNumberOfEntries;
            long numberOfNewEntries = currentNumberOfEntries - mRemoteChanges;
            // If ResetToRepeat dropped the total below the exported count, the position moves back
            // to the total and a count of 0 is sent.
            if (numberOfNewEntries < 0)
            {
                mRemoteChanges = currentNumberOfEntries;
                numberOfNewEntries = 0;
            }

            var dataStream = new MemoryStream();
            var binWriter = new BinaryWriter(dataStream);
            binWriter.Write((uint)numberOfNewEntries);
            if (numberOfNewEntries > 0)
            {
                // due to previous memory reservation of complete buffer with [max index file entries size]
                // we need to read specific indexes only
                var blockLength = (int)(DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE * numberOfNewEntries);
                binWriter.Write(DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE);
                using (var srcStream = new MemoryStream(IndexData, (int)(mRemoteChanges * DefectIndexEntryData.INDEX_FILE_ENTRY_SIZE), blockLength))
                {
                    srcStream.CopyTo(binWriter.BaseStream, (int)srcStream.Length);
                }
                mRemoteChanges = currentNumberOfEntries;
            }
            return dataStream;
        }

        #endregion
    }
}
