using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AuxiliaryFunctions.Extensions;
using TubeContracts.Configuration;
using TubeContracts.Enums;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Traversing camera view: the cylinder (reference sequence) image with the live detail image
    /// of the traversing camera placed on it. The detail is framed, shows the registration
    /// (processing) columns and the AOI zoom area, and can be dragged; a finished drag reports the
    /// old and new detail centre, a click without a move counts as a hit on the detail.
    /// Positions of the detail are cylinder image (canvas) coordinates; registration and zoom
    /// areas are traversing camera image pixels.
    /// </summary>
    public class EagleViewControl : ImageControl
    {
        protected Image detailImage;
        protected Rectangle detailZoomArea;
        protected Rectangle detailProcessingArea;
        protected Rectangle detailFrame;

        protected Rect detailPosition;
        protected Rect detailPositionBeforeMove;
        protected Rect zoomAreaOnDetail;
        protected double registrationAreaLeft;
        protected double registrationAreaWidth;

        /// <summary>
        /// Last mouse position on the canvas while the detail is dragged; null otherwise.
        /// </summary>
        protected Point? detailMovePoint;

        private ITraversingCameraConfiguration settings;

        public Action OnDetailHit;
        public Action<string> DebugOnUserInteractionInfoAction;
        public Action<DetailViewLocationChangedArguments> OnDetailViewPositionChangedAction;
        public Action OnAoiZoomSettingsChanged;

        public ZoomPanel DetailZoomAreaPanel { get; set; }

        /// <summary>
        /// Setting applies the stored rotation, the registration area and the processing area
        /// opacity.
        /// </summary>
        public ITraversingCameraConfiguration Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                if (settings == null)
                {
                    return;
                }
                ApplyRotation();
                detailProcessingArea.Opacity = settings.ProcessingAreaOpacity;
                ChangeRegistrationArea(settings.TraversingCameraRegistrationArea.Left, settings.TraversingCameraRegistrationArea.Width);
            }
        }

        public ImageSource DetailImage
        {
            get { return detailImage.Source; }
            set { detailImage.Source = value; }
        }

        public Visibility DetailProcessingAreaVisibility
        {
            get { return detailProcessingArea.Visibility; }
            set { detailProcessingArea.Visibility = value; }
        }

        public Visibility DetailZoomAreaVisibility
        {
            get { return detailZoomArea.Visibility; }
            set { detailZoomArea.Visibility = value; }
        }

        /// <summary>
        /// Cylinder image units per traversing camera pixel.
        /// </summary>
        protected Vector DetailScaling => new Vector(detailPosition.Width / settings.TraversingCameraImageWidth, detailPosition.Height / settings.TraversingCameraImageHeight);

        public Point GetDetailCenter()
        {
            return detailPosition.Center();
        }

        public void SetDetailImagePosition(Rect position)
        {
            detailPosition = position;
            PlaceDetail();
        }

        /// <summary>
        /// Moves the detail, kept on the cylinder image.
        /// </summary>
        public void MoveDetail(Vector offset)
        {
            detailPosition.Offset(detailPosition.KeepRectInsideBoundaries(new Size(CanvasWidth, CanvasHeight), offset));
            PlaceDetail();
        }

        /// <summary>
        /// Puts the detail back where the last drag started.
        /// </summary>
        public void UndoLastDetailMove()
        {
            SetDetailImagePosition(detailPositionBeforeMove);
        }

        /// <summary>
        /// Reports the current place without a move (offset zero), so listeners can refresh.
        /// </summary>
        public void FireOnDetailViewLocationChanged()
        {
            OnDetailViewPositionChangedAction?.Invoke(new DetailViewLocationChangedArguments(GetDetailCenter(), GetDetailCenter()));
        }

        public void MoveZoomToDetailCenter()
        {
            ShiftInner(VisibleInnerRect.Center() - CanvasMatrix.Transform(GetDetailCenter()));
            Redraw();
        }

        /// <summary>
        /// Registration columns of the traversing camera image, shown over the full detail height.
        /// </summary>
        public void ChangeRegistrationArea(double left, double width)
        {
            registrationAreaLeft = left;
            registrationAreaWidth = width;
            PlaceDetail();
        }

        public void SetZoomAreaOnDetailView(Rect zoomArea)
        {
            zoomAreaOnDetail = zoomArea;
            DetailZoomAreaVisibility = Visibility.Visible;
            PlaceDetail();
        }

        /// <summary>
        /// Moves the AOI zoom area inside the traversing camera image and stores its place as
        /// relative position (0 left/top, 0.5 centre, 1 right/bottom) in the settings.
        /// </summary>
        public void MoveZoomAreaOnDetailView(Vector offset)
        {
            var imageSize = new Size(settings.TraversingCameraImageWidth, settings.TraversingCameraImageHeight);
            zoomAreaOnDetail.Offset(zoomAreaOnDetail.KeepRectInsideBoundaries(imageSize, offset));
            settings.AoiZoomLeft = RelativePosition(zoomAreaOnDetail.Left, zoomAreaOnDetail.Width, imageSize.Width);
            settings.AoiZoomTop = RelativePosition(zoomAreaOnDetail.Top, zoomAreaOnDetail.Height, imageSize.Height);
            PlaceDetail();
            OnAoiZoomSettingsChanged?.Invoke();
        }

        private static double RelativePosition(double start, double length, double total)
        {
            return total > length ? start / (total - length) : 0.5;
        }

        /// <summary>
        /// Steps the rotation of cylinder and detail image by a quarter turn.
        /// </summary>
        public void ToggleRotation()
        {
            settings.ImageRotationToggleIndex = (settings.ImageRotationToggleIndex + 1) & 3;
            ApplyRotation();
            ZoomFull();
        }

        protected void ApplyRotation()
        {
            SetRotation(((Rotation4)(settings.ImageRotationToggleIndex & 3)).ToDegrees());
        }

        protected void PlaceDetail()
        {
            if (detailImage == null)
            {
                return;
            }
            PlaceElement(detailImage, detailPosition);
            PlaceElement(detailFrame, detailPosition);
            if (settings == null)
            {
                return;
            }
            var scaling = DetailScaling;
            PlaceElement(detailProcessingArea, new Rect(detailPosition.Left + registrationAreaLeft * scaling.X, detailPosition.Top,
                registrationAreaWidth * scaling.X, detailPosition.Height));
            PlaceElement(detailZoomArea, new Rect(detailPosition.Left + zoomAreaOnDetail.Left * scaling.X, detailPosition.Top + zoomAreaOnDetail.Top * scaling.Y,
                zoomAreaOnDetail.Width * scaling.X, zoomAreaOnDetail.Height * scaling.Y));
        }

        private static void PlaceElement(FrameworkElement element, Rect rect)
        {
            Canvas.SetLeft(element, rect.Left);
            Canvas.SetTop(element, rect.Top);
            element.Width = Math.Max(0, rect.Width);
            element.Height = Math.Max(0, rect.Height);
        }

        protected void detailImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).CaptureMouse();
            detailMovePoint = e.GetPosition(canvas);
            detailPositionBeforeMove = detailPosition;
            e.Handled = true;
        }

        protected void detailImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (!detailMovePoint.HasValue || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var position = e.GetPosition(canvas);
            MoveDetail(position - detailMovePoint.Value);
            detailMovePoint = position;
        }

        protected void detailImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!detailMovePoint.HasValue)
            {
                return;
            }
            (sender as UIElement).ReleaseMouseCapture();
            detailMovePoint = null;
            e.Handled = true;
            var args = new DetailViewLocationChangedArguments(detailPositionBeforeMove.Center(), GetDetailCenter());
            if (args.Offset.Length == 0)
            {
                OnDetailHit?.Invoke();
                return;
            }
            DebugOnUserInteractionInfoAction?.Invoke($"Detail view moved from {args.PreviousCenterPosition} to {args.NewCenterPosition}");
            OnDetailViewPositionChangedAction?.Invoke(args);
        }
    }
}
