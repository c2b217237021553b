/*
 * Draws the lanes of a roll map into a WPF DrawingContext. For each active lane it draws a
 * horizontal line coloured by the user lane state, then a vertical tick for each defect in the
 * enabled categories, then horizontal segments for automated waste and for sections where the lane
 * was switched off. Render is the entry point: it computes each lane's Y position and the
 * direction of the X axis, then calls the three private renderers for that lane. The categories to
 * draw are cached in m_CategoriesToDraw and rebuilt by Reconfigurate from the filter and roll-map
 * settings, either at once or on the next defect render. Each renderer batches its line figures
 * into frozen StreamGeometry objects of at most 101 figures, and Render returns how many defect
 * ticks were drawn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums.Inspection;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeSystem.Objects;
using TubeSystem.Objects.RollMap;

namespace JalbeNix.RollMap
{
    internal class LaneObjectsRenderer
    {
        #region singleton
        /// <summary>
        /// One shared instance, created on the first read of Instance; later reads return the same
        /// object.
        /// </summary>
        private static LaneObjectsRenderer m_Instance;
        public static LaneObjectsRenderer Instance => m_Instance ?? (m_Instance = new LaneObjectsRenderer());
        private LaneObjectsRenderer()
        {
            // Builds the category list before subscribing, so the first Render already has
            // categories. It also clears m_ReconfigurationNeeded, which starts out true.
            Reconfigurate();
            m_DefectCategoryFilterSettings.PropertyChanged += OnDefectCategoryFilterSettingsChanged;
            m_RollMapSettings.PropertyChanged += OnRollMapSettingsChanged;
            // Note: no unsubscription needed, because singleton
        }
        #endregion singleton
        /// <summary>
        /// Raised at the end of every Reconfigurate. It starts with an empty delegate, so it can be
        /// invoked with no null check.
        /// </summary>
        public event Action FilterChanged = () => { };
        /// <summary>
        /// Looked up once, when the singleton is created; its only use here is CurrentSpeed, which
        /// decides whether a filter change is applied at once.
        /// </summary>
        private ICameraInfoService m_CameraService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
        /// <summary>
        /// Pairs of category and Enabled flag, in AvailableFilter order. RenderDefectsOnLane draws
        /// them in this order, so a later category paints over an earlier one at the same position.
        /// </summary>
        private List<(DefectCategory, bool)> m_CategoriesToDraw = new List<(DefectCategory, bool)>();
        /// <summary>
        /// Checked at the start of each RenderDefectsOnLane call, so a deferred rebuild runs before
        /// the next lane's defects are drawn.
        /// </summary>
        private bool m_ReconfigurationNeeded = true;

        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Of the roll-map settings, only ShowFeaturesOnDefectLanes affects the category list.
            // Its change is always deferred to the next render.
            if (e.PropertyName == nameof(IRollMapSettings.ShowFeaturesOnDefectLanes))
                m_ReconfigurationNeeded = true;
        }

        private void OnDefectCategoryFilterSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDefectCategoryFilterSettings.AvailableFilter))
            {
                // With the line stopped (speed zero or below) the list is rebuilt at once, which
                // also raises FilterChanged. While running, the rebuild waits for the next render.
                if (m_CameraService.CurrentSpeed <= 0)
                    Reconfigurate();
                else
                    m_ReconfigurationNeeded = true;
            }
        }

        /// <summary>
        /// left and right bound the visible logical range, and logicalToPhysical scales logical
        /// units to pixels. max closes open-ended waste and caps defect positions.
        /// currentDefectSize shifts every tick by half its value. The returned count covers only
        /// defect ticks on all active lanes, not waste or disabled sections.
        /// </summary>
        public int Render(
            IWpfRollMapControlConfiguration ConfigurationProvider,
            double max,
            DefectsData defectsData,
            nqWpfDrawingInstruments drawingInstruments,
            DrawingContext dc,
            double renderingWidth,
            double left,
            double right,
            double logicalToPhysical,
            double currentDefectSize
        )
        {
            int ret = 0;
            // Each defect tick reaches half a lane height above and below the lane line, so a tick
            // spans one LaneHeight.
            double defectHeightHalf = ConfigurationProvider.LaneHeight / 2;
            // UpDown starts at lanesStart and steps with positive height and space. The other
            // arrangement starts at lanesStop and steps with negative values, which reverses the
            // lane order. Example: lanesStart 10, LaneHeight 20, LaneSpace 5 gives lane lines at Y
            // 10, 35, 60 for UpDown.
            double laneY = ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown ? ConfigurationProvider.lanesStart : ConfigurationProvider.lanesStop;
            double laneHeightConverted = ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown ? ConfigurationProvider.LaneHeight : -ConfigurationProvider.LaneHeight;
            double laneSpaceConverted = ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown ? ConfigurationProvider.LaneSpace : -ConfigurationProvider.LaneSpace;

            for (int lane = 0; lane < ConfigurationProvider.ActiveLanes; lane++)
            {
                Pen pen = null;
                bool setSmall = false;
                // UserLaneState holds flags, and the combination of disabled and selected has its
                // own pen. Both disabled states set setSmall, so every defect on such a lane is
                // drawn with the accepted pen.
                switch (defectsData.Workflow.UserLaneState[lane]) // set pen colour
                {
                    case LaneState.Normal:
                        pen = drawingInstruments.lanePen;
                        break;
                    case LaneState.UserDisabled:
                        pen = drawingInstruments.laneDisabledPen;
                        setSmall = true;
                        break;
                    case LaneState.UserSelected:
                        pen = drawingInstruments.laneSelectedPen;
                        break;
                    case LaneState.UserDisabled | LaneState.UserSelected:
                        pen = drawingInstruments.laneDisabledSelectedPen;
                        setSmall = true;
                        break;
                }
                // draw a line at correct height
                dc.DrawLine(pen, new Point(0, laneY), new Point(renderingWidth, laneY));
                // For LeftRight, x = (pos - left) * scale. For RightLeft, x = (pos - right) *
                // -scale, which mirrors the axis so that right maps to 0.
                double startSign = ConfigurationProvider.RollDirection == RollDirection.LeftRight ? logicalToPhysical : -logicalToPhysical;
                double start = ConfigurationProvider.RollDirection == RollDirection.LeftRight ? left : right;
                // The tick is shifted half a defect size toward the direction of travel. Example:
                // left 100, right 200, scale 2, defect at 150, size 4 gives x = 50*2+2 = 102 for
                // LeftRight and (150-200)*-2-2 = 98 for RightLeft.
                double repeatOffset = 0.5 * currentDefectSize;
                if (ConfigurationProvider.RollDirection == RollDirection.RightLeft)
                {
                    repeatOffset *= -1;
                }

                // Only this call adds to the returned count.
                ret += RenderDefectsOnLane(defectsData, lane, dc, max, left, right, laneY, defectHeightHalf, ConfigurationProvider.AcceptedDefectHeightHalf, startSign, start, repeatOffset, drawingInstruments, setSmall);

                RenderAutoWaste(defectsData, lane, laneY, max, left, right, logicalToPhysical, ConfigurationProvider, drawingInstruments.laneWastePen, dc);

                RenderDisabledLaneSections(defectsData, lane, laneY, max, left, right, logicalToPhysical, ConfigurationProvider, drawingInstruments.laneOffPen, dc);

                // Moves to the next lane's line, adding height and space, both of which are
                // negative for the reversed arrangement.
                laneY += laneHeightConverted;
                laneY += laneSpaceConverted;
            }
            return ret;
        }

        //Very similar to RenderDisabledLaneSections, but with AutoWaste instead
        private void RenderAutoWaste(DefectsData defectsData, int lane, double laneY, double max, double left, double right,
            double logicalToPhysical, IWpfRollMapControlConfiguration config, Pen pen, DrawingContext dc)
        {
            double left_x, right_x;

            // A lane index outside the LaneWaste array draws nothing for this lane.
            ListLaneWaste[] ListLaneAutomatedWaste = defectsData.LaneWaste;

            if ((lane < 0) || (lane >= ListLaneAutomatedWaste.Length))
                return;

            // Works on an array taken from the lane's waste list, so the loop indexes a fixed
            // snapshot.
            WasteStartStop[] workList = ListLaneAutomatedWaste[lane].ToArray();

            if (workList.Length == 0)
                return;

            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext sgc = geometry.Open();
            int repeatCount = 0;
            Point offDefectStart = new Point(0, laneY);
            Point offDefectEnd = new Point(0, laneY);

            for (int index = 0; index < workList.Length; ++index)
            {
                WasteStartStop startStop = workList[index];
                if (startStop == null)
                    continue;
                // Entries with a negative start are skipped.
                if (startStop.Start < 0)
                    continue;

                double start = startStop.Start;
                double stop = startStop.Stop;
                // A stop of double.MaxValue marks waste that has not ended yet, and it is drawn up
                // to max.
                if (stop == double.MaxValue)
                    stop = max;

                // Waste that ends before the visible range is skipped, and its start is clamped to
                // left.
                if (stop < left)
                    continue;

                if (start < left)
                    start = left;

                // The loop ends at the first entry that starts beyond the visible range, so later
                // entries are not examined.
                if (start > right)
                    break;

                if (stop > right)
                    stop = right;

                left_x = config.RollDirection == RollDirection.LeftRight ? (start - left) * logicalToPhysical : (right - start) * logicalToPhysical;
                // The right end is extended by one logical unit, capped at the visible width, or
                // floored at 0 when mirrored. Example: left 0, right 100, scale 2, waste 10 to 20
                // gives 20 to 42 for LeftRight and 180 to 158 for RightLeft.
                right_x = config.RollDirection == RollDirection.LeftRight ? Math.Min(right - left, stop - left + 1.0) * logicalToPhysical : Math.Max(0.0, right - stop - 1.0) * logicalToPhysical;

                offDefectStart.X = left_x;
                offDefectEnd.X = right_x;

                // Draw the Line
                sgc.BeginFigure(offDefectStart, false, false);
                sgc.LineTo(offDefectEnd, true /* is stroked */, false /* is smoothed */);

                ++repeatCount;
                // After 101 figures the geometry is closed, frozen and drawn, and a new one is
                // opened. This bounds the size of each geometry.
                if (repeatCount > 100)
                {
                    sgc.Close();
                    geometry.Freeze();
                    dc.DrawGeometry(null /* no fill */, pen, geometry);
                    repeatCount = 0;
                    geometry = new StreamGeometry();
                    sgc = geometry.Open();
                }
            }
            // The last geometry is always closed and frozen, but drawn only when it holds figures.
            sgc.Close();
            geometry.Freeze();
            if (repeatCount > 0)
                dc.DrawGeometry(null /* no fill */, pen, geometry);
        }

        private void RenderDisabledLaneSections(DefectsData defectsData, int lane, double laneY, double max, double left, double right, 
            double logicalToPhysical, IWpfRollMapControlConfiguration config, Pen pen, DrawingContext dc)
        {
            // Sections are indexed directly by lane from LaneOffOn.
            List<LaneDisabledStartStop> DefectsOffOnList = defectsData.LaneOffOn[lane]; // in normal direction
            int count = DefectsOffOnList.Count;
            if (count == 0)
                return;
            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext sgc = geometry.Open();
            var left_x = 0.0;
            var right_x = 0.0;
            var repeatCount = 0;
            Point offDefectStart = new Point(0, laneY);
            Point offDefectEnd = new Point(0, laneY);

            for (int defectNr = 0; defectNr < count; ++defectNr)
            {
                var startStop = DefectsOffOnList[defectNr];
                if (startStop == null)
                    continue;
                if (startStop.Start < 0)
                    continue;
                // Sections that start after the current config.Position are skipped.
                if (config.Position < startStop.Start)
                    continue;

                var start = startStop.Start;
                var stop = startStop.Stop;

                // Both ends are clamped into the visible range, so a section lying wholly outside
                // it becomes a zero-length line at the edge.
                if (start < left)
                    start = left;
                if (start > right)
                    start = right;
                if (stop < left)
                    stop = left;
                if (stop > right)
                    stop = right;
                // A section reaching past the current position is drawn only up to Position + 0.5.
                if (stop > config.Position)
                    stop = config.Position + 0.5;
                if (stop == double.MaxValue) //this is the default out value, when not found stop lane
                    stop = max;

                left_x = config.RollDirection == RollDirection.LeftRight ? (start - left) * logicalToPhysical : (right - start) * logicalToPhysical;
                // Unlike waste, the right end is not extended by one unit. Both ends use the same
                // mirroring as the defect ticks.
                right_x = config.RollDirection == RollDirection.LeftRight ? (stop - left) * logicalToPhysical : (right - stop) * logicalToPhysical;
                offDefectStart.X = left_x;
                offDefectEnd.X = right_x;

                // Draw the Line
                sgc.BeginFigure(offDefectStart, false, false);
                sgc.LineTo(offDefectEnd, true /* is stroked */, false /* is smoothed */);

                repeatCount++;

                if (repeatCount > 100)
                {
                    sgc.Close();
                    geometry.Freeze();
                    dc.DrawGeometry(null /* no fill */, pen, geometry);
                    repeatCount = 0;
                    geometry = new StreamGeometry();
                    sgc = geometry.Open();
                }
            }
            sgc.Close();
            geometry.Freeze();
            if (repeatCount > 0)
                dc.DrawGeometry(null /* no fill */, pen, geometry);
        }

        private int RenderDefectsOnLane(TubeSystem.Objects.RollMap.IDefectsData defectsData, int lane, DrawingContext dc, double thisMaximum, 
            double leftValues, double rightValues, double laneY, double height, double acceptedHeight, double logicalToPhysicalDir, 
            double startSiteValues, double repeatOffset, nqWpfDrawingInstruments drawingInstruments, bool useSmallPen)
        {
            // A pending rebuild from a settings change runs here, before the category list is
            // read.
            if (m_ReconfigurationNeeded)
                Reconfigurate();

            try
            {
                // here the magic happens :)
                Pen SmallSizeDefectPen = drawingInstruments.SmallSizedDefectPen;
                Pen MediumSizeDefectPen = drawingInstruments.MediumSizedDefectPen;
                Pen LargeSizeDefectPen = drawingInstruments.LargeSizedDefectPen;
                Pen PenBarcodeDefect = drawingInstruments.BarcodeDefectPen;
                Pen PenMeasurementDefect = drawingInstruments.MeasurementDefectPen;
                Pen PenOcrDefect = drawingInstruments.OCRDefectPen;
                Pen PenDeltaEDefect = drawingInstruments.DeltaEDefectPen;

                // On a disabled lane, every category's pen is replaced by AcceptedDefectPen.
                if (useSmallPen)
                {
                    SmallSizeDefectPen = drawingInstruments.AcceptedDefectPen;
                    MediumSizeDefectPen = drawingInstruments.AcceptedDefectPen;
                    LargeSizeDefectPen = drawingInstruments.AcceptedDefectPen;
                    PenBarcodeDefect = drawingInstruments.AcceptedDefectPen;
                    PenDeltaEDefect = drawingInstruments.AcceptedDefectPen;
                    PenMeasurementDefect = drawingInstruments.AcceptedDefectPen;
                    PenOcrDefect = drawingInstruments.AcceptedDefectPen;
                }

                int totalReal = 0;
                bool acceptedDefectsGiven = false;

                InspectionDefects lanedefects = defectsData.Defects;
                // Only the categories left by Reconfigurate are drawn. A category with no case
                // below keeps laneDefects null.
                int categoriesCount = m_CategoriesToDraw.Count;
                for (int i = 0; i < categoriesCount; i++)
                {
                    double useHeight = height;
                    acceptedDefectsGiven = false;
                    var usedDefectPen = (Pen)null;
                    IList<LaneError> laneDefects = null;

                    DefectCategory category = m_CategoriesToDraw[i].Item1;
                    switch (category)
                    {
                        case DefectCategory.InspectionSmall:
                            // The three size categories come from per-lane lists in Defects, while
                            // the feature categories are fetched by lane and type from
                            // FeatureDefects.
                            laneDefects = lanedefects.Small[lane];
                            usedDefectPen = SmallSizeDefectPen;
                            break;
                        case DefectCategory.InspectionMedium:
                            laneDefects = lanedefects.Medium[lane];
                            usedDefectPen = MediumSizeDefectPen;
                            break;
                        case DefectCategory.InspectionLarge:
                            laneDefects = lanedefects.Large[lane];
                            usedDefectPen = LargeSizeDefectPen;
                            break;
                        case DefectCategory.Barcode:
                            laneDefects = defectsData.FeatureDefects.GetLaneByType(lane, category);
                            usedDefectPen = PenBarcodeDefect;
                            break;
                        case DefectCategory.DeltaE:
                            laneDefects = defectsData.FeatureDefects.GetLaneByType(lane, category);
                            usedDefectPen = PenDeltaEDefect;
                            break;
                        case DefectCategory.DistanceMonitoring:
                            laneDefects = defectsData.FeatureDefects.GetLaneByType(lane, category);
                            usedDefectPen = PenMeasurementDefect;
                            break;
                        case DefectCategory.OCR:
                            laneDefects = defectsData.FeatureDefects.GetLaneByType(lane, category);
                            usedDefectPen = PenOcrDefect;
                            break;
                        case DefectCategory.QLinkAccepted:
                            laneDefects = lanedefects.GetAcceptedFromLane(lane);
                            usedDefectPen = drawingInstruments.AcceptedDefectPen;
                            // Accepted ticks use AcceptedDefectHeightHalf instead of half the lane
                            // height.
                            useHeight = acceptedHeight;
                            // This flag is reset for every category, so only the Accepted
                            // category draws its accepted defects.
                            acceptedDefectsGiven = true;
                            break;
                    }
                    totalReal += RenderDefects(dc, thisMaximum, leftValues, rightValues, laneY, useHeight, logicalToPhysicalDir, startSiteValues, repeatOffset, usedDefectPen, laneDefects, acceptedDefectsGiven);
                }
                return totalReal;
            }
            catch (Exception)
            {
                // Any exception stops the remaining categories of this lane and returns 0, which
                // also drops the count of ticks already drawn for it.
                return 0;
            }
        }

        private static int RenderDefects(DrawingContext dc, double thisMaximum, double leftValues, double rightValues, double laneY, double halfHeight, double logicalToPhysicalDir, double startSiteValues, double repeatOffset, Pen usedDefectPen, IList<LaneError> laneDefects, bool renderAccepted)
        {
            int ret = 0;
            double X;
            int repeatCount = 0;
            // Each tick is a vertical line at the defect's X, from laneY - halfHeight to laneY +
            // halfHeight, and only X changes per defect.
            Point start = new Point(0, laneY - halfHeight);
            Point end = new Point(0, laneY + halfHeight);
            if (laneDefects.Count == 0)
                return 0;
            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext sgc = geometry.Open();
            int count = laneDefects.Count;
            for (int defectNr = 0; defectNr < count; ++defectNr)
            {
                var laneError = laneDefects[defectNr];
                if (laneError == null)
                    continue;
                // Unless the Accepted category is being drawn, defects marked as
                // accepted are left out of the other categories.
                if (!renderAccepted)
                {
                    if (laneError.Accepted)
                        continue;
                }
                var defectPosition = laneError.DefectPosition;
                // Defects before the visible range are skipped.
                if (defectPosition < leftValues)
                    continue;

                // The loop ends at the first defect whose position + 1 passes right or
                // thisMaximum. Example: with right 200, a defect at 199.5 gives 200.5, and no
                // later entry is drawn.
                if (defectPosition + 1 > rightValues || defectPosition + 1 > thisMaximum)
                    break;

                if (defectPosition < leftValues || defectPosition > rightValues)
                    continue;

                // X uses the start side and signed scale from Render, plus the half-size offset.
                X = (laneError.DefectPosition - startSiteValues) * logicalToPhysicalDir + repeatOffset;
                start.X = end.X = X;
                // Draw the Line
                sgc.BeginFigure(start, false, false);
                sgc.LineTo(end, true /* is stroked */, false /* is smoothed */);

                repeatCount++;

                if (repeatCount > 100)
                {
                    sgc.Close();
                    geometry.Freeze();
                    dc.DrawGeometry(null /* no fill */, usedDefectPen, geometry);
                    // The count grows by each flushed batch, so the result equals the number of
                    // figures actually drawn.
                    ret += repeatCount;
                    repeatCount = 0;
                    geometry = new StreamGeometry();
                    sgc = geometry.Open();
                }
            }
            sgc.Close();
            geometry.Freeze();
            if (repeatCount > 0)
            {
                dc.DrawGeometry(null /* no fill */, usedDefectPen, geometry);
                ret += repeatCount;
            }
            return ret;
        }

        private void Reconfigurate()
        {
            // Keeps only the enabled filter items, in filter order.
            var destination = m_DefectCategoryFilterSettings.AvailableFilter.Cast<IDefectCategoryFilterItem>()
                .Where(item => item.Enabled)
                .Select(item => (item.DefectCategory, item.Enabled))
                .ToList();

            // The flag is cleared before the list is built, so a settings change during this call
            // sets it again and triggers another rebuild.
            m_ReconfigurationNeeded = false;
            // With feature display off, Barcode, DistanceMonitoring, DeltaE and OCR are removed,
            // and the size, accepted and any other categories stay. The loop runs backwards so
            // that RemoveAt does not shift entries not yet visited.
            if (!m_RollMapSettings.ShowFeaturesOnDefectLanes)
            {
                for (int i = destination.Count - 1; i >= 0; i--)
                {
                    if (!destination[i].Item2)
                    {
                        destination.RemoveAt(i);
                        continue;
                    }

                    switch (destination[i].Item1)
                    {
                        case DefectCategory.InspectionSmall:
                            continue;
                        case DefectCategory.InspectionMedium:
                            continue;
                        case DefectCategory.InspectionLarge:
                            continue;
                        case DefectCategory.Barcode:
                        case DefectCategory.DistanceMonitoring:
                        case DefectCategory.DeltaE:
                        case DefectCategory.OCR:
                            destination.RemoveAt(i);
                            break;
                        case DefectCategory.QLinkAccepted:
                            continue;
                        default:
                            continue;
                    }
                }
            }

            // The field is given a new list rather than changed in place, so a render that already
            // read the old list keeps a consistent one.
            m_CategoriesToDraw = destination;
            FilterChanged();
        }

        // Lazy initialization for IDefectCategoryFilter settings that may change after application start
        private static IDefectCategoryFilterSettings m_DefectCategoryFilterSettings => ServiceExtensions.Settings[SettingsType.DefectCategoryFilter] as IDefectCategoryFilterSettings;
        /// <summary>
        /// Both properties look the settings up again on each read. The constructor's handlers stay
        /// on whichever objects the registry returned at construction.
        /// </summary>
        private static IRollMapSettings m_RollMapSettings => ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;
    }
}
