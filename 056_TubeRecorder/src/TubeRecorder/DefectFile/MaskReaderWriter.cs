/*
 * Stores a FlagedMasks collection in a KernelFile and reads it back. A 4-byte flag word comes
 * first, then one DefectMask for each flag, each handled by the matching Write or Read overload.
 */
using System;
using System.IO;
using TubeContracts.Inspection;
using Native;

namespace TubeRecorder.DefectFile
{
    internal static partial class MaskReaderWriter
    {
        static unsafe long Write<T>(FlagedMasks<T> masks, KernelFile dest) where T : Enum
        {
            uint numFlags = (uint)(object)masks.GetFlagMask();
            long b;
            if (!dest.WriteFile(new IntPtr(&numFlags), 4, out b) || b != 4)
                throw new IOException("Couldn't write FlagedMasks.GetFlagMask.");

            foreach (var t in masks.Flags)
            {
                var mask = masks[t];
                // b starts at 4 from the flag word and adds each mask's byte count, giving the
                // total bytes written.
                b += Write(mask, dest);
            }
            return b;
        }

        static unsafe long Read<T>(out FlagedMasks<T> masks, int laneTypeSize, KernelFile src) where T : Enum
        {
            masks = new FlagedMasks<T>();
            uint numFlags;
            long b;
            if (!src.ReadFile(new IntPtr(&numFlags), 4, out b) || b != 4)
                throw new IOException("Couldn't read FlagedMasks.GetFlagMask.");
            // The masks are read in the order GetValues yields the stored flags, which must match
            // the order masks.Flags gave when writing.
            var flags = FlagedMasks<T>.GetValues((T)(object)numFlags);
            foreach (var flag in flags)
            {
                DefectMask mask;
                b += Read(out mask, laneTypeSize, src);
                masks[flag] = mask;
            }
            return b;
        }
    }
}
