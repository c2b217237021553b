using System.Collections.Generic;
using System.Drawing;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using Native;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;

namespace TubeScan
{
    /// <summary>
    /// Teaches defects into the reference: the min/max reference limits of every grid cell holding
    /// a taught defect pixel are opened to the full range, so the same spot no longer counts as a
    /// defect while this reference is in use.
    /// </summary>
    internal static class DefectTeaching
    {
        /// <summary>
        /// Teaches the blobs of a defect file entry, each with its whole bounding rectangle.
        /// </summary>
        public static void Teach(DefectFileEntryData entry)
        {
            var defects = new List<(Point Location, nqDefectBlobFlags Specification)>();
            for (uint i = 0; i < entry.NumberOfStoredBlobs; i++)
            {
                entry.CurrentBlob.SeekAndParseHeader(i, entry.Version);
                var rect = entry.CurrentBlob.Rect;
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    for (int x = rect.Left; x < rect.Right; x++)
                    {
                        defects.Add((new Point(x, y), entry.CurrentBlob.DefectFlags));
                    }
                }
            }
            Teach(defects, (int)entry.CurrentRepeatNumber);
        }

        /// <summary>
        /// Teaches the given defect pixels (reference image coordinates) of a repeat.
        /// </summary>
        public static unsafe void Teach(IEnumerable<(Point Location, nqDefectBlobFlags Specification)> defects, int repeatIndex)
        {
            var setting = ServiceExtensions.Settings[SettingsType.HRDefectInspection] as IDefectInspectionSetting;
            var min = tsMemory.Instance.MinRefGrRGB;
            var max = tsMemory.Instance.MaxRefGrRGB;
            foreach (var defect in defects)
            {
                // Pixel (x, y) lies in grid cell (x / GridX, y / GridY), as the defect detection
                // expands each cell to a GridX by GridY block.
                int cellX = defect.Location.X / setting.GridX;
                int cellY = defect.Location.Y / setting.GridY;
                if (cellX < 0 || cellY < 0 || cellX >= min.ColumnsInUse || cellY >= min.RowsInUse)
                {
                    continue;
                }
                foreach (var buffer in new[] { min.R, min.G, min.B })
                {
                    *((int*)buffer.MemoryPtr + cellY * buffer.Width + cellX) = 0;
                }
                foreach (var buffer in new[] { max.R, max.G, max.B })
                {
                    *((int*)buffer.MemoryPtr + cellY * buffer.Width + cellX) = int.MaxValue;
                }
            }
        }
    }
}
