/*
 * Reads and writes a defect file of inspection results, together with a matching index file, in
 * one of four modes chosen by the constructor: writer, shared reader of a live writer, standalone
 * reader, or service. The writer appends reference entries (reference image data) and defect
 * entries (blob data, defect areas and lane masks), adds each entry's start offset to the index
 * file, and keeps running counts and maxima in a header. UpdateHeaders and Dispose rewrite that
 * header at the start of the file. Readers find entries through the index file and read them into
 * the single CurrentEntry object, or walk the file in order with Rewind and ReadHeadersAndNext. A
 * shared reader shares the writer's header and entry counters, so it sees entries as they are
 * added, while the standalone reader scans every entry on open and throws when the defect file,
 * index file and header disagree.
 */
using Native;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeInterop;
using static TubeInterop.Kernel32;
using TubeRecorder.DefectFile.Index;
using TubeSpeedAlgorithms;
using TubeSystem;
using TubeUtilities;

namespace TubeRecorder.DefectFile
{
    /// <summary>
    /// Owns the defect file handles and the index file. Disposing closes them, and in writer mode
    /// the header is written first.
    /// </summary>
    public class nqDefectFile :IDisposable
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once by the constructor that built the instance.
        /// </summary>
        public enum nqDefectFileMode
        {
            fmRead,
            fmWrite,
            fmShared,
            fmService,
            EXCEPTION
        }
        public readonly nqDefectFileMode Mode;
        private bool disposed = false;

        /// <summary>
        /// Kept in step with the defect file: each written entry adds an index entry holding its
        /// start offset, and readers locate entries through it. Disposed together with this object.
        /// </summary>
        protected readonly nqDefectIndexFile indexFile;
        /// <summary>
        /// Opened only by the writer constructor, with CreateAlways and read sharing. Dispose and
        /// UpdateHeaders detect writer mode as this handle being set while defectFileReadOnly is
        /// null.
        /// </summary>
        private readonly KernelFile defectFileWritable;
        /// <summary>
        /// Opened by the three reading constructors with read and write sharing, so it can be
        /// opened while a writer still holds the file.
        /// </summary>
        private readonly KernelFile defectFileReadOnly;
        /// <summary>
        /// FilePath is the directory as given. fileName is the full name built from it, with the
        /// extension forced to .tdf in the writer and service constructors.
        /// </summary>
        public readonly string FilePath;
        private readonly string fileName;

        /// <summary>
        /// Holds the counts, maxima and file size that are written at the start of the file. A
        /// shared reader holds the writer's same object. Null in service mode.
        /// </summary>
        private readonly DefectFileHeader defectFileHeader;
        /// <summary>
        /// Entry counters plus the cursor used by sequential reads and writes. In a shared reader
        /// it is a view on the writer's counters.
        /// </summary>
        private readonly DefectEntriesData defectFileEntries;
        /// <summary>
        /// Single reusable entry buffer: every read and write goes through it, so its contents
        /// belong to the last call that used it.
        /// </summary>
        private readonly DefectFileEntryData defectFileEntry;
        /// <summary>
        /// Entry index of the most recent reference written; each later defect entry records it as
        /// its reference.
        /// </summary>
        private uint currentIndexOfReferenceEntry;
        /// <summary>
        /// Stored from the writer constructor and zero in service mode.
        /// </summary>
        private readonly uint referenceWidthInPixels;
        private readonly uint referenceHeightInPixels;
        /// <summary>
        /// Processed line and repeat of the last reference written. ulong.MaxValue means none yet,
        /// so the first reference differs from it and gets written.
        /// </summary>
        private ulong currentReferenceProcessedLine = ulong.MaxValue;
        private ulong currentReferenceRepeatNumber = ulong.MaxValue;
        /// <summary>
        /// Both settings are looked up in the settings registry when the object is created. The as
        /// casts give null when the registry returns another type.
        /// </summary>
        private TubeContracts.Configuration.IInspectionSettings m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as TubeContracts.Configuration.IInspectionSettings;
        private TubeContracts.Configuration.IDefectViewEnhancementSettings m_DefectViewEnhancementSettings = ServiceExtensions.Settings[SettingsType.DefectViewEnhancement] as TubeContracts.Configuration.IDefectViewEnhancementSettings;



        /// <summary>
        /// Entry counters in one of two forms. The constructor taking a count builds an owner whose
        /// counts and limit are its own. The constructor taking another instance builds a view
        /// whose count properties read and write the owner's fields, while _currentEntryIndex stays
        /// per instance, so each reader walks the writer's entries with its own cursor.
        /// </summary>
        internal class DefectEntriesData
        {
            /// <summary>
            /// Limit set by the owner constructor; a view leaves it at zero.
            /// </summary>
            private readonly uint maxNumberOfEntries;
            private readonly bool isShared;
            private readonly DefectEntriesData sharedObject;
            /// <summary>
            /// Cursor: index of the entry that the next sequential read or write uses. Internal so
            /// that Rewind can reset it directly.
            /// </summary>
            internal uint _currentEntryIndex;
            private ulong _availableTotalNumberOfEntries;
            private ulong _availableNumberOfReferenceEntries;
            private ulong _availableNumberOfDefectEntries;
            /// <summary>
            /// Limit used by MoveNext and Append. The owner returns its fixed maximum, and a view
            /// returns the owner's current total, so a reader's cursor can't pass what has been
            /// written. Example: with 5 entries written, a view's cursor moves from 4 to 5, and a
            /// MoveNext at 5 throws.
            /// </summary>
            internal ulong MaxNumberOfEntriesAvailable
            {
                get
                {
                    if (!isShared)
                    {
                        return sharedObject.maxNumberOfEntries;
                    }
                    return sharedObject._availableTotalNumberOfEntries;
                }
            }
            /// <summary>
            /// These three counts always go to the owner's fields; for an owner, sharedObject is
            /// the instance itself.
            /// </summary>
            internal ulong TotalNumberOfEntriesAvailable
            {
                get
                {
                    return sharedObject._availableTotalNumberOfEntries;
                }
                set
                {
                    sharedObject._availableTotalNumberOfEntries = value;
                }
            }
            internal ulong NumberOfReferenceEntriesAvailable
            {
                get
                {
                    return sharedObject._availableNumberOfReferenceEntries;
                }
                set
                {
                    sharedObject._availableNumberOfReferenceEntries = value;
                }
            }
            internal ulong NumberOfDefectEntriesAvailable
            {
                get
                {
                    return sharedObject._availableNumberOfDefectEntries;
                }
                set
                {
                    sharedObject._availableNumberOfDefectEntries = value;
                }
            }
            internal uint CurrentEntryIndex
            {
                get
                {
                    return _currentEntryIndex;
                }
            }
            /// <summary>
            /// True while the cursor is below the owner's total count. ReadHeadersAndNext stops
            /// when it turns false.
            /// </summary>
            internal bool CurrentIndexAvailable
            {
                get
                {
                    return ((_currentEntryIndex >= 0) && (_currentEntryIndex < TotalNumberOfEntriesAvailable));
                }
            }

            /// <summary>
            /// View form: shares the counts of aSharedObject, and maxNumberOfEntries stays 0.
            /// </summary>
            internal DefectEntriesData(DefectEntriesData aSharedObject)
            {
                sharedObject = aSharedObject;
                isShared = true;
            }
            /// <summary>
            /// Owner form: points sharedObject at itself so the count properties reach this
            /// instance's own fields.
            /// </summary>
            internal DefectEntriesData(uint aMaxNumberOfEntries)
            {
                maxNumberOfEntries = aMaxNumberOfEntries;
                sharedObject = this;
            }


            /// <summary>
            /// Walks the entries after the header in file order, reading each header and skipping
            /// its data, and checks each one against the index entry at the same position. Counts
            /// reference and defect entries and records the largest data sizes and reference
            /// columns and rows, so the caller can compare them with the header. The file pointer
            /// must be at aHeaderSizeRead, because entry offsets are tracked by adding entry sizes
            /// to it. Throws on the first inconsistency and ends with the cursor back at 0.
            /// </summary>
            internal void ScanEntries(KernelFile file, long aHeaderSizeRead, nqDefectIndexFile indexFile, int totalNumberOfEntries, out int maxSizeOfStoredBlobsData, out int maxSizeOfStoredReferenceData, out int referenceEntryMaxColumnsInUse, out int referenceEntryMaxRowsInUse)
            {

                // Counts restart from zero. This runs on the owner, so the fields are its own.
                _availableTotalNumberOfEntries = 0;
                _availableNumberOfReferenceEntries = 0;
                _availableNumberOfDefectEntries = 0;

                maxSizeOfStoredBlobsData = maxSizeOfStoredReferenceData = referenceEntryMaxColumnsInUse = referenceEntryMaxRowsInUse = 0;
                
                DefectFileEntryData readValues = new DefectFileEntryData(false, false);
                // Running offset of the current entry. It starts right after the header and grows
                // by each entry's size; for example, a 512-byte header and a 1000-byte first entry
                // put the second entry at 1512.
                long currentEntryOffset = aHeaderSizeRead;
                MoveToFirst();
                int entryIdx = 0;
                bool indexFileReachEndBeforeDefectFile = false;
                while (entryIdx < totalNumberOfEntries)
                {
                    long potentionalPost = currentEntryOffset;
                    readValues.ReadEntryHeaders(file);
                    readValues.SkipData(file);
                    long potentionalNextPost = potentionalPost + readValues.CurrentEntrySize;
     
                    // MoveNext is bounded by maxNumberOfEntries, which the reading constructor
                    // sets to the header's total. That allows exactly totalNumberOfEntries moves.
                    MoveNext();
                    // Set at the end of the previous pass when the index file had no next entry.
                    // It is checked only when another defect entry is due, so running out after
                    // the last entry is fine.
                    if (indexFileReachEndBeforeDefectFile)
                    {
                        throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry for current defect entry with number {0} is not available.", entryIdx));
                    }

                    //  Assert order of entries in both file

                    //  Assert equality of defect Data

                    indexFile.CurrentEntry.Update();

                    // The offset passed is the one summed in this loop, so the index entry's
                    // stored position must equal the actual start of the entry.
                    CheckEntryConsistency(indexFile.CurrentEntry, readValues, entryIdx, currentEntryOffset);

                    _availableTotalNumberOfEntries++;

                    // Reference entries feed only the reference maxima, and defect entries only
                    // the blob maximum.
                    if (readValues.IsReference)
                    {
                        _availableNumberOfReferenceEntries++;

                        if (maxSizeOfStoredReferenceData < readValues.ReferenceAndDefectSize)
                        maxSizeOfStoredReferenceData = readValues.ReferenceAndDefectSize;

                        if (referenceEntryMaxColumnsInUse < readValues.AssociatedReferenceColumnsInUse)
                            referenceEntryMaxColumnsInUse = readValues.AssociatedReferenceColumnsInUse;

                        if (referenceEntryMaxRowsInUse < readValues.AssociatedReferenceRowsInUse)
                            referenceEntryMaxRowsInUse = readValues.AssociatedReferenceRowsInUse;
                    }
                    else
                    {
                        _availableNumberOfDefectEntries++;

                        if (maxSizeOfStoredBlobsData < readValues.ReferenceAndDefectSize)
                        maxSizeOfStoredBlobsData = readValues.ReferenceAndDefectSize;
                    }
                    entryIdx++;
                    currentEntryOffset = potentionalNextPost;
                    // Advances the index file for the next pass; false means it has no further
                    // entries.
                    indexFileReachEndBeforeDefectFile = !indexFile.CurrentEntry.Next(false);

                }
                // Leaves the cursor at the first entry for later sequential reads.
                MoveToFirst();
            }
            /// <summary>
            /// Throws when an index entry and the entry read from the defect file disagree on
            /// number, type, start offset, processed line or repeat, or on defective lanes for
            /// entry version 1 and above, or when the entry number differs from idx. readSize is
            /// the expected start offset of the entry, not a size.
            /// </summary>
            internal void CheckEntryConsistency(nqDefectIndexFile.DefectIndexEntryData indexFileEntry, DefectFileEntryData CurrentEntry, int idx, long readSize)
            {
                if (indexFileEntry.CurrentEntryNumber != (int)CurrentEntry.CurrentEntryNumber)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry has index {0} but defect entry has index {1} for entry with number {2}.", indexFileEntry.CurrentEntryNumber, CurrentEntry.CurrentEntryNumber, idx));
                }
                if (indexFileEntry.Type != CurrentEntry.Type)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry has type {0} but defect entry has type {1} for entry with number {2}.", indexFileEntry.Type, CurrentEntry.Type, idx));
                }
                if (indexFileEntry.DefectFilmPosition != readSize)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry references position {0} but defect entry has position {1} for entry with number {2}.", indexFileEntry.DefectFilmPosition, readSize, idx));
                }
                if (indexFileEntry.CurrentProcessedLine != CurrentEntry.CurrentProcessedLine)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry references processed line {0} but defect entry references processed line {1} for entry with number {2}.", indexFileEntry.CurrentProcessedLine, CurrentEntry.CurrentProcessedLine, idx));
                }
                if (indexFileEntry.CurrentRepeatNumber != (int)CurrentEntry.CurrentRepeatNumber)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry references processed repeat {0} but defect entry references processed repeat {1} for entry with number {2}.", indexFileEntry.CurrentRepeatNumber, CurrentEntry.CurrentRepeatNumber, idx));
                }
                if ((CurrentEntry.Version >= 1) && ((ulong)indexFileEntry.DefectiveLanes != (ulong)CurrentEntry.DefectiveLanes))
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: index entry has defective lanes code {0} but defect has defective lanes code {1} for entry with number {2}.", indexFileEntry.DefectiveLanes, CurrentEntry.DefectiveLanes, idx));
                }

                // idx is the number the caller expects: the loop counter in ScanEntries, the
                // requested index in ReadDefectEntry, the reference number in ReadReferenceEntry.
                if (CurrentEntry.CurrentEntryNumber != (ulong)idx)
                {
                    throw new Exception(string.Format("Inconsistence detected during scan of defect file: entry number does not mach expected number."));
                }
            }
            /// <summary>
            /// Only the cursor moves back; the counts are unchanged.
            /// </summary>
            internal void MoveToFirst()
            {
                _currentEntryIndex = 0;
            }
            /// <summary>
            /// Throws when the cursor is already at the limit. Example: with limit 3, a cursor at 2
            /// moves to 3, and the next call throws.
            /// </summary>
            internal void MoveNext()
            {
                if (_currentEntryIndex >= MaxNumberOfEntriesAvailable)
                {
                    throw new Exception(string.Format("Max number of entries for defect file reached."));
                }
                _currentEntryIndex += 1;
            }
            /// <summary>
            /// Uses this instance's own fields, so it applies to the owner. The writer calls it
            /// after MoveNext for each entry.
            /// </summary>
            internal void IncrementAvailableTotalEntries()
            {
                if (_availableTotalNumberOfEntries >= maxNumberOfEntries)
                {
                    throw new Exception(string.Format("Max number of entries for defect file reached."));
                }
                _availableTotalNumberOfEntries += 1;
            }
            /// <summary>
            /// Puts the cursor at the end of the written entries so that the next write goes there.
            /// ResetToRepeat calls it after restoring the counts. Throws when the file is already
            /// full.
            /// </summary>
            internal void Append()
            {
                if (_availableTotalNumberOfEntries >= MaxNumberOfEntriesAvailable)
                {
                    throw new Exception(string.Format("Max number of entries for defect file reached."));
                }
                _currentEntryIndex = (uint)_availableTotalNumberOfEntries;
            }

            /// <summary>
            /// The check adds reference and defect counts together against one limit, so both kinds
            /// share a single budget of entries.
            /// </summary>
            internal void IncrementAvailableReferenceEntries()
            {
                if (_availableNumberOfReferenceEntries + _availableNumberOfDefectEntries >= maxNumberOfEntries)
                {
                    throw new Exception(string.Format("Max number of reference entries for defect file reached."));
                }
                _availableNumberOfReferenceEntries += 1;
            }
            internal void IncrementAvailableDefectEntries()
            {
                if (_availableNumberOfReferenceEntries + _availableNumberOfDefectEntries >= maxNumberOfEntries)
                {
                    throw new Exception(string.Format("Max number of reference defect for defect file reached."));
                }
                _availableNumberOfDefectEntries += 1;
            }
        }
        /// <summary>
        /// Dispose pattern: releases everything and suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only once. In writer mode the header is written back to the start of the file
        /// before closing, so the final counts and size are saved; this also happens on the
        /// finalizer path. Handles and the index file are disposed only on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (defectFileWritable != null && defectFileReadOnly == null)
                {
                    defectFileHeader.WriteAtBegin(defectFileWritable);
                }
                if (disposing)
                {
                    if (defectFileWritable != null)
                        defectFileWritable.Dispose();
                    if (defectFileReadOnly != null)
                        defectFileReadOnly.Dispose();
                    if (indexFile != null)
                        indexFile.Dispose();
                }

                disposed = true;
            }
        }
        /// <summary>
        /// Finalizer path: writes the header as above but does not dispose the handles or the index
        /// file.
        /// </summary>
        ~nqDefectFile()
        {
            Dispose(false);
        }
        /// <summary>
        /// This and the other header-backed properties read defectFileHeader, which is null in
        /// service mode.
        /// </summary>
        public uint NumberOfActiveLanes
        {
            get
            {
                return defectFileHeader.ActiveLanes;
            }
        }
        /// <summary>
        /// Header count cast to int, since ScanEntries and the index file work with int counts.
        /// </summary>
        public int TotalNumberOfEntries
        {
            get
            {
                return (int)defectFileHeader.TotalEntries;
            }
        }

        public ulong NumberOfReferenceEntries
        {
            get
            {
                return defectFileHeader.ReferenceEntries;
            }
        }
        public ulong NumberOfDefectEntries
        {
            get
            {
                return defectFileHeader.DefectEntries;
            }
        }
        public uint MaxColumns
        {
            get
            {
                return defectFileHeader.ReferenceEntryMaxColumns;
            }
        }
        public uint MaxRows
        {
            get
            {
                return defectFileHeader.ReferenceEntryMaxRows;
            }
        }
        public DefectFileHeader Header
        {
            get
            {
                return defectFileHeader;
            }
        }
        public DefectFileEntryData CurrentEntry
        {
            get
            {
                return defectFileEntry;
            }
        }
        public uint MaxSizeOfStoredBlobsData
        {
            get
            {
                return defectFileHeader.MaxBlobSize;
            }
        }
        public uint MaxSizeOfStoredReferenceData
        {
            get
            {
                return defectFileHeader.MaxReferenceSize;
            }
        }

        /// <summary>
        /// Bytes written so far, header included. Each write adds to it, and ResetToRepeat sets it
        /// to the truncation point.
        /// </summary>
        public long TotalSize
        {
            get
            {
                return defectFileHeader.FileSize;
            }
        }
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// fileName already contains FilePath. Path.Combine returns fileName unchanged when it is
        /// rooted, and the directory of the resulting full path is returned.
        /// </summary>
        public string RealFilePath
        {
            get
            {
                return Path.GetDirectoryName(Path.GetFullPath(Path.Combine(FilePath, FileName)));
            }
        }

        /// <summary>
        /// Repeat of the last reference written by this instance. Before any reference is written
        /// it is ulong.MaxValue cast to int, which is -1 in an unchecked context.
        /// </summary>
        public int LastReferenceRepeat
        {
            get
            {
                return (int)currentReferenceRepeatNumber;
            }
        }

        /// <summary>
        /// Writer constructor: creates or truncates &lt;name&gt;.tdf and writes the initial header,
        /// so FileSize starts at the header size, then creates the index file with the same UTC
        /// time. aUtcNow fixes the header time; without it the current UTC time is used. Throws
        /// ArgumentException carrying the Win32 reason when the file can't be created.
        /// </summary>
        public nqDefectFile(string aFilePath, string aFileName, uint aMaxNumberOfEntries, uint aNumberOfActiveLanes, uint aReferenceEntryWidthInPixels, uint aReferenceEntryHeightInPixels, DateTime? aUtcNow = null)
        {
            Mode = nqDefectFileMode.fmWrite;

            referenceWidthInPixels = aReferenceEntryWidthInPixels;
            referenceHeightInPixels = aReferenceEntryHeightInPixels;
            FilePath = aFilePath;
            // The extension is replaced with .tdf whatever the given name carries; for example,
            // roll1.dat becomes roll1.tdf inside aFilePath.
            fileName = Path.ChangeExtension(Path.Combine(aFilePath, aFileName), ".tdf");
            defectFileHeader = new DefectFileHeader(aNumberOfActiveLanes, aReferenceEntryWidthInPixels, aReferenceEntryHeightInPixels);
            defectFileEntries = new DefectEntriesData(aMaxNumberOfEntries);
            defectFileEntry = new DefectFileEntryData(true, true);
            defectFileHeader.UtcTime = (aUtcNow != null) ? (DateTime)aUtcNow : DateTime.UtcNow;
            defectFileWritable = new KernelFile();
            // Read sharing lets the shared and reading constructors open the file while it is
            // being written.
            if (!defectFileWritable.CreateFile(fileName, TubeInterop.Kernel32.EFileAccess.GenericWrite | TubeInterop.Kernel32.EFileAccess.GenericRead, TubeInterop.Kernel32.EFileShare.Read, TubeInterop.Kernel32.ECreationDisposition.CreateAlways, TubeInterop.Kernel32.EFileAttributes.Normal))
            {
                var reason = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                throw new ArgumentException(string.Format("File '{0}' can't be opened for Write: {1}", fileName, reason));
            }
            // The header goes at offset 0, and the first entry follows it.
            WriteHeader(defectFileWritable);
            indexFile = new nqDefectIndexFile(aFilePath, aFileName, (int)aMaxNumberOfEntries, defectFileHeader.UtcTime);
        }
        /// <summary>
        /// Shared reader of a live writer: takes the writer's header object and counters, so counts
        /// and sizes follow the writer, and opens its own read handle and its own read-only index
        /// instance. Its cursor starts at 0 and its file pointer right after the header.
        /// </summary>
        public nqDefectFile(nqDefectFile aReferenceInstance)
        {
            Mode = nqDefectFileMode.fmShared;
            FilePath = aReferenceInstance.FilePath;
            fileName = aReferenceInstance.fileName;
            defectFileHeader = aReferenceInstance.defectFileHeader;
            defectFileReadOnly = new KernelFile();
            // Write sharing is needed because the writer keeps write access to the same file.
            defectFileReadOnly.CreateFile(fileName, TubeInterop.Kernel32.EFileAccess.GenericRead, TubeInterop.Kernel32.EFileShare.Read | TubeInterop.Kernel32.EFileShare.Write, TubeInterop.Kernel32.ECreationDisposition.OpenExisting, TubeInterop.Kernel32.EFileAttributes.Normal);
            defectFileEntries = new DefectEntriesData(aReferenceInstance.defectFileEntries);
            indexFile = aReferenceInstance.indexFile.CreateSharedReadOnlyInstance();
            long headerSizeRead;
            // Positions the read handle at the first entry, and throws when that offset can't be
            // reached.
            defectFileReadOnly.SetFilePointerEx(defectFileHeader.FileHeaderSize, out headerSizeRead, TubeInterop.Kernel32.MoveMethod.Begin);
            if (headerSizeRead != defectFileHeader.FileHeaderSize)
            {
                throw new Exception("Defect file: can't reach position after the header - file has no entries or is corrupted.");
            }
            defectFileEntry = new DefectFileEntryData(true, true);
        }
        /// <summary>
        /// Opens the file, reads only its header and closes it. Read errors are caught and ignored,
        /// so when the file can't be opened or the read throws, the header of a new
        /// DefectFileHeader(0, 0, 0) is returned instead.
        /// </summary>
        public static DefectFileHeaderStruct ReadHeader(string fileName)
        {
                var fileheader = new DefectFileHeader(0, 0, 0);
                
                var defectFileReadOnly = new KernelFile();
                
                if (defectFileReadOnly.CreateFile(fileName, TubeInterop.Kernel32.EFileAccess.GenericRead, TubeInterop.Kernel32.EFileShare.Read | TubeInterop.Kernel32.EFileShare.Write, TubeInterop.Kernel32.ECreationDisposition.OpenExisting, TubeInterop.Kernel32.EFileAttributes.Normal))
                {
                    try
                    {
                        fileheader.Read(defectFileReadOnly);
                    }
                    catch
                    { }
                    finally
                    {
                        defectFileReadOnly.Dispose();
                    }
                }

                return fileheader.Header;
            
        }

        /// <summary>
        /// Standalone reader: opens dir/file as given with no extension change, reads the header
        /// and opens the index file, and checks that both agree on the counts. It then scans every
        /// entry and compares the scan's counts and maxima with the header. Any mismatch throws; on
        /// success the file pointer is after the header and the cursor at the first entry.
        /// </summary>
        public nqDefectFile(string dir, string file)
        {
            Mode = nqDefectFileMode.fmRead;
           
            FilePath = dir;
            fileName = Path.Combine(dir, file);
            defectFileHeader = new DefectFileHeader(0, 0, 0);
            
            defectFileReadOnly = new KernelFile();
            if (!defectFileReadOnly.CreateFile(fileName, TubeInterop.Kernel32.EFileAccess.GenericRead, TubeInterop.Kernel32.EFileShare.Read | TubeInterop.Kernel32.EFileShare.Write, TubeInterop.Kernel32.ECreationDisposition.OpenExisting, TubeInterop.Kernel32.EFileAttributes.Normal))
            {
                var reason = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                throw new ArgumentException(string.Format("File '{0}' can't be opened for Read: {1}", fileName, reason));
            }
            // Returns the position after the header, where ScanEntries starts.
            long headerSizeRead = ReadHeader(defectFileReadOnly);

            // The limit is the header's total, so the scan can't move past the entries the header
            // announces.
            defectFileEntries = new DefectEntriesData((uint)defectFileHeader.TotalEntries);
            indexFile = new nqDefectIndexFile(dir, file);

            // The count checks come first, before the scan reads every entry.
            if (indexFile.TotalNumberOfEntries != TotalNumberOfEntries)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: total number {0} of entries in index file does not mach expected number {1} in defect file.", indexFile.TotalNumberOfEntries, TotalNumberOfEntries));
            }
            if (indexFile.NumberOfReferenceEntries != (int)NumberOfReferenceEntries)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: number {0} of reference entries in index file does not mach expected number {1} of reference entries in defect file.", indexFile.NumberOfReferenceEntries, NumberOfReferenceEntries));
            }
            if (indexFile.NumberOfDefectEntries != (int)NumberOfDefectEntries)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: number {0} of defect entries in index file does not mach expected number {1} of defect entries in defect file.", indexFile.NumberOfDefectEntries, NumberOfDefectEntries));
            }

            int maxSizeOfStoredBlobsData;
            int maxSizeOfStoredReferenceData;
            int referenceEntryMaxColumnsInUse;
            int referenceEntryMaxRowsInUse;

            defectFileEntries.ScanEntries(defectFileReadOnly, headerSizeRead, indexFile, (int)defectFileHeader.TotalEntries, out maxSizeOfStoredBlobsData, out maxSizeOfStoredReferenceData, out referenceEntryMaxColumnsInUse, out referenceEntryMaxRowsInUse);

            // The header maxima must equal the largest values actually stored, so the header and
            // the entries must come from the same writes.
            if (defectFileEntries.TotalNumberOfEntriesAvailable != defectFileHeader.TotalEntries)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: total number {0} of available entries does not mach expected number {1}.", defectFileEntries.TotalNumberOfEntriesAvailable, defectFileHeader.TotalEntries));
            }
            if (defectFileEntries.NumberOfReferenceEntriesAvailable != defectFileHeader.ReferenceEntries)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: number {0} of available reference entries does not mach expected number {1}.", defectFileEntries.NumberOfReferenceEntriesAvailable, defectFileHeader.ReferenceEntries));
            }
            if (defectFileEntries.NumberOfDefectEntriesAvailable != defectFileHeader.DefectEntries)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: number {0} of available defect entries does not mach expected number {1}.", defectFileEntries.NumberOfDefectEntriesAvailable, defectFileHeader.DefectEntries));
            }
            if (maxSizeOfStoredBlobsData != (long)defectFileHeader.MaxBlobSize)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: maximum size {0} of stored blobs data for repeat does not mach expected number {1}.", maxSizeOfStoredBlobsData, defectFileHeader.MaxBlobSize));
            }
            if (maxSizeOfStoredReferenceData != (long)defectFileHeader.MaxReferenceSize)
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: maximum size {0} of stored reference data for repeat does not mach expected number {1}.", maxSizeOfStoredReferenceData, defectFileHeader.MaxReferenceSize));
            }
            if (referenceEntryMaxColumnsInUse != (long)(defectFileHeader.ReferenceEntryMaxColumns))
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: maximum number of columns in use {0} of stored reference for repeat does not mach expected number {1}.", referenceEntryMaxColumnsInUse, defectFileHeader.ReferenceEntryMaxColumns));
            }
            if (referenceEntryMaxRowsInUse != (long)(defectFileHeader.ReferenceEntryMaxRows))
            {
                throw new Exception(string.Format("Inconsistence detected during scan of defect file: maximum number of rows in use {0} of stored reference for repeat does not mach expected number {1}.", referenceEntryMaxRowsInUse, defectFileHeader.ReferenceEntryMaxRows));
            }
            //  Go to first entry
            long posAfterHeader;
            // The scan left the file pointer at the end of the entries, so it is moved back so
            // that sequential reads start at the first entry.
            defectFileReadOnly.SetFilePointerEx(defectFileHeader.FileHeaderSize, out posAfterHeader, TubeInterop.Kernel32.MoveMethod.Begin);
            if (posAfterHeader != defectFileHeader.FileHeaderSize)
            {
                throw new Exception("Defect file: can't reach position after the header - file has no entries or is corrupted.");
            }
            defectFileEntry = new DefectFileEntryData(true, true);
            logger.Info("New defect file initialized from {0}", dir);
        }
        /// <summary>
        /// Service mode: opens &lt;name&gt;.tdf read-only with read and write sharing, leaves the
        /// header null and builds an index object from the maximum entry count alone. Header-backed
        /// members and the writer methods rely on members this mode leaves null.
        /// </summary>
        public nqDefectFile(string aFilePath, string aFileName, uint aMaxNumberOfEntries)
        {
            Mode = nqDefectFileMode.fmService;
            referenceWidthInPixels = 0;
            referenceHeightInPixels = 0;
            FilePath = aFilePath;
            fileName = Path.ChangeExtension(Path.Combine(aFilePath, aFileName), ".tdf");
            defectFileHeader = null;
            defectFileEntries = new DefectEntriesData(aMaxNumberOfEntries);
            defectFileEntry = new DefectFileEntryData(true, true);

            defectFileReadOnly = new KernelFile();
            bool Shared = true;
            defectFileReadOnly.CreateFile(fileName, TubeInterop.Kernel32.EFileAccess.GenericRead, (Shared ? TubeInterop.Kernel32.EFileShare.Read | TubeInterop.Kernel32.EFileShare.Write : 0), TubeInterop.Kernel32.ECreationDisposition.OpenExisting, TubeInterop.Kernel32.EFileAttributes.Normal);

            indexFile = new nqDefectIndexFile((int)aMaxNumberOfEntries);
        }
        /// <summary>
        /// Write returns the bytes written, and adding them makes FileSize the offset of the first
        /// entry.
        /// </summary>
        private void WriteHeader(KernelFile file)
        {
            defectFileHeader.FileSize += defectFileHeader.Write(file);
        }

        /// <summary>
        /// Writes one reference entry, unless the given reference line and repeat equal those of
        /// the last reference written; in that case it writes nothing and returns 0. The stored
        /// width is the smaller of the used pixel count and the buffer's columns in use. For
        /// example, 100 rows, min(2048, 4096) = 2048 columns and 1 byte per pixel give 204800 bytes
        /// of data. Returns the bytes written to the defect file.
        /// </summary>
        private long WriteReferenceEntry(ulong aCurrentProcessedLine, int aCurrentRepeatNumber, double aRegQualityReference, ulong aReferenceProcessedLine, ulong aReferenceRepeatNumber, IExclusiveNativeBuffer aReference, uint aTotalNumberOfUsedPixels)
        {
            long writeNumOfBytes = 0;
            if ((currentReferenceProcessedLine != aReferenceProcessedLine) || (currentReferenceRepeatNumber != aReferenceRepeatNumber))
            {
                var refImgPtr = aReference.MemoryPtr;
                var refImgWidth = aReference.Width;
                var refImgHeight = aReference.Height;
                var refImgColumnsInUse = Math.Min((int)aTotalNumberOfUsedPixels, aReference.ColumnsInUse);
                var refImgRowsInUse = aReference.RowsInUse;
                var refImgBlobStorageSize = refImgRowsInUse * refImgColumnsInUse * aReference.BytesPerPixel;

                CurrentEntry.SetReferenceData(defectFileEntries.CurrentEntryIndex, nqDefectFileEntryType.dfeReference, aCurrentProcessedLine, aCurrentRepeatNumber, refImgColumnsInUse, refImgRowsInUse, aRegQualityReference, refImgBlobStorageSize, refImgWidth, refImgHeight, aTotalNumberOfUsedPixels);
                // The offset before the write is the entry's start, and the index entry stores it.
                long writeFilePosition = defectFileHeader.FileSize;
                writeNumOfBytes = CurrentEntry.WriteReferenceHeaderAndData(defectFileWritable, refImgPtr, refImgColumnsInUse, refImgRowsInUse, aReference.Stride, aReference.BytesPerPixel);
                defectFileHeader.FileSize += writeNumOfBytes;
                // Saved before the cursor moves, so the defect entries written next point to this
                // reference.
                currentIndexOfReferenceEntry = defectFileEntries.CurrentEntryIndex;
                // Cursor, total count and reference count advance together, and each of these
                // calls throws once the maximum number of entries is reached.
                defectFileEntries.MoveNext();
                defectFileEntries.IncrementAvailableTotalEntries();
                defectFileEntries.IncrementAvailableReferenceEntries();
                // The header setters keep the running maximum over all references. On load,
                // ScanEntries compares them with the largest sizes found.
                defectFileHeader.MaxReferenceSize = (uint)refImgBlobStorageSize;
                defectFileHeader.ReferenceEntryMaxRows = (uint)refImgRowsInUse;
                defectFileHeader.ReferenceEntryMaxColumns = (uint)refImgColumnsInUse;

                // These header counts are what the reading constructor later checks against the
                // index file and the scan.
                defectFileHeader.TotalEntries++;
                defectFileHeader.ReferenceEntries++;

                // Remembers this reference so that repeated calls with the same one write nothing.
                currentReferenceProcessedLine = aReferenceProcessedLine;
                currentReferenceRepeatNumber = aReferenceRepeatNumber;
                //Index
                indexFile.WriteReferenceEntry(aCurrentProcessedLine, aCurrentRepeatNumber, writeFilePosition);
            }
            return writeNumOfBytes;
        }

        /// <summary>
        /// Average timer in microseconds (scale 1e6) around each defect entry write, obtained
        /// through the PerformanceMonitoring property when the object is created.
        /// </summary>
        private PerformanceMonitoring.IMeasure m_writeEntry = PerformanceMonitoring.GetMeasure(MeasureType.AverageTimer, "File Write Time", "µs", 1e6, null, "RollmapDefectEntry Write time");

        /// <summary>
        /// Resolved from the service registry on every read; null when the registry returns another
        /// type.
        /// </summary>
        private static PerformanceMonitoring.IPerformanceMonitoringService PerformanceMonitoring
        {
            get { return ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as PerformanceMonitoring.IPerformanceMonitoringService; }
        }

        /// <summary>
        /// Writes one defect entry at the end of the file. It fills CurrentEntry with the defect
        /// data and the current reference index, writes the header and data, advances the cursor
        /// and counts, updates the header maxima, repeat counts and totals, and adds an index entry
        /// with the entry's start offset and lane masks. The returned count adds the index file
        /// bytes to the defect file bytes, while FileSize grows only by the defect file bytes.
        /// </summary>
        private long WriteEntry(ulong aCurrentProcessedLine, int aCurrentRepeatNumber, int notInspectedRepeatCount, int aRegX, int aRegY, double aRegQualityDefect, IDefectStreamInfo blobData, IInspectionResult inspectionResult, ILaneDefectSizeClassification sizes, List<DefectAreaHeaderV3> defectRects, IExclusiveNativeBuffer liveImage, InspectionDefectType type, ILaneImageDefectMatrix defectMatrix)
        {
            DefectFileEntryDefectAreas defectAreasToWrite = new DefectFileEntryDefectAreas(defectRects, 4, liveImage);

            // The first blob count passed is written plus ignored blobs; the second is written
            // blobs only.
            CurrentEntry.SetDefectData(defectFileEntries.CurrentEntryIndex, type, aCurrentProcessedLine, aCurrentRepeatNumber, currentIndexOfReferenceEntry, aRegX, aRegY, aRegQualityDefect, (uint)blobData.WrittenBlobs + (uint)blobData.IgnoredBlobs, (uint)blobData.WrittenBlobs, (int)blobData.Size, defectAreasToWrite, blobData.DefectivePixelsPerImage, inspectionResult.WasteStates, sizes);
            long writeFilePosition = defectFileHeader.FileSize;
            long writeNumOfBytes = CurrentEntry.WriteDefectHeaderAndData(defectFileWritable, blobData, defectAreasToWrite, aRegX, defectMatrix);
            defectFileHeader.FileSize += writeNumOfBytes;
            defectFileEntries.MoveNext();
            defectFileEntries.IncrementAvailableTotalEntries();
            defectFileEntries.IncrementAvailableDefectEntries();
            
            // Like MaxReferenceSize, the setter keeps the maximum blob size. The load check
            // compares it with the largest blob size found by the scan.
            defectFileHeader.MaxBlobSize = (uint)blobData.Size;
            defectFileHeader.MaxDefectAreaSize = (uint)defectAreasToWrite.StorageSize;

            defectFileHeader.TotalEntries++;
            defectFileHeader.DefectEntries++;

            // These header fields are overwritten by each defect entry, so they describe the last
            // one written.
            defectFileHeader.RepeatCount = aCurrentRepeatNumber;
            defectFileHeader.NotInspectedRepeatCount = notInspectedRepeatCount;
            //Index
            writeNumOfBytes += indexFile.WriteDefectEntry(aCurrentProcessedLine, aCurrentRepeatNumber, writeFilePosition, CurrentEntry.DefectiveLanes, CurrentEntry.MediumDefectiveLanes, CurrentEntry.LargeDefectiveLanes);
            return writeNumOfBytes;
        }

        /// <summary>
        /// Writer only: rolls the file back to a repeat. When the index file finds the entry for
        /// that repeat, that entry is read through the writable handle and its data skipped, the
        /// file is cut right after it, and the header and cursor counts are restored from the index
        /// file's header; entries after that point are lost. Does nothing when the index file
        /// returns false.
        /// </summary>
        public void ResetToRepeat(int aCurrentRepeatNumber)
        {
            //  Jump to reference entry for this repeat
            if (indexFile.ResetToRepeat(aCurrentRepeatNumber))
            {
                // Reading and skipping leave the file pointer just after that entry, which becomes
                // the new end of file.
                CurrentEntry.ReadHeader(defectFileWritable, indexFile.CurrentEntry.DefectFilmPosition);
                CurrentEntry.SkipData(defectFileWritable);

                //  Reset to end of entries
                long writeFilePosition;
                // A move of 0 from the current position returns that position.
                defectFileWritable.SetFilePointerEx(0, out writeFilePosition, MoveMethod.Current);
                defectFileWritable.SetEndOfFile();

                defectFileHeader.FileSize = writeFilePosition;
                // Counts come from the index file's header, so the two files agree after the cut.
                defectFileEntries.TotalNumberOfEntriesAvailable = defectFileHeader.TotalEntries = (ulong)indexFile.Header.indexFileTotalNumberOfEntries;
                defectFileEntries.NumberOfDefectEntriesAvailable = defectFileHeader.DefectEntries = (ulong)indexFile.Header.indexFileNumberOfDefectEntries;
                defectFileEntries.NumberOfReferenceEntriesAvailable = defectFileHeader.ReferenceEntries = (ulong)indexFile.Header.indexFileNumberOfReferenceEntries;
                // Puts the cursor at the new end so that the next write appends.
                defectFileEntries.Append();
            }
        }
        /// <summary>
        /// Returns the number of bytes read, which is the offset of the first entry.
        /// </summary>
        private long ReadHeader(KernelFile file)
        {
            return defectFileHeader.Read(file);
        }

        /// <summary>
        /// Empty in this class; an override runs at the start of each index-based read.
        /// </summary>
        protected virtual void UpdateIndexFile()
        {

        }
        /// <summary>
        /// Flushes the defect file's buffers, then returns the index data stream. Needs the
        /// writable handle, which only the writer constructor opens.
        /// </summary>
        public System.IO.Stream GetAllIndexData()
        {
            defectFileWritable.FlushFileBuffers();
            return indexFile.GetRemoteStreamOfAllData();
        }
        /// <summary>
        /// Same as GetAllIndexData, but asks the index file for its new data only.
        /// </summary>
        public System.IO.Stream GetNewIndexData()
        {
            defectFileWritable.FlushFileBuffers();
            return indexFile.GetRemoteStreamOfNewData();
        }

        /// <summary>
        /// Reads the defect entry at aReadIndex through its index entry: the stored offset gives
        /// the header position, then the defect data is read into dest and its areas are returned.
        /// Afterwards the entry is checked against its index entry. Returns false with no areas
        /// when the index has no such entry, when the entry is a reference, or on any exception,
        /// including a failed check; exceptions are logged.
        /// </summary>
        public bool ReadDefectEntry(int aReadIndex, ExclusiveNativeBuffer dest, out IEnumerable<DefectAreaHeaderV3> defectAreas)
        {
            try
            {
                UpdateIndexFile();

                nqDefectIndexFile.DefectIndexEntryData indexEntry = indexFile.GotoAndRead(aReadIndex);
                if (indexEntry == null)
                {
                    logger.Warn("Inconsistence detected during scan of defect file: index entry for current defect entry with number {0} is not available.", aReadIndex);
                    defectAreas = Array.Empty<DefectAreaHeaderV3>();
                    return false;
                }
                if (indexEntry.IsReference)
                {
                    defectAreas = Array.Empty<DefectAreaHeaderV3>();
                    return false;
                }
                // CurrentEntry is about to be overwritten, so the cached reference is cleared.
                LastReadReference = int.MaxValue;
                CurrentEntry.ReadHeader(defectFileReadOnly, indexEntry.DefectFilmPosition);
                CurrentEntry.ReadDefectData(defectFileReadOnly, CurrentEntry.CurrentLaneTypeSize, dest, out defectAreas);

                var dummy = CurrentEntry.DefectMatrix.GetDefectMask();
                defectFileEntries.CheckEntryConsistency(indexEntry, CurrentEntry, aReadIndex, indexEntry.DefectFilmPosition);
                return true;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Couldn't read defect file entry with index {0} from file {1}", aReadIndex, fileName);
                defectAreas = Array.Empty<DefectAreaHeaderV3>();
                return false;
            }
        }
        private int LastReadReference = int.MaxValue;
        public bool ReadReferenceEntry(int aReadIndex)
        {
            try
            {
                UpdateIndexFile();

                nqDefectIndexFile.DefectIndexEntryData indexEntry = indexFile.GotoAndRead(aReadIndex);
                if (indexEntry == null)
                {
                    logger.Warn("Inconsistence detected during scan of defect file: index entry for current defect entry with number {0} is not available.", aReadIndex);
                    return false;
                }
                // The cache is checked before the entry type. When it matches, CurrentEntry is
                // assumed to still hold that reference data; other reads into CurrentEntry
                // clear the cache.
                if (indexEntry.CurrentReferenceNumber == LastReadReference)
                {
                    return true;
                }
                // The key is saved because indexEntry may be replaced by the reference's own index
                // entry below.
                int referenceToCache = indexEntry.CurrentReferenceNumber;
                // Stays cleared until the read succeeds, so a failed read leaves no stale cache.
                LastReadReference = int.MaxValue;
                if (indexEntry.IsReference)
                {
                    CurrentEntry.ReadHeader(defectFileReadOnly, indexEntry.DefectFilmPosition);
                }
                else
                {
                    // A defect entry is resolved to its reference through the reference number it
                    // stores.
                    int referenceNumber = indexEntry.CurrentReferenceNumber;
                    indexEntry = indexFile.GotoAndRead(referenceNumber);
                    if (indexEntry == null)
                    {
                        logger.Warn("Inconsistence detected during scan of defect file: reference index entry {0} for current defect entry with number {1} is not available.", referenceNumber, aReadIndex);
                        return false;
                    }
                    CurrentEntry.ReadHeader(defectFileReadOnly, indexEntry.DefectFilmPosition);
                }
                CurrentEntry.ReadReferenceData(defectFileReadOnly);
                // idx here is the reference number, which the check compares with the entry number
                // read.
                defectFileEntries.CheckEntryConsistency(indexEntry, CurrentEntry, indexEntry.CurrentReferenceNumber, indexEntry.DefectFilmPosition);
                LastReadReference = referenceToCache;
                return true;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Couldn't read defect file entry with index {0} from file {1}", aReadIndex, fileName);
                return false;
            }
        }

        /// <summary>
        /// True when the index file counts at least one reference entry.
        /// </summary>
        public bool HasReference
        {
            get
            {
                return (indexFile != null) && (indexFile.NumberOfReferenceEntries > 0);
            }
        }
        /// <summary>
        /// Reads the first reference the index file finds, through ReadReferenceEntry, so the
        /// reference cache applies. Returns false when there is none or on an exception, which is
        /// logged at Info.
        /// </summary>
        public bool ReadFirstReference()
        {
            try
            {
                UpdateIndexFile();

                var entry = indexFile.GetFirstReference();
                if (entry == null)
                {
                    return false;
                }
                return ReadReferenceEntry(entry.CurrentEntryNumber);
            }
            catch (Exception ex)
            {
                logger.Info(ex, "Couldn't read first reference");
                return false;
            }

        }
        /// <summary>
        /// Same as ReadFirstReference, for the last reference.
        /// </summary>
        public bool ReadLastReference()
        {
            try
            {
                UpdateIndexFile();

                var entry = indexFile.GetLastReference();
                if (entry == null)
                {
                    return false;
                }
                return ReadReferenceEntry(entry.CurrentEntryNumber);
            }
            catch (Exception ex)
            {
                logger.Info(ex, "Couldn't read last reference");
                return false;
            }

        }

        /// <summary>
        /// Restarts sequential reading: the cursor goes to 0 and the read handle to the first entry
        /// after the header. LastReadReference is left as it is, and ReadHeadersAndNext clears it.
        /// </summary>
        public void Rewind()
        {
            defectFileEntries._currentEntryIndex = 0;

            long headerSizeRead;
            defectFileReadOnly.SetFilePointerEx(defectFileHeader.FileHeaderSize, out headerSizeRead, TubeInterop.Kernel32.MoveMethod.Begin);
        }

        /// <summary>
        /// Reads the entry at the file pointer: headers first, then, for defect entries, the defect
        /// data without an image buffer, and finally SkipData, the same call ScanEntries uses to
        /// reach the next entry. Relies on the pointer being at an entry start, as Rewind or a
        /// constructor leaves it. Returns false once the cursor reaches the total count, which for
        /// a shared reader is the writer's current total.
        /// </summary>
        public bool ReadHeadersAndNext()
        {
            if (!defectFileEntries.CurrentIndexAvailable)
            {
                return false;
            }
            // Each read overwrites CurrentEntry, so the reference cache is cleared.
            LastReadReference = int.MaxValue;
            CurrentEntry.ReadEntryHeaders(defectFileReadOnly);
            if (!CurrentEntry.IsReference)
            {
                IEnumerable<DefectAreaHeaderV3> defectRectangles;
                CurrentEntry.ReadDefectData(defectFileReadOnly, CurrentEntry.CurrentLaneTypeSize, null, out defectRectangles);
            }
            CurrentEntry.SkipData(defectFileReadOnly);

            defectFileEntries.MoveNext();

            return true;
        }

        /// <summary>
        /// Reads every entry of the file from the start into the roll map data: each defect entry
        /// adds its defects at its repeat. Returns the defect types of all entries combined and
        /// the number of distinct defective repeats.
        /// </summary>
        public InspectionDefectType ParseRollMap(TubeSystem.Objects.DefectsData d, out int defectiveRepeats)
        {
            // Types are OR-ed together across entries. The set counts each repeat once, so defect
            // entries at repeats 3, 3 and 5 give defectiveRepeats 2.
            var types = InspectionDefectType.NoDefect;
            var repeats = new HashSet<ulong>();
            // Starts at the first entry regardless of earlier reads; afterwards the cursor is at
            // the end.
            Rewind();
            while (ReadHeadersAndNext())
            {
                if (CurrentEntry.IsReference)
                {
                    continue;
                }
                // d.Maximum only grows, reaching the highest repeat seen.
                d.Position = CurrentEntry.CurrentRepeatNumber;
                if (d.Position > d.Maximum)
                {
                    d.Maximum = d.Position;
                }
                d.AddDefects(CurrentEntry.DefectMatrix, CurrentEntry.CurrentEntryNumber);
                repeats.Add(CurrentEntry.CurrentRepeatNumber);
                types |= CurrentEntry.InspectionDefectType;
            }
            defectiveRepeats = repeats.Count;
            return types;
        }

        /// <summary>
        /// Returns true only when waste processing is on and wasteStates reports waste mode for the
        /// lanes the blob covers. The blob's start and end pixel are mapped to a first and last
        /// lane index. Returns false when wasteStates is null.
        /// </summary>
        private static bool IsWaste(WasteOperationControl wasteStates, ILane[] lanes, bool wasteProcessingEnabled, nqBlobFilter blobFilter, int blobNumber)
        {
            if (!wasteProcessingEnabled)
                return false;
            int startPixel;
            int startLine;
            int endPixel;
            int endLine;
            blobFilter.GetBlobsBounds(blobNumber, out startPixel, out startLine, out endPixel, out endLine);

            // Check for areas existence
            int laneIndexFirst, laneIndexLast;
            lanes.GetLaneRange(startPixel, endPixel, out laneIndexFirst, out laneIndexLast);

            return (wasteStates != null) && wasteStates.InWasteMode(laneIndexFirst, laneIndexLast);
        }

        /// <summary>
        /// Writer only: rewrites the index file header and the defect file header at the start of
        /// the file and returns the bytes written by both. Returns 0 in the other modes.
        /// </summary>
        public uint UpdateHeaders()
        {
            if (defectFileWritable != null && defectFileReadOnly == null)
            {
                return indexFile.UpdateHeader() + this.defectFileHeader.WriteAtBegin(this.defectFileWritable);
            }
            return (0);
        }


        /// <summary>
        /// Builds the defect rectangles and writes the entry. Blob defect areas are appended after
        /// the caller's extra rectangles, each shown only when its area has data. The entry is
        /// written only when there is at least one written blob or one rectangle. Returns the bytes
        /// written to the defect and index files, or 0 when nothing was written.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public long DefectFileCreateInspectionEntry(
                            ulong aCurrentProcessedLine,
                            ulong aCurrentRepeatNumber,
                            int aNotInspectedRepeatCount,
                             int aRegX,
                            int aRegY,
                            double aRegQualityDefect,
                            IExclusiveNativeSnapshotBuffer aLiveOriginal,
                            ILaneDefectSizeClassification sizes,
                            IEnumerable<DefectAreaHeaderV3> additionalRectangles,
                            InspectionDefectType type,
                            IDefectStreamInfo blobData,
                            IInspectionResult inspectionResult,
                            ILaneImageDefectMatrix defectMatrix)
        {
            // Copies the caller's rectangles into a new list, so the caller's sequence is not
            // changed.
            var defectRectangles = new List<DefectAreaHeaderV3>(additionalRectangles);
            foreach (var defArea in blobData.DefectAreas)
            {
                var header = new DefectAreaHeaderV3(defArea.EnhancedRect, (int)defArea.BlobHeaderOffset, defArea.Header);
                header.ShowRect = defArea.HasData;
                defectRectangles.Add(header);
            }
            // Blobs might not have been written to file (i.e. because there is no memory or the blobs are bad quality)
            if (blobData.WrittenBlobs + defectRectangles.Count > 0)
            {
                // The measure covers only WriteEntry, not the building of the rectangles.
                m_writeEntry.StartMeasure();
                var result = WriteEntry(aCurrentProcessedLine, (int)aCurrentRepeatNumber, aNotInspectedRepeatCount, aRegX, aRegY, aRegQualityDefect, blobData, inspectionResult, sizes, defectRectangles, aLiveOriginal, type, defectMatrix);
                m_writeEntry.StopMeasure();
                return result;
            }
            return 0;
        }
        /// <summary>
        /// Returns true when a reference entry was written. Returns false when the given reference
        /// equals the last one written, because WriteReferenceEntry then returns 0. The repeat
        /// number is cast to int on the way.
        /// </summary>
        public bool DefectFileCreateReferenceEntry(ulong aCurrentProcessedLine, ulong aCurrentRepeatNumber, double aRegQualityReference, IExclusiveNativeBuffer aReferenceBuffer, ulong aReferenceProcessedLine, ulong aReferenceRepeatNumber, uint aTotalNumberOfUsedPixels)
        {
            return WriteReferenceEntry(aCurrentProcessedLine, (int)aCurrentRepeatNumber, aRegQualityReference, aReferenceProcessedLine, aReferenceRepeatNumber, aReferenceBuffer, aTotalNumberOfUsedPixels) != 0;
        }
    }
}
