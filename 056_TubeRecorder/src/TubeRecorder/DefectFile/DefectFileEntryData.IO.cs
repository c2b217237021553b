using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using TubeContracts.Inspection;
using TubeInterop;

namespace TubeRecorder.DefectFile
{
    /// <summary>
    /// Entry header layout in the file: the main header, then the reference header for a
    /// reference entry (none in version 0) or one lane header per defective lane otherwise.
    /// </summary>
    public partial class DefectFileEntryData
    {
        internal unsafe UInt32 WriteEntryHeaders(KernelFile file)
        {
            file.SetFilePointerEx(0, out m_EntryPosition, Kernel32.MoveMethod.FILE_CURRENT);

            byte* buffer = stackalloc byte[REQUIRED_HEADER_BUFFER_SIZE];
            Marshal.StructureToPtr(m_entryHeader, (IntPtr)buffer, false);
            UInt32 written = WriteBlock(file, buffer, ENTRY_HEADER_SIZE);

            if (m_entryHeader.IsReference)
            {
                Marshal.StructureToPtr(m_referenceHeader, (IntPtr)buffer, false);
                written += WriteBlock(file, buffer, REFERENCE_ENTRY_HEADER_SIZE);
            }
            else
            {
                for (int i = 0; i < m_entryHeader.NumberOfDefectiveLanes; i++)
                    Marshal.StructureToPtr(m_laneHeaders[i], (IntPtr)(buffer + i * SINGLE_LANE_ENTRY_HEADER_SIZE), false);
                written += WriteBlock(file, buffer, LanesHeaderSize);
            }
            return written;
        }

        /// <summary>
        /// Reads the headers of the entry at the current file position, which becomes
        /// EntryPosition, and leaves the file at the entry's data. Returns the bytes read.
        /// </summary>
        internal unsafe int ReadEntryHeaders(KernelFile file)
        {
            file.SetFilePointerEx(0, out m_EntryPosition, Kernel32.MoveMethod.FILE_CURRENT);

            byte[] buffer = new byte[Math.Max(REQUIRED_HEADER_BUFFER_SIZE, 64 * Marshal.SizeOf<LaneEntryV1>())];
            fixed (byte* ptr = buffer)
            {
                int read = ReadBlock(file, ptr, VERSION_HEADER_SIZE);
                var (version, headerSize) = ParseVersionInfo((IntPtr)ptr);
                read += ReadBlock(file, ptr + VERSION_HEADER_SIZE, headerSize - VERSION_HEADER_SIZE);
                ParseMainHeader(version, (IntPtr)ptr);

                if (m_entryHeader.IsReference)
                {
                    if (version != 0)
                    {
                        read += ReadBlock(file, ptr, REFERENCE_ENTRY_HEADER_SIZE);
                        ParseReferenceHeader((IntPtr)ptr);
                    }
                }
                else
                {
                    read += ReadBlock(file, ptr, LanesHeaderSize);
                    ParseLanesHeader((IntPtr)ptr);
                }
                return read;
            }
        }

        /// <summary>
        /// Reads a mask group as written by SerializeFlagedMask: a count byte, then per mask a
        /// 4-byte flag code and the mask.
        /// </summary>
        internal unsafe int ReadFlagedMask<T>(KernelFile file, int laneTypeSize, out FlagedMasks<T> masks) where T : Enum
        {
            byte count;
            int read = ReadBlock(file, &count, 1);
            var compressed = new Dictionary<DefectMask, T>();
            for (int i = 0; i < count; i++)
            {
                int code;
                read += ReadBlock(file, (byte*)&code, 4);
                read += (int)MaskReaderWriter.Read(out DefectMask mask, laneTypeSize, file);
                compressed[mask] = (T)Enum.ToObject(typeof(T), code);
            }
            masks = new FlagedMasks<T>(compressed);
            return read;
        }

        private static unsafe UInt32 WriteBlock(KernelFile file, byte* data, int size)
        {
            if (!file.WriteFile((IntPtr)data, size, out long written) || written != size)
                throw new IOException("Write defect file entry header failed: not all data are successfully written!");
            return (UInt32)written;
        }

        private static unsafe int ReadBlock(KernelFile file, byte* data, int size)
        {
            if (!file.ReadFile((IntPtr)data, size, out long read) || read != size)
                throw new IOException("Read defect file entry header failed: not all data are successfully read!");
            return (int)read;
        }
    }
}
