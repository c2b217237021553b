using System.IO;
using TubeContracts.Inspection;

namespace TubeRecorder.DefectFile
{
    /// <summary>
    /// A DefectMask is stored as one byte with bit i set for each non-empty image mask i (0 to 3),
    /// followed by those masks in image order, 8 bytes each (laneTypeSize bytes in older files).
    /// </summary>
    internal static partial class MaskReaderWriter
    {
        internal static unsafe long Write(DefectMask mask, KernelFile dest)
        {
            byte* buffer = stackalloc byte[1 + 4 * 8];
            byte* data = buffer + 1;
            for (int i = 0; i < 4; i++)
            {
                if (!mask[i].IsEmpty)
                {
                    *buffer |= (byte)(1 << i);
                    data += mask[i].Write(data);
                }
            }
            long size = data - buffer;
            if (!dest.WriteFile((System.IntPtr)buffer, size, out long b) || b != size)
                throw new IOException("Couldn't write DefectMask.");
            return b;
        }

        internal static unsafe long Read(out DefectMask mask, int laneTypeSize, KernelFile src)
        {
            mask = new DefectMask();
            byte flags;
            if (!src.ReadFile((System.IntPtr)(&flags), 1, out long b) || b != 1)
                throw new IOException("Couldn't read DefectMask flags.");
            for (int i = 0; i < 4; i++)
            {
                if ((flags & (1 << i)) == 0)
                    continue;
                ulong lanes = 0;
                if (!src.ReadFile((System.IntPtr)(&lanes), laneTypeSize, out long l) || l != laneTypeSize)
                    throw new IOException("Couldn't read DefectMask.");
                mask[i] = lanes;
                b += l;
            }
            return b;
        }
    }
}
