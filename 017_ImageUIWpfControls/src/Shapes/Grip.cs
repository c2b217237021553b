/*
 * Draws one draggable handle on the image control's canvas as two ellipses: a small visible circle
 * and a larger transparent area around it that catches the mouse. Pressing either one captures the
 * mouse. Moving then re-centers both on the pointer, clamped to the canvas unless the parent shape
 * has unlimited size, and releasing frees the capture. The owning shape hears all of this through
 * the three Action fields, in the order Before, then Changed on each move, then After. On every
 * layout pass both ellipses are resized by dividing their nominal radius by the canvas scale
 * factor.
 */
using AuxiliaryFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TubeContracts.Pattern;

namespace ImageUI.WpfControls.Shapes
{
    public class Grip : Disposable
    {
        // Basic colors for grips, that are in contrast to the white shape fill color
        protected static readonly System.Windows.Media.Color FillColor = new System.Windows.Media.Color() { A = 0x7F, R = 0xFF, G = 0xFF, B = 0xFF };
        protected static readonly System.Windows.Media.Color ContourColor = System.Windows.Media.Colors.Black;

        // Other constants
        protected const double GripStrokeThickness = 0.5;
        protected const int GripRadius = 10;
        /// <summary>
        /// Radius of the transparent hit area, in the same nominal units as GripRadius; both are
        /// divided by ScaleFactor before use.
        /// </summary>
        protected const int ResponseRadius = 20;

        protected System.Windows.Shapes.Ellipse responsiveArea;
        protected System.Windows.Shapes.Ellipse gripCircle;
        protected ImageControl imageControl;
        protected FrameworkElementBase parentElement;

        /// <summary>
        /// Receives the circle's Canvas.Left/Top, which is its top-left corner and not its center,
        /// read before the grip jumps to the pointer.
        /// </summary>
        public Action<Grip, Point> BeforeCenterPositionChanging = null; // to be set by parent if required. This event happens when the grip capturing starts
        /// <summary>
        /// Receives the clamped center, and fires only from SetCenterPosition calls with
        /// invokeChangedAction set, which is what the mouse handlers pass.
        /// </summary>
        public Action<Grip, Point> CenterPositionChanged = null; // to be set by parent if required
        /// <summary>
        /// Like the Before event, this receives the circle's top-left corner rather than its
        /// center.
        /// </summary>
        public Action<Grip, Point> AfterCenterPositionChanging = null; // to be set by parent if required. This event happens when the grip capturing finishes

        public Grip(ImageControl imageControl, FrameworkElementBase parent)
        {
            this.imageControl = imageControl;
            parentElement = parent;
            // These first sizes last only until the first layout pass, when
            // GripCircle_LayoutUpdated sets both diameters from GripRadius and ResponseRadius.
            int diameter = ResponseRadius;
            int assumedMaxShapeSize = 40;
            // A transparent fill, unlike no fill at all, still takes part in WPF hit testing, so
            // this invisible ellipse can receive mouse events.
            responsiveArea = new System.Windows.Shapes.Ellipse()
            {
                Name = "responsiveArea",
                Height = assumedMaxShapeSize,
                Width = assumedMaxShapeSize,
                Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent)
            };
            gripCircle = new System.Windows.Shapes.Ellipse()
            {
                Name = "gripCircle",
                Height = diameter,
                Width = diameter,
                Stroke = new System.Windows.Media.SolidColorBrush(ContourColor),
                Fill = new System.Windows.Media.SolidColorBrush(FillColor),
                StrokeThickness = 0.5
            };
            // Both ellipses share the same three handlers, so a drag may start on either one; the
            // sender decides which ellipse holds the capture.
            responsiveArea.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonDown);
            responsiveArea.MouseMove += new System.Windows.Input.MouseEventHandler(Grip_MouseMove);
            responsiveArea.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonUp);
            gripCircle.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonDown);
            gripCircle.MouseMove += new System.Windows.Input.MouseEventHandler(Grip_MouseMove);
            gripCircle.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonUp);
            // Only the circle's layout event is hooked, and its handler rescales both ellipses.
            gripCircle.LayoutUpdated += GripCircle_LayoutUpdated;
            // Adding to the canvas inside the constructor means imageControl.Canvas must already
            // exist when a grip is built.
            AddToCanvas();
        }

        /// <summary>
        /// Left to the owner to set; Polygon reads it as an int vertex index and
        /// RectangleBasedShape as a GripId.
        /// </summary>
        public object Tag { get; set; } = null;
        public bool Visible 
        { 
            // The getter reads only the circle; the setter shows or hides both ellipses together.
            get { return gripCircle.Visibility == Visibility.Visible; }
            set 
            { 
                responsiveArea.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                gripCircle.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        protected System.Windows.Controls.Canvas Canvas { get { return imageControl.Canvas; } }
        /// <summary>
        /// Only the X scaling is used, and it is applied to both width and height.
        /// </summary>
        protected double ScaleFactor { get { return imageControl.GridToCanvasScaling.X; } }

        void Grip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.FrameworkElement).ReleaseMouseCapture();
            // The image control's release callback runs before AfterCenterPositionChanging, so
            // both run after the capture has been released.
            if (imageControl.GripReleasedAction != null)
                imageControl.GripReleasedAction();
            AfterCenterPositionChanging?.Invoke(this, GetPosition(gripCircle));
        }

        void GripCircle_LayoutUpdated(object sender, EventArgs e)
        {
            SuppressScaling(gripCircle, GripRadius, GripStrokeThickness);
            SuppressScaling(responsiveArea, ResponseRadius);
        }

        protected void Grip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.FrameworkElement).CaptureMouse();
            // notify the parent object that the grip capturing starts.
            BeforeCenterPositionChanging?.Invoke(this, GetPosition(gripCircle));
            // After the Before event has reported the old position, the grip snaps its center to
            // the press point at once and fires CenterPositionChanged.
            SetCenterPosition(e.GetPosition(Canvas), true);
            if (imageControl.GripCapturedAction != null)
                imageControl.GripCapturedAction();
        }

        void Grip_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless the left button is still down and this ellipse holds the
            // capture taken on press, so plain hovering does nothing.
            if (e.LeftButton == MouseButtonState.Released || !(sender as System.Windows.FrameworkElement).IsMouseCaptured)
                return;
            SetCenterPosition(e.GetPosition(Canvas), true);
        }

        protected void SuppressScaling(System.Windows.Shapes.Ellipse ellipse, double radius, double? strokeThickness = null)
        {
            // Example: radius 10 at scale factor 2 gives Width = Height = 20 / 2 = 10 canvas
            // units; the optional stroke thickness is divided the same way.
            var origDiameter = radius * 2;
            var canvasScale = ScaleFactor;
            ellipse.Width = origDiameter / canvasScale;
            ellipse.Height = origDiameter / canvasScale;
            if (strokeThickness.HasValue)
                ellipse.StrokeThickness = strokeThickness.Value / canvasScale;
        }

        public void SetCenterPosition(Point center, bool invokeChangedAction = false)
        {
            var scaleFactor = ScaleFactor;
            // Example: center (100, 50) at factor 2 puts the circle's Left/Top at (95, 45) and the
            // hit area's at (90, 40), so both stay centered on the same point.
            var ellipseRadius = GripRadius / scaleFactor;
            var validCenter = GetValidPoint(center);
            SetPosition(gripCircle, validCenter, ellipseRadius);
            SetPosition(responsiveArea, validCenter, ResponseRadius/scaleFactor);
            // Shape code that re-places grips from its geometry passes false, so no change
            // callback runs in that case.
            if (invokeChangedAction)
                CenterPositionChanged?.Invoke(this, validCenter);
        }

        public void RemoveFromCanvas()
        {
            Canvas.Children.Remove(responsiveArea);
            Canvas.Children.Remove(gripCircle);
        }

        public void AddToCanvas()
        {
            Canvas.Children.Add(responsiveArea);
            Canvas.Children.Add(gripCircle);
        }

        /// <summary>
        /// Removing and re-adding puts both ellipses at the end of the canvas children. This draws
        /// them above siblings with the same ZIndex, with the hit area below and the circle on top.
        /// </summary>
        public void SetTop()
        {
            RemoveFromCanvas();
            AddToCanvas();
        }

        protected Point GetValidPoint(Point p)
        {
            if(parentElement.UnlimitedSize)
                return p;
            // Clamps X to 0..ActualWidth-1 and Y to 0..ActualHeight-1; on a 200 by 100 canvas,
            // (250, -5) becomes (199, 0).
            return new Point(Math.Max(0, Math.Min(Canvas.ActualWidth - 1, p.X)), Math.Max(0, Math.Min(Canvas.ActualHeight - 1, p.Y)));
        }

        protected void SetPosition(System.Windows.Shapes.Ellipse ellipse, Point center, double radius)
        {
            System.Windows.Controls.Canvas.SetLeft(ellipse, center.X - radius);
            System.Windows.Controls.Canvas.SetTop(ellipse, center.Y - radius);
        }

        protected Point GetPosition(System.Windows.Shapes.Ellipse ellipse)
        {
            // Returns the top-left corner that SetPosition wrote, not the center.
            return new Point(Canvas.GetLeft(ellipse), Canvas.GetTop(ellipse));
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Removing a freshly built delegate works because delegates compare equal when
                    // their target and method match.
                    responsiveArea.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonDown);
                    responsiveArea.MouseMove -= new System.Windows.Input.MouseEventHandler(Grip_MouseMove);
                    responsiveArea.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonUp);
                    gripCircle.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonDown);
                    gripCircle.MouseMove -= new System.Windows.Input.MouseEventHandler(Grip_MouseMove);
                    gripCircle.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(Grip_MouseLeftButtonUp);
                    gripCircle.LayoutUpdated -= GripCircle_LayoutUpdated;

                }
            }
            disposed = true;
        }
    }
}
