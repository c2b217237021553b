/*
 * Extends the shared image control with calibration overlays drawn on its canvas. It shows three
 * stripe lines and a horizontal center line, two vertical border lines, and edge lines. A press
 * and release that stay within a few pixels, landing between the outer stripe lines, adds or
 * removes a pair of distance markers through the DistancePositionControl it owns. When
 * IsRightSplit has a value, the control works as one split pane. In that mode it zooms to one end
 * of its camera's section, ignores mouse presses and the wheel, and recomputes the zoom whenever
 * the grid is resized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Media;
using ImageUI.WpfControls;
using System.Windows.Input;

namespace TubeCalibration.UI
{
    public class CalibrationImageControlImpl : ImageControl
    {
        /// <summary>
        /// Divides the canvas width into equal camera sections in UpdateSplit.
        /// </summary>
        public static int NumCameras => m_HardwareSettings.ExpectedCameraCount;

        /// <summary>
        /// Largest per-axis movement between press and release that still counts as a click: a
        /// press at (100,50) and release at (103,52) is a click, but a release at (104,50) is a
        /// drag.
        /// </summary>
        private const int maximumDistanceAllowedToRateAsMoved = 3;
        /// <summary>
        /// A click closer than this to an existing marker pair's CenterX removes that pair instead
        /// of adding a new one.
        /// </summary>
        private const int minimumDistanceToAddPosition = 10;
        /// <summary>
        /// Each marker tick spans this many pixels above and below its anchor Y.
        /// </summary>
        private const int lineLengthHalf = 5;

        protected Line aboveVerticalCenterLine;
        protected Line verticalCenterLine;
        protected Line belowVerticalCenterLine;
        protected Line horizontalCenterLine;

        protected Line verticalBorderLeft;
        protected Line verticalBorderRight;

        protected Grid lineGrid;

        protected Style markerStyle;
        protected Style infoStyle;

        /// <summary>
        /// Resolved once when the type is first used. The as cast leaves this null if the settings
        /// entry is a different type.
        /// </summary>
        private static readonly Brilato.Core.SystemSettings.HardwareSettings m_HardwareSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Hardware] as Brilato.Core.SystemSettings.HardwareSettings;

        /// <summary>
        /// Holds exactly the lines added by SetEdgeLines and AddCrossLine, so ClearEdgeLines
        /// removes them and leaves the other canvas children alone.
        /// </summary>
        private readonly List<Line> edgeLines = new List<Line>();

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<int> DistancePositionClicked = _ => { };

        private readonly DistancePositionControl distancePositionControl = new DistancePositionControl();

        /// <summary>
        /// Grid coordinates of the last left-button press, compared with the release point to tell
        /// a click from a drag.
        /// </summary>
        private Point start;

        public bool UsedAsSplitWindow => IsRightSplit != null;

        /// <summary>
        /// In split mode, true shows the right end of the camera's section and false shows the left
        /// end.
        /// </summary>
        public bool? IsRightSplit { get; set; }

        /// <summary>
        /// Stripe camera index. Left most camera from user perspective is zero
        /// </summary>
        public int CameraIndex { get; set; }

        public bool CanCreateDistanceMarker { get; set; } = true;

        public double CenterY => this.verticalCenterLine.Y1;

        /// <summary>
        /// After SetHorizontalLineY(200, 40, ...), the above line sits at 160, so this is 40, the
        /// stripe half-height.
        /// </summary>
        private double DistanceY => CenterY - this.aboveVerticalCenterLine.Y1;

        public List<DistancePosition> DistancePositions => distancePositionControl.Positions;

        /// <summary>
        /// Kept so a grid resize can rerun UpdateSplit with the last requested center and line
        /// count.
        /// </summary>
        private double splitCenterY;
        private double splitNumberOfLinesToShow;

        /// <summary>
        /// Replaces all previous edge lines and the cross line. It draws one yellow line per
        /// position, plus a red line at abs unless abs is negative.
        /// </summary>
        public void SetEdgeLines(IEnumerable<double> positions, double abs)
        {
            void AddLine(double pos, Brush stroke)
            {
                var lineVertical = new Line
                {
                    X1 = pos,
                    X2 = pos,
                    Y1 = 0,
                };

                // Binding Y2 to the inner canvas height keeps the line spanning the full height as
                // the canvas resizes.
                lineVertical.SetBinding(Line.Y2Property, new Binding("ActualHeight") { ElementName = "canvasInner" });
                lineVertical.Stroke = stroke;

                this.canvas.Children.Add(lineVertical);
                edgeLines.Add(lineVertical);
            }

            ClearEdgeLines();

            foreach (var position in positions)
            {
                AddLine(position, Brushes.Yellow);
            }

            if (abs >= 0)
            {
                AddLine(abs, Brushes.Red);
            }
        }

        /// <summary>
        /// Draws a thick red diagonal from the top-left corner to the bottom-right corner, with
        /// both ends bound to the inner canvas size. It is tracked with the edge lines, so the next
        /// clear removes it.
        /// </summary>
        public void AddCrossLine()
        {
            var lineVertical = new Line
            {
                X1 = 0,
                Y1 = 0,
            };

            lineVertical.SetBinding(Line.Y2Property, new Binding("ActualHeight") { ElementName = "canvasInner" });
            lineVertical.SetBinding(Line.X2Property, new Binding("ActualWidth") { ElementName = "canvasInner" });

            lineVertical.Stroke = Brushes.Red;
            lineVertical.StrokeThickness = 5;

            this.canvas.Children.Add(lineVertical);
            edgeLines.Add(lineVertical);
        }

        public void ClearEdgeLines()
        {
            foreach (var lineVertical in edgeLines)
            {
                this.canvas.Children.Remove(lineVertical);
            }
            edgeLines.Clear();
        }

        protected void OnGridMainSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (UsedAsSplitWindow)
                UpdateSplit();
        }

        /// <summary>
        /// In split mode the press is dropped before the base handler runs, so neither the base
        /// zoom nor start is updated.
        /// </summary>
        protected override void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //calibration zoom not implemented
            if (UsedAsSplitWindow)
                return;

            base.image_MouseLeftButtonDown(sender, e);
            this.start = e.GetPosition(this.grid);
        }

        protected override void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.image_MouseLeftButtonUp(sender, e);

            var position = e.GetPosition(this.canvas);
            // The move check uses grid coordinates because start was taken in grid coordinates,
            // while the marker itself is placed in canvas coordinates.
            if (!CheckMoved(this.start, e.GetPosition(this.grid)))
            {
                // The bounds are strict, so a click exactly on either outer line adds nothing.
                if (position.Y > this.aboveVerticalCenterLine.Y1 && position.Y < this.belowVerticalCenterLine.Y1) // between above and below vertical line
                {
                    AddOrRemoveDistancePosition(position, CenterY, DistanceY);
                }
            }
        }

        private bool CheckMoved(Point start, Point current)
        {
            return Math.Abs(start.X - current.X) > maximumDistanceAllowedToRateAsMoved || Math.Abs(start.Y - current.Y) > maximumDistanceAllowedToRateAsMoved;
        }

        private void AddOrRemoveDistancePosition(Point mousePosition, double centerY, double distance)
        {
            // Half the stripe distance becomes the horizontal half-width. With DistanceY 40, a
            // click at x=300 gives markers at x=280 and x=320, anchored at center minus 40 and
            // center plus 40.
            this.distancePositionControl.AddOrRemove(
                mousePosition.X,
                distance / 2,
                centerY,
                distance,
                minimumDistanceToAddPosition,
                lineLengthHalf,
                this.markerStyle,
                this.infoStyle,
                this);
        }

        public void UpdateSplit(double centerY, double numberOfLinesToShow)
        {
            splitCenterY = centerY;
            splitNumberOfLinesToShow = numberOfLinesToShow;
            UpdateSplit();
        }


        /// <summary>
        /// IsRightSplit must have a value here, or .Value throws. The zoom rectangle takes
        /// splitNumberOfLinesToShow rows and the grid's aspect ratio. For example, a 400x800 grid
        /// gives ratio 0.5, so 100 lines give width 200. A 3000-wide canvas with 3 cameras and
        /// CameraIndex 1 starts the section at 1000, and a right split starts the rectangle at
        /// 1000+1000-200=1800.
        /// </summary>
        public void UpdateSplit()
        {
            var ratio = grid.ActualHeight / grid.ActualWidth;

            var width = splitNumberOfLinesToShow / ratio;

            var oneCameraSize = canvas.ActualWidth / NumCameras;

            var splitOriginY = CameraIndex * oneCameraSize;

            var splitOriginX = IsRightSplit.Value
                ? splitOriginY + oneCameraSize - width
                : splitOriginY;

            // A negative width or line count skips zooming and leaves the previous view in place.
            if (width >= 0 && splitNumberOfLinesToShow >= 0)
            {
                this.ZoomToRectangle(new Rect(
                    splitOriginX,
                    splitCenterY - splitNumberOfLinesToShow / 2,
                    width,
                    splitNumberOfLinesToShow));
            }
        }

        /// <summary>
        /// Places the outer lines at y minus stripeHeightHalf and y plus stripeHeightHalf. Existing
        /// markers are either removed or re-anchored to the new center, using stripeHeightHalf as
        /// their vertical offset.
        /// </summary>
        public void SetHorizontalLineY(int y, int stripeHeightHalf, bool doClearDistancePositions)
        {
            this.SetLineY(this.aboveVerticalCenterLine, y - stripeHeightHalf);
            this.SetLineY(this.verticalCenterLine, y);
            this.SetLineY(this.belowVerticalCenterLine, y + stripeHeightHalf);

            if (doClearDistancePositions)
            {
                distancePositionControl.ClearAll();
            }
            else
            {
                distancePositionControl.UpdateVerticalPosition(y, stripeHeightHalf, lineLengthHalf);
            }
        }

        /// <summary>
        /// With one argument, the borders are symmetric around the horizontal center line's X1.
        /// They are hidden when there is no image, the distance is null, or it exceeds the image
        /// width. With two arguments, each border is measured in from its own image edge.
        /// </summary>
        public void SetVerticalBorders(int? distanceInPixelLeft, int? distanceInPixelsRight = null)
        {
            if (distanceInPixelsRight == null) // Center cut, WhiteBalance
            {
                var clearBorders = (this.image?.Source == null || distanceInPixelLeft == null || distanceInPixelLeft > image.Source.Width);
                SetVerticalBorderVisibility(!clearBorders);
                if (clearBorders)
                {
                    return;
                }

                // Integer division: a center X of 500 and a distance of 201 give borders at 400
                // and 600.
                var halfDistance = distanceInPixelLeft.Value / 2;
                this.SetLineX(this.verticalBorderLeft, (int)this.horizontalCenterLine.X1 - halfDistance);
                this.SetLineX(this.verticalBorderRight, (int)this.horizontalCenterLine.X1 + halfDistance);
            }
            else
            {
                // This branch returns without changing visibility. For a 1000-wide image, 100 and
                // 150 give borders at 100 and 850, and a value of 500 or more on either side
                // leaves the borders where they were.
                if (this.image?.Source == null || distanceInPixelLeft == null ||
                    distanceInPixelLeft >= image.Source.Width / 2 || distanceInPixelsRight >= image.Source.Width / 2)
                {
                    return;
                }

                this.SetLineX(this.verticalBorderLeft, distanceInPixelLeft.Value);
                this.SetLineX(this.verticalBorderRight, (int)(image.Source.Width - distanceInPixelsRight));
            }
        }

        private void SetLineX(Line line, int x)
        {
            line.X1 = x;
            line.X2 = x;
        }

        private void SetVerticalBorderVisibility(bool visible)
        {
            this.verticalBorderLeft.SetVisibility(visible);
            this.verticalBorderRight.SetVisibility(visible);
        }

        public void ShowLines()
        {
            SetVisibilityForAllLines(true);
        }

        public void HideLines()
        {
            SetVisibilityForAllLines(false);
        }

        public void ShowDistancePositions()
        {
            this.distancePositionControl.ShowAll();
        }
        public void HideDistancePositions()
        {
            this.distancePositionControl.HideAll();
        }

        /// <summary>
        /// Covers only the stripe lines and the horizontal center line. Border, edge and marker
        /// visibility are set elsewhere.
        /// </summary>
        private void SetVisibilityForAllLines(bool visible)
        {
            this.aboveVerticalCenterLine.SetVisibility(visible);
            this.verticalCenterLine.SetVisibility(visible);
            this.belowVerticalCenterLine.SetVisibility(visible);
            this.horizontalCenterLine.SetVisibility(visible);
        }

        private void SetLineY(Line line, int y)
        {
            line.Y1 = y;
            line.Y2 = y;
        }

        protected override void grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //calibration zoom not implemented
            if (UsedAsSplitWindow)
                return;

            base.grid_MouseWheel(sender, e);
        }
    }
}
