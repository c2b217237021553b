/*
 * Runs roll map requests for the viewers one at a time on a background thread. The public methods
 * only queue closures into m_Requests, and Run executes them in order. So the defect file, defect
 * info and repeat config fields are read and written only by that thread, and a SetDefectFile
 * takes effect between the requests queued before it and those queued after it. Each show request
 * reads images into the shared buffers, builds the defect mask and rectangles, and adds a
 * ShowDefectImageTask to ConcurrentTasksQLink. A failing request is logged and the loop goes on;
 * Dispose ends the loop once the queue is drained.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Brilato.Core;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;
using TubeSystem.Objects.RollMap;

namespace JalbeNix.QLink
{
    /// <summary>
    /// Serves the roll map of the QLink viewers on its own thread: a defect selected on the map,
    /// or the roll's last reference, is read from the defect file into the image buffers and
    /// queued to ConcurrentTasksQLink for the viewing thread to show.
    /// </summary>
    public class nQLinkDynamicRollMapProcessingClass : IDisposable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly DefectImageBuffers m_ImageBuffers;
        /// <summary>
        /// Unbounded queue of work for m_Thread. The fields below are read and written only inside
        /// these actions.
        /// </summary>
        private readonly BlockingCollection<Action> m_Requests = new BlockingCollection<Action>();
        private readonly Thread m_Thread;
        private IRepeatConfig m_RepeatConfig;
        private nqDefectFile m_DefectFile;
        private IDefectsInfo m_DefectsInfo;

        public nQLinkDynamicRollMapProcessingClass(DefectImageBuffers imageBuffers, IRepeatConfig repeatConfig, nqDefectFile defectFile, IDefectsInfo defectsInfo)
        {
            m_ImageBuffers = imageBuffers;
            SetDefectFile(defectFile, defectsInfo, repeatConfig);
            // The SetDefectFile call above is already queued, so its action is the first request
            // this thread runs. As a background thread it does not keep the process alive.
            m_Thread = new Thread(Run) { IsBackground = true, Name = "QLink roll map processing" };
            m_Thread.Start();
        }

        /// <summary>
        /// After Dispose has let the queue drain, Run returns and this reports Stopped.
        /// </summary>
        public ThreadState? ThreadState => m_Thread?.ThreadState;

        /// <summary>
        /// Requests already queued are served with the file they were queued for.
        /// </summary>
        public void SetDefectFile(nqDefectFile defectFile, IDefectsInfo defectsInfo, IRepeatConfig repeatConfig)
        {
            m_Requests.Add(() =>
            {
                m_DefectFile = defectFile;
                m_DefectsInfo = defectsInfo;
                m_RepeatConfig = repeatConfig;
            });
        }

        /// <summary>
        /// Shows the last reference of the roll without defects. The viewing thread rotates the
        /// images itself, so <paramref name="rotated"/> changes nothing here.
        /// </summary>
        public void ShowReferenceImage(bool rotated, uint wasteMask)
        {
            m_Requests.Add(() =>
            {
                // When no file is set or the file has no last reference, nothing is queued and the
                // viewer keeps its previous images.
                if (m_DefectFile == null || !m_DefectFile.ReadLastReference())
                {
                    return;
                }
                int repeat = (int)m_DefectFile.CurrentEntry.CurrentRepeatNumber;
                CopyReference();
                // Zero columns and rows in use mark the defect image and the mask as empty. Only
                // the reference is shown, with no rectangles and a null bounding box.
                m_ImageBuffers.CroppedDefectImage.ColumnsInUse = m_ImageBuffers.CroppedDefectImage.RowsInUse = 0;
                m_ImageBuffers.CroppedDefectMask.ColumnsInUse = m_ImageBuffers.CroppedDefectMask.RowsInUse = 0;
                Queue(repeat, wasteMask, Array.Empty<TypedInspectionRect>());
            });
        }

        public void SelectStorageIndicies(ISelectedDefect selected, uint wasteMask)
        {
            m_Requests.Add(() =>
            {
                var image = m_ImageBuffers.CroppedDefectImage;
                // ReadDefectEntry writes the defect image straight into the shared buffer and
                // yields the defect areas.
                if (m_DefectFile == null || !m_DefectFile.ReadDefectEntry(selected.DefectStorageIndex, image, out var defectAreas))
                {
                    return;
                }
                // Materialised once because the areas are walked twice, once for the mask and once
                // for the rectangles.
                var areas = defectAreas.ToList();
                int repeat = (int)m_DefectFile.CurrentEntry.CurrentRepeatNumber;
                FillMask(areas, image);
                // The repeat number was taken before this read, so it comes from the defect entry.
                // A missing reference still shows the defect, with an empty reference image.
                if (m_DefectFile.ReadReferenceEntry(selected.DefectStorageIndex))
                {
                    CopyReference();
                }
                else
                {
                    log.Warn("No reference for defect entry {0}.", selected.DefectStorageIndex);
                    m_ImageBuffers.CroppedReferenceImage.ColumnsInUse = m_ImageBuffers.CroppedReferenceImage.RowsInUse = 0;
                }
                Queue(repeat, wasteMask, areas.Select(a => new TypedInspectionRect { DefectType = a.DefectType, SubType = a.SubDefectType, Rect = new Rectangle(a.X, a.Y, a.Width, a.Height) }).ToArray());
            });
        }

        private void Queue(int repeat, uint wasteMask, TypedInspectionRect[] rects)
        {
            // The bounding box is the union of all rectangles. For example, (0,0,10,10) and
            // (20,5,5,5) give (0,0,25,10). With no rectangles it stays null.
            Rectangle? bounds = null;
            foreach (var rect in rects)
            {
                bounds = bounds.HasValue ? Rectangle.Union(bounds.Value, rect.Rect) : rect.Rect;
            }
            // The task gets the shared buffers object itself. When m_DefectsInfo is null the
            // null-conditional skips the call, LaneCount is not read, and the disabled lanes mask
            // is 0.
            SequentialTasks.ConcurrentTasksQLink.Add(new ShowDefectImageTask
            {
                DefectImages = m_ImageBuffers,
                WasteMask = wasteMask,
                DisabledLanesMask = m_DefectsInfo?.GetDisabledLanesMask(repeat, m_RepeatConfig.LaneCount) ?? 0,
                RepeatConfig = m_RepeatConfig,
                DefectRects = rects,
                DefectBoundingBox = bounds,
                MinDefectRectangle = bounds,
                Repeat = repeat,
            });
        }

        /// <summary>
        /// The defect areas set to 255 in the one byte per pixel defect mask.
        /// </summary>
        private unsafe void FillMask(List<DefectAreaHeaderV3> areas, Native.ExclusiveNativeBuffer image)
        {
            var mask = m_ImageBuffers.CroppedDefectMask;
            mask.Clear();
            foreach (var area in areas)
            {
                // Areas are clipped to the mask so no pixel outside the buffer is written. For
                // example, an area at x=-5 with width 10 marks only columns 0 to 4, and an area
                // fully outside gives an empty rectangle that the loops skip.
                var rect = Rectangle.Intersect(new Rectangle(area.X, area.Y, area.Width, area.Height), new Rectangle(0, 0, mask.Width, mask.Height));
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    for (int x = rect.Left; x < rect.Right; x++)
                    {
                        *mask.GetPointer(x, y) = 0xFF;
                    }
                }
            }
            // The mask takes the used size of the defect image, not the extent of the areas.
            mask.ColumnsInUse = image.ColumnsInUse;
            mask.RowsInUse = image.RowsInUse;
        }

        private unsafe void CopyReference()
        {
            var reference = m_ImageBuffers.CroppedReferenceImage;
            var entry = m_DefectFile.CurrentEntry;
            // Width and rows are the smaller of the stored reference and the buffer, so a larger
            // stored reference is cut to fit the buffer.
            int width = Math.Min(entry.AssociatedReferenceWidth, reference.Width);
            int rows = Math.Min(entry.AssociatedReferenceHeight, reference.Height);
            byte* source = (byte*)entry.ReferenceData.Ptr;
            for (int y = 0; y < rows; y++)
            {
                // Source rows are AssociatedReferenceWidth * 4 bytes apart. For example, with
                // width 1000, row 3 starts at byte 12000. The long cast keeps the offset from
                // overflowing int. The destination limit is the buffer's stride, and width * 4
                // bytes are copied.
                Buffer.MemoryCopy(source + (long)y * entry.AssociatedReferenceWidth * 4, (byte*)reference.GetRowPtr(y), reference.Stride, width * 4);
            }
            // The used size is clamped to what was actually copied.
            reference.ColumnsInUse = Math.Min(entry.AssociatedReferenceColumnsInUse, width);
            reference.RowsInUse = Math.Min(entry.AssociatedReferenceRowsInUse, rows);
        }

        private void Run()
        {
            // Blocks while the queue is empty and ends only after Dispose has completed adding and
            // all queued requests have run.
            foreach (var request in m_Requests.GetConsumingEnumerable())
            {
                try
                {
                    request();
                }
                catch (Exception ex)
                {
                    // A failed request is only logged, so the thread keeps serving later requests.
                    log.Warn(ex, "Roll map request failed.");
                }
            }
        }

        public void Dispose()
        {
            // Neither waits for the thread nor drops queued requests. Any later Add on the
            // completed collection throws InvalidOperationException, so the public request methods
            // throw after Dispose.
            m_Requests.CompleteAdding();
        }
    }
}
