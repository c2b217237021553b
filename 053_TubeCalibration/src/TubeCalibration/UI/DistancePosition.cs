/*
 * Draws distance markers over a CalibrationImageControlImpl canvas. Each DistancePosition owns two
 * short vertical lines and a label. The left line is centered above the stripe center and the
 * right line below it, horizontally offset either side of a click X. DistancePositionControl keeps
 * the list and decides whether a click adds or removes a pair. Clicking either line or the label
 * asks the controller to remove that pair, which takes its visuals off the canvas and drops it
 * from the list. The label shows CurrentDistance only when ShowDistance is called.
 */
using ImageUI.WpfControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace TubeCalibration.UI
{
    public class DistancePosition
    {
        private Line leftMarker;
        private Line rightMarker;
        private Label info;

        private readonly CalibrationImageControlImpl imageControl;
        private readonly DistancePositionControl distancePositionControl;

        /// <summary>
        /// CreateInfo must run before UpdateY, because UpdateY positions the label under the right
        /// marker. The markers join the canvas only after their Y values are set.
        /// </summary>
        public DistancePosition(double x, double distanceX, double centerY, double distanceY, double lineLengthHalf, Style lineStyle, Style infoStyle, CalibrationImageControlImpl imageControl, DistancePositionControl distancePositionControl)
        {
            this.imageControl = imageControl;
            this.distancePositionControl = distancePositionControl;

            CenterX = x;

            // For example, x=300 with distanceX=20 puts the markers at 280 and 320.
            var left = x - distanceX;
            var right = x + distanceX;

            this.leftMarker = CreateMarker(left, lineStyle);
            this.rightMarker = CreateMarker(right, lineStyle);

            CreateInfo(x, infoStyle);

            UpdateY(centerY, distanceY, lineLengthHalf);

            imageControl.Canvas.Children.Add(leftMarker);
            imageControl.Canvas.Children.Add(rightMarker);
        }

        /// <summary>
        /// Used by DistancePositionControl.AddOrRemove to find a nearby pair.
        /// </summary>
        public double CenterX { get; private set; }

        public double CurrentDistance { get; set; }

        public void ShowDistance()
        {
            // Two decimal places, so 3.14159 appears as 3.14.
            info.Content = CurrentDistance.ToString("F2");
        }

        private Line CreateMarker(double x, Style lineStyle)
        {
            var line = new Line
            {
                Style = lineStyle,
                X1 = x,
                X2 = x
            };
            line.MouseLeftButtonUp += OnMarkerMouseLeftButtonUp;

            return line;
        }

        private void CreateInfo(double x, Style infoStyle)
        {
            info = new Label
            {
                Style = infoStyle
            };
            // Subtracting half the label width centers the label over x.
            info.SetValue(Canvas.LeftProperty, x - info.Width / 2);
            info.MouseLeftButtonUp += OnInfoMouseLeftButtonUp;

            imageControl.Canvas.Children.Add(info);
        }

        private void OnInfoMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            distancePositionControl.RemovePosition(this);
        }

        private void OnMarkerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            distancePositionControl.RemovePosition(this);
        }

        /// <summary>
        /// Centered at 200 with distanceY 40 and half-length 5, the left marker spans 155 to 165,
        /// the right spans 235 to 245, and the label top is at 250.
        /// </summary>
        public void UpdateY(double centerY, double distanceY, double lineLengthHalf)
        {
            var top = centerY - distanceY;
            var bottom = centerY + distanceY;

            leftMarker.Y1 = top - lineLengthHalf;
            leftMarker.Y2 = top + lineLengthHalf;

            rightMarker.Y1 = bottom - lineLengthHalf;
            rightMarker.Y2 = bottom + lineLengthHalf;

            info.SetValue(Canvas.TopProperty, rightMarker.Y2 + 5);
        }

        /// <summary>
        /// Takes the visuals off the canvas but leaves the controller's list alone. RemovePosition
        /// and ClearAll handle the list.
        /// </summary>
        public void RemoveFromControl()
        {
            RemoveMarker(leftMarker);
            RemoveMarker(rightMarker);
            imageControl.Canvas.Children.Remove(info);
        }

        /// <summary>
        /// Runs once per marker, so the label handler is detached twice. Removing a handler that is
        /// no longer attached has no effect.
        /// </summary>
        private void RemoveMarker(Line marker)
        {
            marker.MouseLeftButtonUp -= OnMarkerMouseLeftButtonUp;
            info.MouseLeftButtonUp -= OnInfoMouseLeftButtonUp;
            imageControl.Canvas.Children.Remove(marker);
        }

        public void Show()
        {
            SetVisibility(true);
        }

        public void Hide()
        {
            SetVisibility(false);
        }

        private void SetVisibility(bool visible)
        {
            leftMarker.SetVisibility(visible);
            rightMarker.SetVisibility(visible);
            info.SetVisibility(visible);
        }
    }

    /// <summary>
    /// Owns every DistancePosition on one image control, and all of them share the same vertical
    /// center and offset.
    /// </summary>
    public class DistancePositionControl
    {
        public List<DistancePosition> Positions { get; private set; } = new List<DistancePosition>();

        public void AddOrRemove(double x, double distanceX, double centerY, double distanceY, double minimumDistanceX, double lineLengthHalf, Style markerStyle, Style infoStyle, CalibrationImageControlImpl imageControl)
        {
            // Takes the first pair strictly within minimumDistanceX. With a minimum of 10 and a
            // pair at 100, a click at 109 removes it and a click at 110 adds a new pair.
            var existingPosition = Positions.Where(p => Math.Abs(p.CenterX - x) < minimumDistanceX).FirstOrDefault();
            if (existingPosition != null) // Remove position
            {
                RemovePosition(existingPosition);
            }
            else // Add position
            {
                Positions.Add(new DistancePosition(x, distanceX, centerY, distanceY, lineLengthHalf, markerStyle, infoStyle, imageControl, this));
            }
        }

        public void RemovePosition(DistancePosition pos)
        {
            // The visuals go first, then the list entry, so a removed pair leaves nothing on the
            // canvas.
            pos.RemoveFromControl();
            Positions.Remove(pos);
        }

        public void UpdateVerticalPosition(double centerY, double distanceY, double lineLengthHalf)
        {
            Positions.ForEach(p => p.UpdateY(centerY, distanceY, lineLengthHalf));
        }

        public void ClearAll()
        {
            // ForEach is safe here because RemoveFromControl does not change Positions. The list
            // is cleared only after the loop.
            Positions.ForEach(p => p.RemoveFromControl());
            Positions.Clear();
        }

        public void ShowAll()
        {
            Positions.ForEach(p => p.Show());
        }
        public void HideAll()
        {
            Positions.ForEach(p => p.Hide());
        }


    }
}
