/*
 * A zone editor that either passes pointer input to the base editor or turns it into drag events,
 * depending on Locked. When unlocked, a mouse press or touch down records a start point on the
 * canvas and raises StartDrag. Each move then raises Drag with the step since the last reported
 * point, and the release raises StopDrag with the final step and the release position. When
 * locked, each handler hands the event to the base ZoneEditorControl. The control starts in
 * rectangle drawing mode for the PDF overlay boundary zone and exposes the visible image size and
 * the current zoom.
 */
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using TubeContracts.Enums;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AuxiliaryFunctions.Extensions;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;
using AuxiliaryFunctions.Hardware;

namespace JalbeNix.PdfValidation.UI.ViewControl
{
    public class PDFValidationControl : ZoneEditorControl, INotifyPropertyChanged
    {
        public PDFValidationControl()
        {
            this.CurrentZoneType = ZoneType.PdfOverlayBoundary;
            this.DrawingMode = ZoneEditorDrawingMode.Rectangle;
            // Registers CropAreaLayout for the PdfOverlayBoundary zone, so that zone type is drawn
            // with the orange outline and the transparent fill.
            AddLayout(new CropAreaLayout(), ZoneType.PdfOverlayBoundary, ZoneEditorDrawingMode.Generic, null);
        }

        #region Properties

        private bool m_Locked;
        
        /// <summary>
        /// PropertyChanged is raised only when the value actually changes; assigning the current
        /// value raises nothing.
        /// </summary>
        public bool Locked
        {
            get
            {
                return m_Locked;
            }
            set
            {
                if (value !=m_Locked)
                {
                    m_Locked = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Converts the control's size into image units by dividing by the grid-to-canvas scaling
        /// times the current zoom. For example, a width of 800 at scaling 2 and zoom 1.5 gives 800
        /// / 3, about 266.7.
        /// </summary>
        public Size VisibleSize
        {
            get
            {
                var imageWidth = ActualWidth / (GridToCanvasScaling.X * currentZoom);
                var imageHeight = ActualHeight / (GridToCanvasScaling.Y * currentZoom);
                return new Size(imageWidth, imageHeight);
            }
        }

        /// <summary>
        /// The same combined factor that VisibleSize divides by, given for each axis.
        /// </summary>
        public Point Zoom
        {
            get
            {
                return new Point(GridToCanvasScaling.X * currentZoom, GridToCanvasScaling.Y * currentZoom);
            }
        }
       
        #endregion

        #region Event handling
        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event Action<Point> StartDrag = (a) => { };
        public event Action<Vector> Drag = (a) => { };
        public event Action<Vector, Point> StopDrag = (a, b) => { };
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
        #endregion

        protected override void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Locked)
            {
                base.image_MouseLeftButtonDown(sender, e);
                return;
            }
            // Capturing the mouse keeps move and release events coming to the image, even if the
            // pointer leaves it during a drag.
            image.CaptureMouse();
            startingPoint = e.GetPosition(canvas);
            StartDrag(startingPoint.Value);
        }

        /// <summary>
        /// Gives callers a mouse position in the same canvas coordinates that the drag events use.
        /// </summary>
        public Point GetPosition(MouseButtonEventArgs e)
        {
            return e.GetPosition(this.canvas);
        }

        protected override void image_MouseMove(object sender, MouseEventArgs e)
        {
            if (Locked)
            {
                base.image_MouseMove(sender, e);
                return;
            }
            // Drag fires only after a press has set a start point and only while the left button
            // is still held.
            if (startingPoint != null && e.LeftButton == MouseButtonState.Pressed)
            {
                Drag(this.GetMovement(e));
            }
        }

        private Vector GetMovement(MouseEventArgs e)
        {
            return this.GetMovement(e.GetPosition(this.canvas));
        }

        /// <summary>
        /// Returns the step from the last reported point and then moves that point to dest, so each
        /// Drag carries an increment rather than the total. For example, starting at (10,10), moves
        /// to (15,12) and then (20,20) report (5,2) and then (5,8).
        /// </summary>
        private Vector GetMovement(Point dest)
        {
            var movement = new Vector(dest.X - startingPoint.Value.X, dest.Y - startingPoint.Value.Y);
            startingPoint = dest;
            return movement;
        }

        /// <summary>
        /// A manipulation delta is already relative, so it is returned unchanged and only added to
        /// the stored point.
        /// </summary>
        private Vector GetMovement(Vector move)
        {
            startingPoint = new Point(startingPoint.Value.X + move.X, startingPoint.Value.Y + move.Y);
            return move;
        }

        protected override void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Locked)
            {
                base.image_MouseLeftButtonUp(sender, e);
                return;
            }
            // StopDrag gets the final step and the release point. The stored point is then
            // cleared, so later moves raise nothing until the next press.
            if (startingPoint != null)
            {
                this.StopDrag(this.GetMovement(e), e.GetPosition(this.canvas));
            }
            startingPoint = null;

            // Capture is released even when no drag was in progress.
            image.ReleaseMouseCapture();
        }

        protected override void image_TouchDown(object sender, TouchEventArgs e)
        {
            if (Locked)
            {
                base.image_TouchDown(sender, e);
                return;
            }
            // Touch capture works like mouse capture, keeping this device's events on the image
            // until touch up.
            image.CaptureTouch(e.TouchDevice);
            startingPoint = e.GetTouchPoint(this.canvas).Position;
            StartDrag(startingPoint.Value);
        }

        protected override void image_TouchUp(object sender, TouchEventArgs e)
        {
            if (Locked)
            {
                base.image_TouchUp(sender, e);
                return;
            }
            if (startingPoint != null)
            {
                this.StopDrag(this.GetMovement(e.GetTouchPoint(this.canvas).Position), e.GetTouchPoint(this.canvas).Position);
            }
            startingPoint = null;
            image.ReleaseTouchCapture(e.TouchDevice);
        }

        protected override void image_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (Locked)
            {
                base.image_ManipulationDelta(sender, e);
                return;
            }
            // Manipulation deltas are ignored unless a press has set a start point.
            if (startingPoint != null)
            {
                Drag(this.GetMovement(e.DeltaManipulation.Translation));
            }
        }

        /// <summary>
        /// Null means no drag is in progress. It is set on press or touch down, advanced by each
        /// step and cleared on release.
        /// </summary>
        private Point? startingPoint;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Locked setter raises a
        /// change named Locked.
        /// </summary>
        private void NotifyPropertyChange([CallerMemberName]string propertyName = "")
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
