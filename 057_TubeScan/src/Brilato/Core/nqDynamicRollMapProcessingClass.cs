using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;

namespace Brilato.Core
{
    /// <summary>
    /// Serves the dynamic roll map of the running roll: a defect selected on the map is read from
    /// the defect file (defect image, defect areas and the reference it was inspected against)
    /// into the defect image buffers and handed to the data processing thread to be shown; a
    /// defect the operator teaches is handed on with its file entry.
    /// </summary>
    public class nqDynamicRollMapProcessingClass : IDisposable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly DefectImageBuffers m_ImageBuffers;
        private readonly IRepeatConfig m_RepeatConfig;
        private readonly nqDefectFile m_DefectFile;
        private readonly DefectsData m_DefectsData;
        private readonly object m_Sync = new object();
        private bool m_Disposed;

        public nqDynamicRollMapProcessingClass(DefectImageBuffers imageBuffers, IRepeatConfig repeatConfig, nqDefectFile defectFile, DefectsData defectsData)
        {
            m_ImageBuffers = imageBuffers;
            m_RepeatConfig = repeatConfig;
            m_DefectFile = defectFile;
            m_DefectsData = defectsData;
        }

        /// <summary>
        /// A defect was taught on the roll map: its defect file entry.
        /// </summary>
        public event Action<DefectFileEntryData> OnTeach;

        /// <summary>
        /// Reads the selected defect into the image buffers and queues it to be shown.
        /// </summary>
        public void SelectStorageIndicies(ISelectedDefect selected, uint wasteMask)
        {
            lock (m_Sync)
            {
                if (m_Disposed || !ReadDefect(selected, out var repeat, out var areas))
                {
                    return;
                }

                var rects = areas.Select(a => new TypedInspectionRect { DefectType = a.DefectType, SubType = a.SubDefectType, Rect = new Rectangle(a.X, a.Y, a.Width, a.Height) }).ToArray();
                Rectangle? bounds = null;
                foreach (var rect in rects)
                {
                    bounds = bounds.HasValue ? Rectangle.Union(bounds.Value, rect.Rect) : rect.Rect;
                }

                SequentialTasks.ConcurrentTasks.Add(new ShowDefectImageTask
                {
                    DefectImages = m_ImageBuffers,
                    WasteMask = wasteMask,
                    DisabledLanesMask = m_DefectsData.GetDisabledLanesMask(repeat, m_RepeatConfig.LaneCount),
                    RepeatConfig = m_RepeatConfig,
                    DefectRects = rects,
                    DefectBoundingBox = bounds,
                    MinDefectRectangle = bounds,
                    Repeat = repeat,
                });
            }
        }

        /// <summary>
        /// Reads the selected defect and hands its entry to the teach handlers.
        /// </summary>
        public void Teach(ISelectedDefect selected, uint wasteMask)
        {
            lock (m_Sync)
            {
                if (m_Disposed || !m_DefectFile.ReadDefectEntry(selected.DefectStorageIndex, m_ImageBuffers.CroppedDefectImage, out _))
                {
                    return;
                }

                OnTeach?.Invoke(m_DefectFile.CurrentEntry);
            }
        }

        /// <summary>
        /// Defect image and areas into the buffers, the areas filled white in the defect mask, and
        /// the entry's reference image.
        /// </summary>
        private unsafe bool ReadDefect(ISelectedDefect selected, out int repeat, out List<DefectAreaHeaderV3> areas)
        {
            repeat = 0;
            areas = null;
            var image = m_ImageBuffers.CroppedDefectImage;
            if (!m_DefectFile.ReadDefectEntry(selected.DefectStorageIndex, image, out var defectAreas))
            {
                return false;
            }

            areas = defectAreas.ToList();
            repeat = (int)m_DefectFile.CurrentEntry.CurrentRepeatNumber;

            var mask = m_ImageBuffers.CroppedDefectMask;
            mask.Clear();
            foreach (var area in areas)
            {
                var rect = Rectangle.Intersect(new Rectangle(area.X, area.Y, area.Width, area.Height), new Rectangle(0, 0, mask.Width, mask.Height));
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    for (int x = rect.Left; x < rect.Right; x++)
                    {
                        *(uint*)mask.GetPointer(x, y) = 0xFFFFFFFF;
                    }
                }
            }
            mask.ColumnsInUse = image.ColumnsInUse;
            mask.RowsInUse = image.RowsInUse;

            var reference = m_ImageBuffers.CroppedReferenceImage;
            if (m_DefectFile.ReadReferenceEntry(selected.DefectStorageIndex))
            {
                var entry = m_DefectFile.CurrentEntry;
                int width = Math.Min(entry.AssociatedReferenceWidth, reference.Width);
                int rows = Math.Min(entry.AssociatedReferenceHeight, reference.Height);
                byte* source = (byte*)entry.ReferenceData.Ptr;
                for (int y = 0; y < rows; y++)
                {
                    Buffer.MemoryCopy(source + (long)y * entry.AssociatedReferenceWidth * 4, (byte*)reference.GetRowPtr(y), reference.Stride, width * 4);
                }
                reference.ColumnsInUse = Math.Min(entry.AssociatedReferenceColumnsInUse, width);
                reference.RowsInUse = Math.Min(entry.AssociatedReferenceRowsInUse, rows);
            }
            else
            {
                log.Warn("No reference for defect entry {0}.", selected.DefectStorageIndex);
                reference.Clear();
            }

            return true;
        }

        public void Dispose()
        {
            lock (m_Sync)
            {
                m_Disposed = true;
            }
        }
    }
}
