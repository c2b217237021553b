using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using System.Windows.Media;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeResources;
using NLog;
namespace TubeWpfControls.Zoom
{
    /// <summary>
    /// Interaction logic for nqZoomPartViewer.xaml
    /// </summary>
    public partial class nqWpfZoomPartViewer : UserControl
    {
        /// <summary>
        /// Set through WasteInfo so the waste rectangles are rebuilt on every assignment; writing
        /// this field directly leaves stale rectangles on the canvas.
        /// </summary>
        private IWasteInfo wasteInfo;

        /// <summary>
        /// Read once when the control is constructed; the constructor casts it to
        /// INotifyPropertyChanged, so the registered DefectView settings must implement that
        /// interface.
        /// </summary>
        private IDefectViewSettings m_DefectViewSettings = ServiceExtensions.Settings[SettingsType.DefectView] as IDefectViewSettings;

        public nqWpfZoomPartViewer()
        {
            // DataContext is the control itself so the Image bindings in the XAML resolve against
            // Bitmap and BitmapOverlay.
            DataContext = this;
            InitializeComponent();
            // zoom listeners
            CanvasPanel.SizeChanged += CanvasPanel_SizeChanged;
            // Set overlay opacity and attach settings listener
            SetOverlayOpacity(m_DefectViewSettings.DefectOverlayOpacity);
            ((System.ComponentModel.INotifyPropertyChanged)m_DefectViewSettings).PropertyChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Only the opacity property is acted on; other settings changes are ignored here.
        /// </summary>
        private void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDefectViewSettings.DefectOverlayOpacity))
            {
                SetOverlayOpacity(m_DefectViewSettings.DefectOverlayOpacity);
            }
        }

        public static readonly DependencyProperty BitmapProperty = DependencyProperty.Register("Bitmap", typeof(BitmapSource), typeof(nqWpfZoomPartViewer));

        public BitmapSource Bitmap
        {
            get
            {
                return (BitmapSource)GetValue(BitmapProperty);
            }
            set
            {
                SetValue(BitmapProperty, value);
            }
        }

        public static readonly DependencyProperty BitmapOverlayProperty = DependencyProperty.Register("BitmapOverlay", typeof(BitmapSource), typeof(nqWpfZoomPartViewer));

        public BitmapSource BitmapOverlay
        {
            get
            {
                return (BitmapSource)GetValue(BitmapOverlayProperty);
            }
            set
            {
                SetValue(BitmapOverlayProperty, value);
            }
        }

        /// <summary>
        /// Assigning null or an all-zero mask clears the existing waste rectangles and adds none.
        /// </summary>
        public IWasteInfo WasteInfo
        {
            get { return wasteInfo; }
            set
            {
                wasteInfo = value;
                ShowWasteOverlay();
            }
        }

        public void ShowWasteOverlay()
        {

            // The two Image children are always present, so more than two children means earlier
            // waste rectangles may exist. The loop walks backwards so RemoveAt does not shift
            // indexes that are still to be visited.
            if (ImageCanvas.Children.Count > 2)
                for (int i = ImageCanvas.Children.Count - 1; i >= 0; i--)
                    if (ImageCanvas.Children[i] is SelectionRectangle)
                        ImageCanvas.Children.RemoveAt(i);

            if (wasteInfo != null && wasteInfo.WasteMask != 0 && wasteInfo.RepeatConfig != null)
            {
                var rc = wasteInfo.RepeatConfig;
                // Bit i of WasteMask marks lane i, so only the first 32 lanes can be flagged; for
                // example a mask of 5 (binary 101) draws lanes 0 and 2.
                for (int i = 0; i < rc.LaneCount; i++)
                    if ((wasteInfo.WasteMask & (1 << i)) != 0)
                    {
                        double x = rc.WebLanes[i].LeftCam; //camera pixel 0
                        double width = rc.WebLanes[i].WidthCam; //camera pixel N
                        double y = 0; // top
                        // Rectangles span the full bitmap height, so Bitmap must be set before
                        // WasteInfo has a nonzero mask.
                        double height = Bitmap.Height; //Bitmap is image we will draw rectangle over
                        var wasteRectangle = new SelectionRectangle { Visibility = Visibility.Visible, Symbol = SelectionSymbol.AutoWasteScale };
                        // Positions are in the ImageCanvas space, so the rectangles pan and zoom
                        // with the image through the same render transform.
                        wasteRectangle.SetValue(Canvas.TopProperty, y);
                        wasteRectangle.SetValue(Canvas.LeftProperty, x);
                        wasteRectangle.Width = width;
                        wasteRectangle.Height = height;
                        ImageCanvas.Children.Add(wasteRectangle);
                    }
            }
        }
        private void CanvasPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustImagePosition(true);
        }

        /// <summary>
        /// A resize reports through ZoomFullView; any other call reports through
        /// CanvasPanelSizeChanged with the full-view flags.
        /// </summary>
        public void AdjustImagePosition(bool isFromResize = false)
        {
            var matrix = ScalingElement.RenderTransform.Value;
            AdjustImagePositionMove(matrix, out bool fullWidthView, out bool fullHeightView, out Rect bounds); // just do the math
            if (isFromResize)
            {
                FireZoomFullView(bounds);
            }
            else
            {
                FireZoomChanged(fullWidthView, fullHeightView, bounds);
            }
        }

        private void FireZoomChanged(bool fullWidthView, bool fullHeightView, Rect bounds)
        {
            CanvasPanelSizeChanged?.Invoke(fullWidthView, fullHeightView, bounds);
        }
        private void FireZoomFullView(Rect bounds)
        {
            ZoomFullView?.Invoke(bounds);
        }
        protected internal event Action<bool, bool, Rect> CanvasPanelSizeChanged = (d, e, i) => { }; //event will be fired when the panel size changes or zoom changes.
        protected internal event Action<Rect> ZoomFullView = (d) => { }; //event will be fired when the panel size changes.

        protected internal double img_ActualWidth {
            get { return img.ActualWidth; }
        }
        protected internal double img_ActualHeight {
            get { return img.ActualHeight; }
        }
        /// <summary>
        /// Returns 1 with no bitmap; for example an 800 px wide panel over a 1600 px wide bitmap
        /// gives 0.5.
        /// </summary>
        public double ViewportProportionX => (Bitmap == null) ? 1 : CanvasPanel.ActualWidth / Bitmap.PixelWidth;

        public double ViewportProportionY => (Bitmap == null) ? 1 : CanvasPanel.ActualHeight / Bitmap.PixelHeight;

        /// <summary>
        /// All transformations (zoom and pan) are done on this element.
        /// </summary>
        private FrameworkElement ScalingElement => ImageCanvas;

        /// <summary>
        /// X and Y are offsets from the current location of the image, they are NOT final absolute values.
        /// </summary>
        /// <param name="byX">Offset to translate image horizontally</param>
        /// <param name="byY">Offset to translate image vertically</param>
        protected internal void MatrixTranslate(double byX, double byY)
        {
			// Translate adds to the current offsets, so repeated calls accumulate.
			var matrix = ScalingElement.RenderTransform.Value;
			matrix.Translate(byX,byY);
			// A new MatrixTransform is assigned because Matrix is a value type; changing the local
			// copy alone does not move the element.
			ScalingElement.RenderTransform = new MatrixTransform(matrix);
		}

        /// <summary>
        /// Set the absolute coordinates of the upper left corner of the image
        /// </summary>
        /// <param name="offsetX">Offset to translate image horizontally</param>
        /// <param name="offsetY">Offset to translate image vertically</param>
        protected internal void MatrixSetOffset(double offsetX, double offsetY)
        {
            var matrix = ScalingElement.RenderTransform.Value;
            matrix.OffsetX = offsetX;
            matrix.OffsetY = offsetY;
            ScalingElement.RenderTransform = new MatrixTransform(matrix);

            // Clamps the new offsets so no gap is left at the edges, then notifies listeners.
            AdjustImagePosition(matrix);
        }

        /// <summary>
        /// Zooms and pans the image to a given zoombounds.
        /// Also updates transform origin and notifies the viewport.
        /// </summary>
        /// <param name="scaleRate">Zoom</param>
        /// <param name="zoomBounds">What area of the image the viewport should occupy</param>
        /// <param name="rotated">If the image displayed is rotated 180deg then set this to true. Usually this is true if the camera is looking up.</param>
        protected internal double MatrixTranslateandScale(double scaleRate, Rect zoomBounds, bool rotated)
        {
            double viewportWidth = CanvasPanel.ActualWidth;
            double viewportHeight = CanvasPanel.ActualHeight;
            var bmpWidth = Bitmap.Width;
            // The incoming rate is per bitmap unit; multiplying by viewport/bitmap width converts
            // it, so 2.0 on a 1000 wide bitmap in a 500 wide panel becomes 1.0.
            scaleRate = scaleRate * (viewportWidth / bmpWidth); // scaleRate was in terms of pixels, not image size
            var actualWidth = bmpWidth * scaleRate;
            var actualHeight = Bitmap.Height * scaleRate;

            bool fullWidthView = actualWidth < viewportWidth; //the image (possibly scaled) is still smaller than the viewport - scroll is not required.
            bool fullHeightView = actualHeight < viewportHeight; //the image (possibly scaled) is still smaller than the viewport - scroll is not required.

            // For a 180 degree rotated image the bounds are mirrored; X = 100 with Width = 200 on
            // a 1000 wide bitmap becomes 1000 - 300 = 700.
            var x = rotated ? Bitmap.Width - (zoomBounds.X + zoomBounds.Width) : zoomBounds.X;
            var y = rotated ? Bitmap.Height - (zoomBounds.Y + zoomBounds.Height) : zoomBounds.Y;


            Matrix matrix = new Matrix();
            // Translate first and then Scale, so the offset is scaled too and the bounds' top-left
            // corner lands at the origin.
            matrix.Translate(-x, -y);
            matrix.Scale(scaleRate, scaleRate);
            ScalingElement.RenderTransformOrigin = new Point(0.5, 0.5);
            ScalingElement.RenderTransform = new MatrixTransform(matrix);

            CanvasPanelSizeChanged?.Invoke(fullWidthView, fullHeightView, zoomBounds);
            return scaleRate;
        }

        /// <summary>
        /// Scales the matrix evenly in both directions and applies the transformation.
        /// </summary>
        /// <param name="scaleRate">Horizontal and vertical zoom level.</param>
        protected internal void MatrixMidpointScaleAndSetOffset(double scaleRate, bool suppressRedundantTransform, bool suppressSizeChangedNotify)
        {
            // If the image is less than the canvas, adjust the image offset to center (another case of 'X and Y are NOT final absolute offsets, but relative move units')

            if (Bitmap == null)
            {
                return;
            }


            // Works on a copy of the matrix; it only takes effect when reassigned to
            // RenderTransform.
            var matrix = ScalingElement.RenderTransform.Value;//get the current transform


            //get the dimensions of the image as currently scaled
            double actualWidth = Bitmap.PixelWidth * matrix.M11;
            // M11 and M22 are the current scale factors, so these are the image's displayed size
            // in panel units.
            double actualHeight = Bitmap.PixelHeight * matrix.M22;

            // The flags are taken from the size before scaling, so centering below follows the old
            // size and not the new scaled size.
            bool fullWidthView = actualWidth < CanvasPanel.ActualWidth; //the image (possibly scaled) is still smaller than the viewport - scroll is not required.
            bool fullHeightView = actualHeight < CanvasPanel.ActualHeight; //the image (possibly scaled) is still smaller than the viewport - scroll is not required.
            double centerX = matrix.OffsetX + (actualWidth / 2.0); //center the scaling on the center of the image.
            double centerY = matrix.OffsetY + (actualHeight / 2.0); //center the scaling on the center of the image.


            if (!suppressRedundantTransform) //in scenarios where this call is timed after there's been a size-change event, one will double the scaling unless it's supressed.
            {
                matrix.ScaleAt(scaleRate, scaleRate, centerX, centerY); //scale it in both directions by the same magnitude, and scale it at the center of the image. 
                ScalingElement.RenderTransform = new MatrixTransform(matrix);
                // Rereads the matrix after assignment so the later offsets build on what was
                // actually applied.
                matrix = ScalingElement.RenderTransform.Value; //assignment of a matrix is a copy, so gotta get the matrix again.
                actualWidth = Bitmap.PixelWidth * matrix.M11;
                actualHeight = Bitmap.PixelHeight * matrix.M22;
            }

            if (fullWidthView) // center the view if the image is smaller than the canvas, and the control can't be scrolled.
            {
                centerX = (CanvasPanel.ActualWidth - actualWidth) / 2.0;
                matrix.OffsetX = centerX;
            }

            // same as above but vertically
            if (fullHeightView)
            {
                centerY = (CanvasPanel.ActualHeight - actualHeight) / 2.0;

                matrix.OffsetY = centerY;
            }

            // The centered offsets are only applied if AdjustImagePositionMove finds a gap and
            // writes the transform.
            AdjustImagePosition(matrix, suppressSizeChangedNotify);
        }

        public double CalculateFullZoomValue()
        {
            if (Bitmap == null)
            {
                return 1;
            }
            double width = CanvasPanel.ActualWidth;
            double height = CanvasPanel.ActualHeight;//get the actual rendered height and width

            double scaleX = width / Bitmap.PixelWidth;
            double scaleY = height / Bitmap.PixelHeight;

            // The smaller ratio lets the whole bitmap fit; an 800x600 panel over a 1600x800 bitmap
            // gives min(0.5, 0.75) = 0.5.
            return Math.Min(scaleX, scaleY);
        }

        /// <summary>
        /// Adjusts the position of the current image such that ther is no gray space visible between the edge of the viewport
        /// and the edge of the image.  However, there can't be any "negative space" where the image is reduced in size with
        /// no need for scrollbars.
        /// </summary>
        /// <param name="matrix"></param>
        private void AdjustImagePosition(Matrix matrix, bool suppressSizeChangedNotify = false)
        {
            AdjustImagePositionMove(matrix, out bool fullWidthView, out bool fullHeightView, out Rect bounds); // just do the math
            // A zero-sized bounds occurs before layout or when alignment fails, so listeners are
            // not notified then.
            if ((bounds.Width == 0) || (bounds.Height == 0))
            {
                return; //still beginning
            }
            if (suppressSizeChangedNotify)
            {
                return; //we don't want to get a size changed mouse event.
            }
            CanvasPanelSizeChanged?.Invoke(fullWidthView, fullHeightView, bounds);
        }

        private void AdjustImagePositionMove(Matrix matrix, out bool fullWidthView, out bool fullHeightView, out Rect bounds)
        {
            var canvasWidth = CanvasPanel.ActualWidth; //always the viewport width
            var canvasHeight = CanvasPanel.ActualHeight; //always the viewport height
            // With no bitmap the image is treated as exactly canvas-sized, so no gap is found and
            // no adjustment happens.
            var actualWidth = Bitmap != null ? Bitmap.PixelWidth * matrix.M11 : canvasWidth; //the image (possibly scaled) is still smaller than the canvas - scroll is not required.
            var actualHeight = Bitmap != null ? Bitmap.PixelHeight * matrix.M22 : canvasHeight; //the image (possibly scaled) is still smaller than the canvas - scroll is not required.

            //this prepares for if the image is too small.  if the image won't extend past the viewport size, this will be defined as the full size of the image
            //if there is room to scroll, then it is determined by how far the user has scrolled already.
            fullWidthView = fullHeightView = false;
            if (actualWidth < canvasWidth)
            {
                fullWidthView = true;
            }
            if (actualHeight < canvasHeight)
            {
                fullHeightView = true;
            }

            bool adjust = false;

            var rhsx = actualWidth + matrix.OffsetX;
            // A positive value is an empty gap to the right of the image; it is closed by moving
            // the image right.
            var lhsx = canvasWidth - rhsx;
            var width = canvasWidth;
            if (lhsx > 0)
            {
                adjust = true;
                matrix.OffsetX += lhsx;//add negative space to the X
                // The image is wider than the panel, so it stays flush and the visible width is
                // the panel width.
                if (matrix.OffsetX < 0) // if still negative space, set the left edge to the left edge of the viewport, and reduce the width of the data zoomed to what *is* visible.
                {
                    lhsx = 0;
                }
                else // gap on LHS and RHS eliminated, unless the image won't fit, the center it.
                {
                    // The image fits inside the panel, so it is centered and the whole image width
                    // is visible.
                    matrix.OffsetX = (canvasWidth - actualWidth) / 2.0; //in case the image is smaller than the control, set the x to the middle.
                    width = actualWidth;
                }
            }
            else if (matrix.OffsetX > 0 && lhsx < 0)
            {
                adjust = true;
                lhsx += matrix.OffsetX;//add negative space to the X
                if (lhsx < 0) // if still negative space, set the left edge to the left edge of the viewport, and reduce the width of the data zoomed to what *is* visible.
                {
                    matrix.OffsetX = 0;
                }
                else // gap on LHS and RHS eliminated, unless the image won't fit, the center it.
                {
                    matrix.OffsetX = (canvasWidth - actualWidth) / 2.0; //in case the image is smaller than the control, set the x to the middle.
                    width = actualWidth;
                }
            }


            var rhsy = actualHeight + matrix.OffsetY;
            var lhsy = canvasHeight - rhsy;
            // The vertical pass mirrors the horizontal one, except the visible height starts from
            // the image bottom clipped to the panel.
            var height = rhsy;
            if (rhsy > canvasHeight)
            {
                height = canvasHeight;
            }

            if (lhsy > 0)
            {
                adjust = true;
                matrix.OffsetY += lhsy;//add negative space to the Y
                height = canvasHeight;
                // A negative offset is left as moved, with the bottom edge flush against the
                // panel.
                if (matrix.OffsetY >= 0)
                {
                    matrix.OffsetY = (canvasHeight - actualHeight) / 2.0; //in case the image is smaller than the control, set the y to the middle.
                    height = actualHeight;
                }

            }
            else if (matrix.OffsetY > 0 && lhsy < 0)
            {
                adjust = true;
                lhsy += matrix.OffsetY;//add negative space to the Y
                if (lhsy < 0) // if still negative space, set the top edge to the top edge of the viewport, and reduce the height of the data zoomed to what *is* visible.
                {
                    matrix.OffsetY = 0;
                }
                else // gap on top and bottom eliminated, unless the image won't fit, the center it.
                {
                    matrix.OffsetY = (canvasHeight - actualHeight) / 2.0; //in case the image is smaller than the control, set the y to the middle.
                    height = actualHeight;
                }
            }

            // The transform is written only when an offset changed, so layout is not churned when
            // nothing moved.
            if (adjust)
            {
                ScalingElement.RenderTransform = new MatrixTransform(matrix);
            }


            if (width > actualWidth)
            {
                width = actualWidth;
            }
            if (height > actualHeight)
            {
                height = actualHeight;
            }

            //produce a rect of the pertinent relative sizes of the original image, (not relative to the canvas)
            //if it's to the left of the distance, then the user is scrolling somewhere in the middle of the image.
            var cx = matrix.OffsetX > 0 ? 0 : matrix.OffsetX / matrix.M11;  //if the offset is to the right of the clip point, the image is smaller then the viewport, but still positioned at some non-zero offset.  This should be zero
            var cy = matrix.OffsetY > 0 ? 0 : matrix.OffsetY / matrix.M22; //convert it into the coordinates of the original image.
            var dc = width / matrix.M11;
            var dn = height / matrix.M22;

            // Negative extents give an empty rectangle, which the caller treats as "not ready".
            if (dn < 0 || dc < 0) // the Zoom Overview Pro thing can cause problems with alignment
            {
                bounds = new Rect(0, 0, 0, 0);
                return;
            }

            bounds = new Rect(cx, cy, dc, dn);
        }

        /// <summary>
        /// Clears the Bitmap and BitmapOverlay images.
        /// </summary>
        public void ClearView()
        {
            Bitmap = null;
            BitmapOverlay = null;
        }

        private void SetOverlayOpacity( double opacity)
        {
            // The setting is clamped to 0..1 so an out-of-range value cannot reach Opacity.
            imgOverlay.Opacity = opacity.LimitValue(0.00, 1.00);
        }
    }

}
