using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AuxiliaryFunctions.Extensions;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Image viewer with a canvas on top for shapes and markers. The derived XAML control hands
    /// its named parts to the protected fields right after InitializeComponent: a grid holding a
    /// viewbox that fits the inner grid (image and canvas, both as large as the image) into the
    /// control. Zoom and pan are render transforms applied alike to image and canvas, so canvas
    /// coordinates are image coordinates at any zoom. Zoom 1 shows the whole image.
    /// </summary>
    public class ImageControl : UserControl
    {
        protected const double ZoomStepFactor = 1.25;
        protected const double MinimumZoom = 1;
        protected const double MaximumZoom = 32;

        protected Image image;
        protected Grid grid;
        protected Canvas canvas;
        protected Viewbox viewbox;

        protected TranslateTransform translateTransformImage;
        protected TranslateTransform translateTransformCanvas;
        protected RotateTransform rotateTransformImage;
        protected RotateTransform rotateTransformCanvas;
        protected ScaleTransform scaleTransformImage;
        protected ScaleTransform scaleTransformCanvas;

        protected Image buttonToggleSize;

        /// <summary>
        /// One press on a shift triangle moves the image by the visible size divided by this.
        /// </summary>
        protected double zoomTriangleMoveImageDivider = 2;

        protected double currentZoom = 1;

        /// <summary>
        /// Raised by a derived handler around CaptureMouse; mouse moves are ignored meanwhile.
        /// </summary>
        protected bool m_suppressMouseMove;
        protected bool touching;
        protected bool controlEnlarged;

        /// <summary>
        /// Last mouse position in grid coordinates while the image is dragged; null otherwise.
        /// </summary>
        protected Point? panStartPoint;

        private FrameworkElement zoomTriangleTop;
        private FrameworkElement zoomTriangleRight;
        private FrameworkElement zoomTriangleBottom;
        private FrameworkElement zoomTriangleLeft;
        private Size lastGridSize;
        private Size lastCanvasSize;

        public Action GripCapturedAction;
        public Action GripReleasedAction;
        public Action ControlTouchedAction;
        public Action<bool> ControlResizeAction;

        public ImageControl()
        {
            Loaded += UserControl_Loaded;
        }

        public Canvas Canvas => canvas;

        public Grid Grid => grid;

        /// <summary>
        /// The canvas takes the size of the new image; a new size shows the whole image again.
        /// </summary>
        public virtual ImageSource Source
        {
            get { return image.Source; }
            set
            {
                image.Source = value;
                if (value == null || (value.Width == canvas.Width && value.Height == canvas.Height))
                {
                    return;
                }
                canvas.Width = value.Width;
                canvas.Height = value.Height;
                SetRotation(rotateTransformCanvas.Angle);
                ZoomFull();
            }
        }

        /// <summary>
        /// Grid units per canvas unit without the zoom, i.e. the scaling of the viewbox fitting
        /// the image into the control; (1, 1) while nothing is laid out, so that shapes dividing
        /// by it never divide by zero.
        /// </summary>
        public Point UnzoomedCanvasScaling
        {
            get
            {
                var inner = viewbox?.Child as FrameworkElement;
                if (inner == null || inner.ActualWidth == 0 || inner.ActualHeight == 0 || viewbox.ActualWidth == 0 || viewbox.ActualHeight == 0)
                {
                    return new Point(1, 1);
                }
                return new Point(viewbox.ActualWidth / inner.ActualWidth, viewbox.ActualHeight / inner.ActualHeight);
            }
        }

        /// <summary>
        /// Grid (screen) units per canvas unit at the current zoom. Shapes divide strokes and grip
        /// sizes by it to keep them the same size on screen.
        /// </summary>
        public Point GridToCanvasScaling
        {
            get
            {
                var unzoomed = UnzoomedCanvasScaling;
                return new Point(unzoomed.X * currentZoom, unzoomed.Y * currentZoom);
            }
        }

        /// <summary>
        /// The canvas point shown in the middle of the control.
        /// </summary>
        protected Point ControlCenterImage
        {
            get
            {
                var m = CanvasMatrix;
                m.Invert();
                return m.Transform(VisibleInnerRect.Center());
            }
        }

        /// <summary>
        /// Canvas coordinates to inner grid coordinates (translate, then zoom, then rotate).
        /// </summary>
        protected Matrix CanvasMatrix
        {
            get
            {
                var m = new Matrix();
                m.Translate(translateTransformCanvas.X, translateTransformCanvas.Y);
                m.Scale(scaleTransformCanvas.ScaleX, scaleTransformCanvas.ScaleY);
                m.RotateAt(rotateTransformCanvas.Angle, rotateTransformCanvas.CenterX, rotateTransformCanvas.CenterY);
                return m;
            }
        }

        /// <summary>
        /// The part of the inner grid that the control shows, in inner grid coordinates. Larger
        /// than the image on the side where the image does not fill the control.
        /// </summary>
        protected Rect VisibleInnerRect
        {
            get
            {
                var inner = viewbox?.Child as FrameworkElement;
                if (inner == null || !inner.IsDescendantOf(grid))
                {
                    return new Rect(0, 0, CanvasWidth, CanvasHeight);
                }
                return new Rect(grid.TranslatePoint(new Point(0, 0), inner), grid.TranslatePoint(new Point(grid.ActualWidth, grid.ActualHeight), inner));
            }
        }

        protected double CanvasWidth => double.IsNaN(canvas.Width) ? canvas.ActualWidth : canvas.Width;

        protected double CanvasHeight => double.IsNaN(canvas.Height) ? canvas.ActualHeight : canvas.Height;

        public void InitializeZoomTriangles(FrameworkElement top, FrameworkElement right, FrameworkElement bottom, FrameworkElement left)
        {
            zoomTriangleTop = top;
            zoomTriangleRight = right;
            zoomTriangleBottom = bottom;
            zoomTriangleLeft = left;
        }

        /// <summary>
        /// Keeps the image covering the control (or centred where it is smaller), shows the shift
        /// triangles for the directions that hide image parts and repaints.
        /// </summary>
        public virtual void Redraw()
        {
            if (canvas == null)
            {
                return;
            }
            KeepImageInView();
            UpdateZoomTriangles();
            InvalidateVisual();
        }

        public virtual void ZoomIn(Point? center = null, IShape shape = null)
        {
            ResizeImage(currentZoom * ZoomStepFactor, center, shape);
        }

        public virtual void ZoomOut(Point? center = null, IShape shape = null)
        {
            ResizeImage(currentZoom / ZoomStepFactor, center, shape);
        }

        public void ZoomFull()
        {
            if (canvas == null)
            {
                return;
            }
            SetZoom(MinimumZoom);
            SetTranslation(new Vector());
            Redraw();
        }

        /// <summary>
        /// Zooms in until the image fills the control in both directions.
        /// </summary>
        public void ZoomBestFit()
        {
            ZoomFull();
            var bounds = Rect.Transform(new Rect(0, 0, CanvasWidth, CanvasHeight), CanvasMatrix);
            var view = VisibleInnerRect;
            ResizeImage(Math.Max(view.Width / bounds.Width, view.Height / bounds.Height), null, null);
        }

        /// <summary>
        /// Shows the given canvas rectangle as large as possible in the middle of the control.
        /// </summary>
        public void ZoomToRectangle(Rect rect)
        {
            ZoomFull();
            var view = VisibleInnerRect;
            var bounds = Rect.Transform(rect, CanvasMatrix);
            SetZoom(Math.Min(view.Width / bounds.Width, view.Height / bounds.Height));
            ShiftInner(view.Center() - CanvasMatrix.Transform(rect.Center()));
            Redraw();
        }

        /// <summary>
        /// Zooms to newZoom (limited to 1..32) keeping one canvas point at its place on screen:
        /// the centre of the shape's bounding box if given, else center, else the control centre.
        /// </summary>
        protected virtual void ResizeImage(double newZoom, Point? center, IShape shape)
        {
            if (canvas == null)
            {
                return;
            }
            var boundingBox = shape?.BoundingBox;
            Point fixPoint = boundingBox.HasValue ? boundingBox.Value.Center() : center ?? ControlCenterImage;
            Point before = CanvasMatrix.Transform(fixPoint);
            SetZoom(newZoom);
            ShiftInner(before - CanvasMatrix.Transform(fixPoint));
            Redraw();
        }

        protected void SetZoom(double zoom)
        {
            currentZoom = Math.Max(MinimumZoom, Math.Min(MaximumZoom, zoom));
            scaleTransformImage.ScaleX = scaleTransformImage.ScaleY = currentZoom;
            scaleTransformCanvas.ScaleX = scaleTransformCanvas.ScaleY = currentZoom;
        }

        protected void SetTranslation(Vector translation)
        {
            translateTransformImage.X = translateTransformCanvas.X = translation.X;
            translateTransformImage.Y = translateTransformCanvas.Y = translation.Y;
        }

        /// <summary>
        /// Rotates image and canvas about the middle of the image.
        /// </summary>
        protected void SetRotation(double angle)
        {
            rotateTransformImage.Angle = rotateTransformCanvas.Angle = angle;
            rotateTransformImage.CenterX = rotateTransformCanvas.CenterX = CanvasWidth / 2;
            rotateTransformImage.CenterY = rotateTransformCanvas.CenterY = CanvasHeight / 2;
        }

        /// <summary>
        /// Moves the image by a distance given in inner grid coordinates and returns the change of
        /// the translation (canvas units).
        /// </summary>
        protected Vector ShiftInner(Vector innerShift)
        {
            var linear = CanvasMatrix;
            linear.OffsetX = 0;
            linear.OffsetY = 0;
            linear.Invert();
            var shift = linear.Transform(innerShift);
            SetTranslation(new Vector(translateTransformCanvas.X + shift.X, translateTransformCanvas.Y + shift.Y));
            return shift;
        }

        /// <summary>
        /// Cuts a shift so that the boundary (canvas coordinates) stays on the image.
        /// </summary>
        protected Vector KeepInBoundaries(Vector shift, Rect boundary)
        {
            return boundary.KeepRectInsideBoundaries(new Size(CanvasWidth, CanvasHeight), shift);
        }

        protected void KeepImageInView()
        {
            var bounds = Rect.Transform(new Rect(0, 0, CanvasWidth, CanvasHeight), CanvasMatrix);
            var view = VisibleInnerRect;
            ShiftInner(new Vector(ShiftIntoView(bounds.Left, bounds.Right, view.Left, view.Right),
                ShiftIntoView(bounds.Top, bounds.Bottom, view.Top, view.Bottom)));
        }

        /// <summary>
        /// An image smaller than the view is centred; a larger one may not leave a gap at either
        /// side.
        /// </summary>
        private static double ShiftIntoView(double low, double high, double viewLow, double viewHigh)
        {
            if (high - low <= viewHigh - viewLow)
            {
                return (viewLow + viewHigh) / 2 - (low + high) / 2;
            }
            if (low > viewLow)
            {
                return viewLow - low;
            }
            if (high < viewHigh)
            {
                return viewHigh - high;
            }
            return 0;
        }

        private void UpdateZoomTriangles()
        {
            if (zoomTriangleTop == null)
            {
                return;
            }
            var bounds = Rect.Transform(new Rect(0, 0, CanvasWidth, CanvasHeight), CanvasMatrix);
            var view = VisibleInnerRect;
            // Rounding noise of the transforms must not show a triangle at zoom 1.
            const double tolerance = 0.5;
            zoomTriangleTop.SetVisibility(bounds.Top < view.Top - tolerance);
            zoomTriangleBottom.SetVisibility(bounds.Bottom > view.Bottom + tolerance);
            zoomTriangleLeft.SetVisibility(bounds.Left < view.Left - tolerance);
            zoomTriangleRight.SetVisibility(bounds.Right > view.Right + tolerance);
        }

        private void ShiftByZoomTriangle(Vector direction, MouseButtonEventArgs e)
        {
            // The triangle and the grid around it both carry the handler; the first one handles.
            e.Handled = true;
            var view = VisibleInnerRect;
            var before = new Vector(translateTransformCanvas.X, translateTransformCanvas.Y);
            ShiftInner(new Vector(direction.X * view.Width / zoomTriangleMoveImageDivider, direction.Y * view.Height / zoomTriangleMoveImageDivider));
            Redraw();
            AfterZoomShiftTriangleLeftButtonDown(new Vector(translateTransformCanvas.X, translateTransformCanvas.Y) - before);
        }

        /// <summary>
        /// Called after a shift triangle moved the image, with the change of the translation.
        /// </summary>
        protected virtual void AfterZoomShiftTriangleLeftButtonDown(Vector offset)
        {
        }

        protected virtual void zoomShiftTriangleTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShiftByZoomTriangle(new Vector(0, 1), e);
        }

        protected virtual void zoomShiftTriangleRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShiftByZoomTriangle(new Vector(-1, 0), e);
        }

        protected virtual void zoomShiftTriangleBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShiftByZoomTriangle(new Vector(0, -1), e);
        }

        protected virtual void zoomShiftTriangleLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShiftByZoomTriangle(new Vector(1, 0), e);
        }

        protected virtual void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonIcon("imageButtonZoomIn", "M0,5 H10 M5,0 V10");
            SetButtonIcon("imageButtonZoomOut", "M0,5 H10");
            SetButtonIcon("imageButtonZoomFull", "M0,0 H10 V10 H0 Z");
            SetButtonIcon("imageButtonZoomBestFit", "M0,3 V0 H3 M7,0 H10 V3 M10,7 V10 H7 M3,10 H0 V7");
            SetButtonIcon("imageButtonToggleSize", "M0,10 L10,0 M6,0 H10 V4 M0,6 V10 H4");
            Redraw();
        }

        /// <summary>
        /// A button of the XAML without an image gets a plain line drawing, so it can be seen and
        /// clicked.
        /// </summary>
        private void SetButtonIcon(string name, string geometry)
        {
            var button = FindName(name) as Image;
            if (button == null || button.Source != null)
            {
                return;
            }
            button.Source = new DrawingImage(new GeometryDrawing(Brushes.White, new Pen(Brushes.Black, 1.5), Geometry.Parse(geometry)));
        }

        /// <summary>
        /// Redraws once the control or the image got a new size, when the viewbox scaling is
        /// known.
        /// </summary>
        protected virtual void grid_LayoutUpdated(object sender, EventArgs e)
        {
            var gridSize = grid.ActualSize();
            var canvasSize = canvas.ActualSize();
            if (gridSize == lastGridSize && canvasSize == lastCanvasSize)
            {
                return;
            }
            lastGridSize = gridSize;
            lastCanvasSize = canvasSize;
            Redraw();
        }

        protected virtual void grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var position = e.GetPosition(canvas);
            if (e.Delta > 0)
            {
                ZoomIn(position);
            }
            else
            {
                ZoomOut(position);
            }
            e.Handled = true;
        }

        protected virtual void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ControlTouchedAction?.Invoke();
        }

        protected virtual void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            panStartPoint = e.GetPosition(grid);
            image.CaptureMouse();
        }

        protected virtual void image_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_suppressMouseMove || !panStartPoint.HasValue || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var position = e.GetPosition(grid);
            var scaling = UnzoomedCanvasScaling;
            var shift = position - panStartPoint.Value;
            panStartPoint = position;
            ShiftInner(new Vector(shift.X / scaling.X, shift.Y / scaling.Y));
            Redraw();
        }

        protected virtual void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            panStartPoint = null;
            image.ReleaseMouseCapture();
        }

        protected virtual void image_TouchDown(object sender, TouchEventArgs e)
        {
            touching = true;
        }

        protected virtual void image_TouchMove(object sender, TouchEventArgs e)
        {
        }

        protected virtual void image_TouchUp(object sender, TouchEventArgs e)
        {
            touching = false;
        }

        /// <summary>
        /// Pinch zooms around the gesture origin; the translation moves the image. Both come in
        /// the image's own (canvas) coordinates.
        /// </summary>
        protected virtual void image_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var delta = e.DeltaManipulation;
            if (delta.Scale.X != 1)
            {
                ResizeImage(currentZoom * delta.Scale.X, e.ManipulationOrigin, null);
            }
            SetTranslation(new Vector(translateTransformCanvas.X + delta.Translation.X, translateTransformCanvas.Y + delta.Translation.Y));
            Redraw();
            e.Handled = true;
        }

        protected virtual void imageButtonZoomIn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ZoomIn();
            e.Handled = true;
        }

        protected virtual void imageButtonZoomOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ZoomOut();
            e.Handled = true;
        }

        protected virtual void imageButtonZoomFull_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ZoomFull();
            e.Handled = true;
        }

        protected virtual void imageButtonZoomBestFit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ZoomBestFit();
            e.Handled = true;
        }

        /// <summary>
        /// Switches between regular and enlarged control; the owner resizes the control.
        /// </summary>
        protected virtual void imageButtonToggleSize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            controlEnlarged = !controlEnlarged;
            ControlResizeAction?.Invoke(controlEnlarged);
            e.Handled = true;
        }
    }
}
