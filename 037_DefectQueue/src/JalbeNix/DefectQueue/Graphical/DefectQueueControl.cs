/*
 * Keeps the defect queue's picture of the web in step with the camera. Each UpdateQueue copies the
 * shared defect list and turns each defect's processed line count into a distance past the camera.
 * It keeps one Repeat per repeat ID for those inside the visible range and drops the rest. The
 * Repeat objects are the shared state that OnRender draws and the mouse hit test reads, while
 * m_Defects maps them back to the defect passed out with DefectSelected. Positions are kept along
 * the web from where it enters, and Place alone turns them into control coordinates for the flow
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalbeNix.DefectQueue.Utils;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace JalbeNix.DefectQueue.Graphical
{
    /// <summary>
    /// Draws the visible web as a strip running in the set flow direction: camera, target and
    /// signal positions as lines and each queued defect as a box one repeat long at its current
    /// place. A click on a box selects its defect.
    /// </summary>
    public class DefectQueueControl : FrameworkElement
    {
        /// <summary>
        /// Raised for a clicked box, for a defect crossing the target and for a change of the next
        /// defect to be placed; the empty delegate lets it be raised with no subscriber.
        /// </summary>
        public event Action<IDefect, DefectSelectionAction> DefectSelected = delegate { };

        private IDefectQueueSettings m_Settings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
        private ICameraInfoService m_CameraInfo = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
        private TranslationOffsets m_Offsets = new TranslationOffsets();
        private TranslationOffsets.Distances m_Range = new TranslationOffsets.Distances();

        /// <summary>
        /// Shown repeats and their defects, both by repeat ID.
        /// </summary>
        private Dictionary<int, Repeat> m_Repeats = new Dictionary<int, Repeat>();
        private Dictionary<int, IDefect> m_Defects = new Dictionary<int, IDefect>();
        /// <summary>
        /// Starts at the lowest value so the first update never counts as a rewind.
        /// </summary>
        private long m_LastSignalLine = long.MinValue;
        /// <summary>
        /// Internal ID of the last reported next defect, -1 for none, so ShowNextDefect is raised
        /// only when that defect changes.
        /// </summary>
        private int m_NextDefectID = -1;

        /// <summary>
        /// The service's defect list. It is only read here, apart from the Skipped and Remove flags.
        /// </summary>
        public List<IDefect> DefectList { get; set; }

        private bool Horizontal => m_Settings.FlowDirection == FlowDirections.LeftToRight || m_Settings.FlowDirection == FlowDirections.RightToLeft;
        private double WebLength => Horizontal ? ActualWidth : ActualHeight;
        private double Lateral => Horizontal ? ActualHeight : ActualWidth;
        /// <summary>
        /// Screen length of one repeat box, never below 4 pixels: 800 pixels with 20 repeats in
        /// range gives 40, and no repeats in range gives 4.
        /// </summary>
        private double RepeatLength => Math.Max(4, m_Range.Repeats > 0 ? WebLength / m_Range.Repeats : 0);

        /// <summary>
        /// Moves every defect to its place for the last camera stripe. A signal line lower than
        /// the last one means the web was rewound: the defects past it are marked rewound.
        /// </summary>
        public void UpdateQueue()
        {
            if (DefectList == null)
                return;

            IDefect[] defects;
            try
            {
                // Works on a copy so the loops below don't run over a list the service may change.
                defects = DefectList.ToArray();
            }
            catch (ArgumentException)
            {
                // The list changed while being copied; the next tick takes it.
                return;
            }

            CameraStripeInfo stripe = m_CameraInfo.LastCameraStripe;
            if (stripe.SignalLine < m_LastSignalLine)
            {
                foreach (var defect in defects)
                {
                    // Every defect is given the new signal line; whether it then counts as rewound
                    // is decided by the defect.
                    defect.SetRewound(stripe.SignalLine);
                    if (defect.Rewound && m_Settings.RemoveRewoundDefects)
                        defect.Remove = true;
                }
            }
            m_LastSignalLine = stripe.SignalLine;

            // Offsets and visible range are reread on every update, so changed settings show on
            // the next tick.
            m_Offsets.Reconfigure();
            m_Range.UpdateValues(m_Settings.VisibleWebRange);

            var shown = new HashSet<int>();
            foreach (var defect in defects)
            {
                // Lines the defect has moved on since it passed the camera.
                long position = m_Offsets.CameraPosition.Lines + stripe.StopCameraLine - defect.ProcessedLines;
                if (defect.Remove || position < 0 || position > m_Range.Lines)
                    continue;

                // Repeats are reused across ticks, so their selection and last target distance
                // carry over.
                if (!m_Repeats.TryGetValue(defect.RepeatID, out Repeat repeat))
                {
                    repeat = new Repeat(defect.RepeatID, 0) { ID = defect.RepeatID };
                    m_Repeats.Add(defect.RepeatID, repeat);
                }

                repeat.BeginTransaction();
                // Q-Link entries are expected marks, not defects.
                repeat.IsDefect = defect.InspectionDefectType != InspectionDefectType.QLink;
                repeat.Rewound = defect.Rewound;
                repeat.Skip(defect.Skipped, Lateral);
                repeat.CommitTransaction();

                // The old distance is kept to catch the crossing of the target below.
                long before = repeat.DistanceToTarget;
                // Positive while the defect is still before the target: target at 900 lines and
                // defect at 700 give 200.
                repeat.DistanceToTarget = m_Offsets.TargetPosition.Lines - position;
                // Scales lines to pixels; the Max guards a zero range.
                repeat.UpdateCoordinates(position * WebLength / Math.Max(1, m_Range.Lines));
                m_Defects[defect.RepeatID] = defect;
                shown.Add(defect.RepeatID);

                // TargetReached fires once, on the tick where the distance goes from positive to
                // zero or below, and only for unskipped defects that aren't Q-Link marks.
                if (m_Settings.ShowDefectOnTarget && before > 0 && repeat.DistanceToTarget <= 0 && repeat.IsDefect && !repeat.Skipped)
                    DefectSelected(defect, DefectSelectionAction.TargetReached);
            }

            // The keys are copied first because the dictionaries change inside the loop; repeats
            // not seen this tick have left the range or were removed.
            foreach (int id in m_Repeats.Keys.Where(k => !shown.Contains(k)).ToArray())
            {
                m_Repeats.Remove(id);
                m_Defects.Remove(id);
            }

            // Chosen after stale repeats are gone, so a defect that left the range can't be the
            // next one.
            Repeat next = NextDefectToBePlaced();
            int nextID = next?.InternalID ?? -1;
            if (nextID != m_NextDefectID)
            {
                // Stored even with the setting off, so turning it on later reports only the next
                // change.
                m_NextDefectID = nextID;
                if (next != null && m_Settings.ShowNextDefectToBePlaced)
                    DefectSelected(m_Defects[nextID], DefectSelectionAction.ShowNextDefect);
            }

            InvalidateVisual();
        }

        /// <summary>
        /// The defect that reaches the target next is skipped: it is no longer placed.
        /// </summary>
        public void SkipNextDefectToBePlaced()
        {
            Repeat next = NextDefectToBePlaced();
            if (next == null)
                return;

            // The flag is also set on the service's defect, so the next UpdateQueue keeps the
            // repeat skipped instead of resetting it from the defect.
            m_Defects[next.InternalID].Skipped = true;
            next.Skip(true, Lateral);
            InvalidateVisual();
        }

        /// <summary>
        /// Empties the drawing; with clearSelection the selected repeat is forgotten as well.
        /// </summary>
        public void Clean(bool clearSelection)
        {
            if (clearSelection)
                foreach (var repeat in m_Repeats.Values)
                    repeat.IsSelected = false;

            // Repeats come back on the next UpdateQueue for defects still in range.
            m_Repeats.Clear();
            m_Defects.Clear();
            m_NextDefectID = -1;
            InvalidateVisual();
        }

        private Repeat NextDefectToBePlaced()
        {
            // Among unskipped real defects still before the target, the one with the smallest
            // distance; null if there is none.
            return m_Repeats.Values.Where(r => r.IsDefect && !r.Skipped && r.DistanceToTarget > 0)
                                   .OrderBy(r => r.DistanceToTarget)
                                   .FirstOrDefault();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Point p = e.GetPosition(this);
            // Turns the click into a distance along the web from where it enters, the same measure
            // as Repeat.X, mirrored for right-to-left and bottom-up flow.
            double along = m_Settings.FlowDirection == FlowDirections.LeftToRight ? p.X :
                           m_Settings.FlowDirection == FlowDirections.RightToLeft ? ActualWidth - p.X :
                           m_Settings.FlowDirection == FlowDirections.TopDown ? p.Y : ActualHeight - p.Y;

            // The first repeat whose box spans the click along the web is hit; the position across
            // the strip isn't checked.
            Repeat hit = m_Repeats.Values.FirstOrDefault(r => Math.Abs(r.X - along) <= RepeatLength / 2);
            if (hit == null)
                return;

            foreach (var repeat in m_Repeats.Values)
                repeat.IsSelected = repeat == hit;
            DefectSelected(m_Defects[hit.InternalID], DefectSelectionAction.ForceAndVisualize);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(BrushOf(m_Settings.BackgroundColor), null, new Rect(RenderSize));
            // Without a visible range only the background is drawn, which also keeps the scale
            // below from dividing by zero.
            if (m_Range.Lines <= 0)
                return;

            double scale = WebLength / m_Range.Lines;
            DrawMark(dc, m_Offsets.CameraPosition.Lines * scale, new SolidColorBrush(m_Settings.CameraPositionColor));
            DrawMark(dc, m_Offsets.TargetPosition.Lines * scale, BrushOf(m_Settings.TargetPositionColor));
            if (m_Offsets.SignalPosition.Visible)
                DrawMark(dc, m_Offsets.SignalPosition.Lines * scale, BrushOf(m_Settings.DirectionArrowColor));

            double length = RepeatLength;
            foreach (var repeat in m_Repeats.Values)
            {
                // Selection wins over rewound, rewound over mark, and a defect is coloured by
                // whether it is still before the target.
                Brush fill = repeat.IsSelected ? BrushOf(m_Settings.SelectedColor) :
                             repeat.Rewound ? new SolidColorBrush(m_Settings.RewoundColor) :
                             !repeat.IsDefect ? BrushOf(m_Settings.RepeatColor) :
                             repeat.DistanceToTarget > 0 ? BrushOf(m_Settings.DefectColorWithinTargetDistance) :
                             BrushOf(m_Settings.DefectColorOutsideTargetDistance);
                // One repeat long, centred on X, covering the middle half of the strip across,
                // shifted by Y.
                Rect box = Place(repeat.X - length / 2, repeat.X + length / 2, Lateral / 4 + repeat.Y, Lateral * 3 / 4 + repeat.Y);
                dc.DrawRectangle(fill, null, box);

                if (m_Settings.ShowRepeatID)
                {
                    var text = new FormattedText(repeat.ID.ToString(), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                                                 new Typeface("Segoe UI"), 12, Brushes.Black);
                    dc.DrawText(text, new Point(box.X + (box.Width - text.Width) / 2, box.Y + (box.Height - text.Height) / 2));
                }
            }
        }

        private void DrawMark(DrawingContext dc, double along, Brush brush)
        {
            // A 2-pixel line across the whole strip.
            dc.DrawRectangle(brush, null, Place(along - 1, along + 1, 0, Lateral));
        }

        /// <summary>
        /// Turns a range along the web (from where the web comes in) and across it into a
        /// rectangle of this control.
        /// </summary>
        private Rect Place(double along0, double along1, double across0, double across1)
        {
            // Example: 800 pixels wide, right to left, along 100 to 140 gives x from 660 to 700.
            switch (m_Settings.FlowDirection)
            {
                case FlowDirections.RightToLeft:
                    return new Rect(new Point(ActualWidth - along1, across0), new Point(ActualWidth - along0, across1));
                case FlowDirections.TopDown:
                    return new Rect(new Point(across0, along0), new Point(across1, along1));
                case FlowDirections.BottomUp:
                    return new Rect(new Point(across0, ActualHeight - along1), new Point(across1, ActualHeight - along0));
                default:
                    return new Rect(new Point(along0, across0), new Point(along1, across1));
            }
        }

        private static Brush BrushOf(string value)
        {
            ColorConvertion.TryGetColorFromString(value, out Color color);
            return new SolidColorBrush(color);
        }
    }
}
