using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TubeRecorder.DefectFile
{
#pragma warning disable 1591
    /// <summary>
    /// File layout of the defect areas: per area its header, followed by the area's pixels row by
    /// row (Width * BytesPerPixel bytes per row) when ShowRect is set.
    /// </summary>
    public partial class DefectFileEntryDefectAreas
    {
        /// <summary>
        /// Writes every area with the live pixels at the area shifted by regX. Returns the bytes
        /// written, which equal StorageSize.
        /// </summary>
        public unsafe uint Write(KernelFile file, int regX)
        {
            uint written = 0;
            foreach (DefectAreaHeaderV3 area in m_defectAreas)
            {
                DefectAreaHeaderV3 header = area;
                written += WriteBlock(file, (IntPtr)(&header), DEFECT_AREA_HEADER_SIZE);
                if (!header.ShowRect)
                    continue;
                int lineSize = header.Width * m_data.BytesPerPixel;
                for (int row = 0; row < header.Height; row++)
                    written += WriteBlock(file, (IntPtr)m_data.GetPointer(header.X + regX, header.Y + row), lineSize);
            }
            return written;
        }

        private uint ReadNew(KernelFile file, int regX)
        {
            return ReadAreas<DefectAreaHeaderV3>(file, regX, h => h);
        }

        private uint ReadV2(KernelFile file, int regX)
        {
            return ReadAreas<DefectAreaHeaderV2>(file, regX, h => new DefectAreaHeaderV3(h));
        }

        private uint ReadV1(KernelFile file, int regX)
        {
            return ReadAreas<DefectAreaHeaderV1>(file, regX, h => new DefectAreaHeaderV3(h));
        }

        /// <summary>
        /// Reads the stored number of areas, converting each header to the current layout, and
        /// puts the pixels of shown areas into the data buffer at the area shifted by regX.
        /// </summary>
        private unsafe uint ReadAreas<T>(KernelFile file, int regX, Func<T, DefectAreaHeaderV3> convert) where T : struct
        {
            uint read = 0;
            int headerSize = Marshal.SizeOf<T>();
            byte* buffer = stackalloc byte[headerSize];
            for (int i = 0; i < m_numberOfRectangles; i++)
            {
                read += ReadBlock(file, (IntPtr)buffer, headerSize);
                DefectAreaHeaderV3 header = convert(Marshal.PtrToStructure<T>((IntPtr)buffer));
                m_defectAreas.Add(header);
                if (!header.ShowRect)
                    continue;
                int lineSize = header.Width * m_data.BytesPerPixel;
                for (int row = 0; row < header.Height; row++)
                    read += ReadBlock(file, (IntPtr)m_data.GetPointer(header.X + regX, header.Y + row), lineSize);
            }
            return read;
        }

        private static uint WriteBlock(KernelFile file, IntPtr data, int size)
        {
            if (!file.WriteFile(data, size, out long written) || written != size)
                throw new IOException("Write defect areas failed: not all data are successfully written!");
            return (uint)written;
        }

        private static uint ReadBlock(KernelFile file, IntPtr data, int size)
        {
            if (!file.ReadFile(data, size, out long read) || read != size)
                throw new IOException("Read defect areas failed: not all data are successfully read!");
            return (uint)read;
        }
    }
#pragma warning restore 1591
}
