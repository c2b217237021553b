/*
 * Draws an outlined rectangle that highlights the selected defect on the roll map. Replace turns a
 * lane index and a position along the roll into Location, Width and Height using the layout in
 * ConfigurationProvider, then calls InvalidateVisual. OnRender then strokes the rectangle with the
 * current Pen. Replace also remembers the last position and mode, so a repeated selection at the
 * same position keeps its earlier full-height or lane-only form.
 */
using System.Windows;
using System.Windows.Media;

namespace JalbeNix
{
    internal class DefectSelection : FrameworkElement
    {
        /// <summary>
        /// This must be assigned before Replace runs, because every geometry value is read through
        /// it.
        /// </summary>
        public RollMap.IWpfRollMapControlConfiguration ConfigurationProvider;
        /// <summary>
        /// This is a mutable struct field, so Replace can set X and Y in place, and OnRender uses
        /// it as the rectangle's corner.
        /// </summary>
        public Point Location;
        protected Brush mBrush;

        public Brush Brush
        {
            get => mBrush;
            set
            {
                // Redraws only when a different brush reference is assigned, so setting the same
                // brush again causes no render.
                if (mBrush != value)
                {
                    mBrush = value;
                    InvalidateVisual();
                }
            }
        }

        public Pen Pen
        {
            get => mPen;
            set
            {
                if (mPen != value)
                {
                    mPen = value;
                    InvalidateVisual();
                }
            }
        }

        public virtual void Replace(double scale, double defectPen_Thickness, int lane, double defectPosition,
            bool entireRepeatSelected = false)
        {
            var widthOfLane = ConfigurationProvider.CurrentDefectSize;

            var left = ConfigurationProvider.VirtualX;
            var right = left + ConfigurationProvider.VirtualWidth / ConfigurationProvider.CurrentDefectSize;

            var laneOffsetFactor = ConfigurationProvider.LaneArrangement == RollMap.LaneArrangement.UpDown
                ? ConfigurationProvider.LaneHeight + ConfigurationProvider.LaneSpace
                : -ConfigurationProvider.LaneHeight - ConfigurationProvider.LaneSpace;
            double top;

            var heightOfLane = 0d;

            var horizontalPosition = ConfigurationProvider.RollDirection == RollMap.RollDirection.LeftRight
                ? defectPosition - left
                : right - defectPosition - 1.0;

            // If the same position is selected again, the mode from the previous call overrides
            // the argument. Before any call the stored values are 0 and false, so a first call at
            // position 0 takes the lane-only branch.
            if (defectPosition == m_LastPosition)
            {
                entireRepeatSelected = m_LastEntireRepeatSelected;
            }

            if (entireRepeatSelected == false)
            {
                // The extra 10 adds a 5-unit margin above and below the lane. Subtracting half of
                // this height from the lane's coordinate centres the box on the lane.
                heightOfLane = ConfigurationProvider.LaneHeight + (5.0 + 5.0);
                var offsetToAccountForHeight = heightOfLane / 2.0;
                top = (ConfigurationProvider.LaneArrangement == RollMap.LaneArrangement.UpDown
                          ? ConfigurationProvider.lanesStart
                          : ConfigurationProvider.lanesStop)
                      + lane * laneOffsetFactor - offsetToAccountForHeight;
            }
            else
            {
                // In full-height mode the box runs from half a lane and half a spacing above
                // lanesStart down to half a track and half a spacing below tracksStop. This covers
                // every lane and track whatever the arrangement.
                top = ConfigurationProvider.lanesStart - ConfigurationProvider.LaneHeight / 2.0 -
                      ConfigurationProvider.LaneSpace / 2.0;
                var bottom = ConfigurationProvider.tracksStop + ConfigurationProvider.TrackHeight / 2.0 +
                             ConfigurationProvider.TrackSpace / 2.0;
                heightOfLane = bottom - top;
            }

            Location.X = horizontalPosition * widthOfLane;
            Location.Y = top;
            Height = heightOfLane;

            Width = defectPen_Thickness;

            // Sets the dependency property only when it changes, so repeated selections raise no
            // visibility change.
            if (Visibility != Visibility.Visible) Visibility = Visibility.Visible;
            m_LastPosition = defectPosition;
            m_LastEntireRepeatSelected = entireRepeatSelected;


            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Visibility == Visibility.Visible)
            {
                // There is no fill, only the pen outline. The size comes from RenderSize, which
                // reflects the Width and Height that Replace set once layout has run.
                drawingContext.DrawRectangle(null, mPen, new Rect(Location, RenderSize));
            }
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }
        protected Pen mPen = new Pen(Brushes.SteelBlue, 1);
        private double m_LastPosition;
        private bool m_LastEntireRepeatSelected;
    }
}
