/*
 * Zoom tool showing the image with a draggable rectangle that marks the registration zone, zoomed
 * to that zone plus a margin. The partial class binds XAML-named elements to the protected fields
 * of ImageControl, while ZoomToolControlImpl disables the base image mouse handlers and drags the
 * rectangle itself. A zone shown before the control is loaded is kept and applied in
 * UserControl_Loaded. Dragging captures the mouse on press and moves the rectangle on each move,
 * with its shift passed through KeepRectInsideBoundaries; release zooms to the new zone and
 * reports its top-left through RegistrationZonePositionChangedAction. Assign must come before any
 * zone is shown, since settings supply the margin and zoom target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Pattern;

namespace ImageUI.WpfControls.Zooming
{
    /// <summary>
    /// Interaktionslogik für ZoomToolControl.xaml
    /// </summary>
    public partial class ZoomToolControl : ZoomToolControlImpl {
        /// <summary>
        /// Must run after InitializeComponent, because the named XAML elements exist only from then
        /// on, and the base class works on these fields.
        /// </summary>
        public ZoomToolControl() {
            InitializeComponent();
            image = displayImage;
            grid = gridMain;
            canvas = canvasInner;
            viewbox = viewboxImage;

            translateTransformImage = imageTranslateTransform;
            translateTransformCanvas = canvasTranslateTransform;

            rotateTransformImage = imageRotateTransform;
            rotateTransformCanvas = canvasRotateTransform;

            scaleTransformImage = imageScaleTransform;
            scaleTransformCanvas = canvasScaleTransform;


            regZoneOnScreen = regZone;
        }

  }

    public class ZoomToolControlImpl : ImageControl {
        protected Point regZoneStartPosition;
        protected Rectangle regZoneOnScreen;
        protected IRegistrationZoomToolSettings settings;

        protected Rect?  initialRegistrationZone;
        public Action<System.Drawing.Point> RegistrationZonePositionChangedAction;
        /// <summary>
        /// Read back from the rectangle's Canvas.Left, Canvas.Top, Width and Height.
        /// </summary>
        protected Rect RegistrationZoneInImageCoordinates { get { return new Rect(Canvas.GetLeft(regZoneOnScreen), Canvas.GetTop(regZoneOnScreen), regZoneOnScreen.Width, regZoneOnScreen.Height); } }

        public void Assign(IRegistrationZoomToolSettings settings) {
            this.settings = settings;
        }

        public void SetSource(ImageSource source) {
            image.Source = source;
            InvalidateArrange();
        }

        /// <summary>
        /// Before Loaded the zone is stored and applied later; afterwards it is shown at once. A
        /// second call before loading overwrites the stored zone.
        /// </summary>
        public void ShowRegistrationZone(Rect registrationZone) {
            if (!IsLoaded) {
                initialRegistrationZone = registrationZone;
            }
            else {
                ShowRegistrationZoneInternal(registrationZone);
            }
        }

        /// <summary>
        /// The rectangle is placed from the passed zone, while the zoom target comes from
        /// settings.RegistrationZoneInImagePixel widened by CalculateZoomPart.
        /// </summary>
        protected void ShowRegistrationZoneInternal(Rect registrationZone) {
            Canvas.SetLeft(regZoneOnScreen, registrationZone.Left);
            Canvas.SetTop(regZoneOnScreen, registrationZone.Top);
            regZoneOnScreen.Width = registrationZone.Width;
            regZoneOnScreen.Height = registrationZone.Height;

            ZoomToRectangle(CalculateZoomPart(settings.RegistrationZoneInImagePixel));
            Redraw();
        }

        /// <summary>
        /// These empty overrides switch off the base image mouse handling, so only the rectangle
        /// reacts to the mouse.
        /// </summary>
        protected override void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        protected override void image_MouseMove(object sender, MouseEventArgs e) {
        }

        protected override void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// Clears the stored zone after applying it so that it is used only once.
        /// </summary>
        protected override void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (!initialRegistrationZone.HasValue) {
                return;
            }
            ShowRegistrationZoneInternal(initialRegistrationZone.Value);
            initialRegistrationZone = null;
        }

        protected void regZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            regZoneOnScreen.CaptureMouse();
            // Grab point inside the rectangle, from which SetNewPositionFromMouse measures the
            // drag.
            regZoneStartPosition = e.GetPosition(regZoneOnScreen);
        }

        protected void regZone_MouseMove(object sender, MouseEventArgs e) {
            // Moves only while the left button is down and the rectangle holds capture.
            if (e.LeftButton == MouseButtonState.Released) {
                return;
            }

            if (regZoneOnScreen.IsMouseCaptured) {
                SetNewPositionFromMouse(e);
            }
        }

        // Zoom im Bereich mit darum liegenden Rand
        // Zonenkoordinaten im Bild und wie das Bild angezeigt wird.. muss zurückgeliefert werden
        protected void regZone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            regZoneOnScreen.ReleaseMouseCapture();

            // The final position is applied once more on release; the zoom then uses the
            // rectangle's rendered size at that position, and the caller gets the top-left as a
            // System.Drawing point.
            var newPosition = SetNewPositionFromMouse(e);
            ZoomToRectangle(CalculateZoomPart(new Rect(newPosition, new Size(regZoneOnScreen.ActualWidth, regZoneOnScreen.ActualHeight))));
            RegistrationZonePositionChangedAction?.Invoke(newPosition.ToGdiPoint());

        }

        // erweitert in alle vier Richtungen um ZoneToBorderDistanceInImagePixel
        protected Rect CalculateZoomPart(Rect rect) {
            // Grows the rectangle by the margin on all four sides: a margin of 20 turns
            // (100,100,50,30) into (80,80,90,70).
            Vector v = new Vector(settings.ZoneToBorderDistanceInImagePixel, settings.ZoneToBorderDistanceInImagePixel);
            return new Rect(rect.TopLeft - v, rect.BottomRight + v);
        }

        // Koordinaten im Canvassystem der Darstellung in ZoomToolControl.xaml
        protected Point SetNewPositionFromMouse(MouseEventArgs e) {
            // Shift is the pointer's offset from the grab point in rectangle coordinates;
            // KeepRectInsideBoundaries gets the canvas size and returns the shift that is actually
            // applied.
            Vector shift = e.GetPosition(regZoneOnScreen) - regZoneStartPosition;
            Rect regZone = RegistrationZoneInImageCoordinates;
            Vector newShift = regZone.KeepRectInsideBoundaries(new Size(canvas.ActualWidth, canvas.ActualHeight), shift);

            Point newPosition = regZone.Location + newShift;
            Canvas.SetLeft(regZoneOnScreen, newPosition.X);
            Canvas.SetTop(regZoneOnScreen, newPosition.Y);

            return newPosition;
        }
    }
}
