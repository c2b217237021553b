/*
 * A minimap control shows a small copy of an image (smallImg) with a navigation rectangle
 * (NaviRect) for the region shown by a linked nqWpfZoomPartViewer. The viewer's
 * CanvasPanelSizeChanged and ZoomFullView events move the rectangle, and its size comes from
 * MinimapScaledWidth/Height, which are announced through PropertyChanged. In the other direction,
 * dragging the rectangle or clicking the image converts minimap pixels into viewer offsets and
 * calls the viewer's matrix methods. The zoom buttons change RenderScale in fixed steps or snap to
 * the viewer's full-view scale, or zoom to given bounds when auto-zoom is enabled in the defect
 * view settings. A second canvas marks the lanes flagged in WasteInfo.WasteMask.
 */
namespace TubeWpfControls.Zoom
{
    using JalbeNix.ServiceRegistry;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using TubeControls;
    using TubeContracts;
    using TubeContracts.Configuration;
    using TubeContracts.Inspection;

    public partial class nqWpfZoomPartMinimap : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// In and Out move RenderScale by ZoomChange, and Full uses the scale the viewer reports
        /// for showing the whole image.
        /// </summary>
        public enum ZoomMode
        {
            In,
            Out,
            Full,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Starts false and is kept in step with Bitmap by BitmapPropertyChanged, so the slider is
        /// usable only while a bitmap is present.
        /// </summary>
        public static readonly DependencyProperty SliderEnabledProperty =
    DependencyProperty.Register(
        "SliderEnabled",
        typeof(bool),
        typeof(nqWpfZoomPartMinimap),
        new PropertyMetadata(false));

        public bool SliderEnabled
        {
            get { return (bool)GetValue(SliderEnabledProperty); }

            set { SetValue(SliderEnabledProperty, value); }
        }

        public static readonly DependencyProperty BitmapProperty =
            DependencyProperty.Register("Bitmap",
            typeof(BitmapSource),
            typeof(nqWpfZoomPartMinimap),
            new PropertyMetadata(null, BitmapPropertyChanged));

        public BitmapSource Bitmap
        {
            get { return (BitmapSource)GetValue(BitmapProperty); }
            set { SetValue(BitmapProperty, value); }
        }

        /// <summary>
        /// Runs on every change of Bitmap, including the reset to null in ClearView, which turns
        /// SliderEnabled back off.
        /// </summary>
        private static void BitmapPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is nqWpfZoomPartMinimap zoomPartViewer)
            {
                zoomPartViewer.SliderEnabled = zoomPartViewer.Bitmap != null;
            }
        }

        public static readonly DependencyProperty BitmapOverlayProperty =
            DependencyProperty.Register("BitmapOverlay",
            typeof(BitmapSource),
            typeof(nqWpfZoomPartMinimap),
            new PropertyMetadata());

        /// <summary>
        /// The routed event is raised from the CLR setter only and on every assignment, even of the
        /// same value; a value written by a binding or by SetValue directly does not raise it.
        /// </summary>
        public BitmapSource BitmapOverlay
        {
            get { return (BitmapSource)GetValue(BitmapOverlayProperty); }
            set
            {
                SetValue(BitmapOverlayProperty, value);
                RaiseEvent(new RoutedEventArgs(BitmapOverlaySourceChangedEvent));
            }
        }

        private IWasteInfo wasteInfo;

        /// <summary>
        /// Assigning redraws the overlay at once, and assigning null leaves the waste canvas empty.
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

        /// <summary>
        /// Lane rectangles are laid out from smallImg's current size, so they must be rebuilt
        /// whenever the layout changes.
        /// </summary>
        private void WasteCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ShowWasteOverlay();
        }

        /// <summary>
        /// The canvas is cleared first, so old rectangles disappear even when nothing new is drawn:
        /// no info, a zero mask, or an image not laid out yet (width 0).
        /// </summary>
        public void ShowWasteOverlay()
        {
            this.WasteCanvas.Children.Clear();

            if ((wasteInfo != null) && (this.WasteInfo.WasteMask != 0) && (this.smallImg.ActualWidth > 0))
            {
                // smallImg's width is passed to ScalePixels, and the LeftCam/WidthCam values of
                // the result are used directly as canvas coordinates.
                var repeatConfigScaled = this.WasteInfo.RepeatConfig.ScalePixels(this.smallImg.ActualWidth);

                // A null WebLanes list ends the loop at once, and at most LaneCount lanes are
                // checked.
                for (int laneIndex = 0; repeatConfigScaled.WebLanes != null && laneIndex < repeatConfigScaled.LaneCount; laneIndex++)
                {
                    // Bit n of WasteMask selects lane n; for example, a mask of 5 (binary 101)
                    // marks lanes 0 and 2.
                    if ((this.WasteInfo.WasteMask & (1 << laneIndex)) != 0)
                    {
                        var left = repeatConfigScaled.WebLanes[laneIndex].LeftCam;
                        var width = repeatConfigScaled.WebLanes[laneIndex].WidthCam;

                        // Each marker covers the full height of the image and only the lane's
                        // horizontal extent.
                        double top = 0;
                        double height = this.smallImg.ActualHeight;

                        SelectionRectangle square = new()
                        {
                            Visibility = Visibility.Visible,
                            Symbol = SelectionSymbol.AutoWasteScale
                        };
                        square.SetValue(Canvas.TopProperty, top);
                        square.SetValue(Canvas.LeftProperty, left);
                        square.Width = width;
                        square.Height = height;

                        this.WasteCanvas.Children.Add(square);
                    }
                }
            }
        }

        public event RoutedEventHandler BitmapOverlaySourceChanged
        {
            add { AddHandler(BitmapOverlaySourceChangedEvent, value); }
            remove { RemoveHandler(BitmapOverlaySourceChangedEvent, value); }
        }

        /// <summary>
        /// Bubbling routed event, so containers can handle overlay changes without a reference to
        /// this control.
        /// </summary>
        public static readonly RoutedEvent BitmapOverlaySourceChangedEvent =
            EventManager.RegisterRoutedEvent("BitmapOverlaySourceChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(nqWpfZoomPartMinimap));

        /// <summary>
        /// Default 50. A value below 1 collapses the button column, but raising the width again
        /// later does not make it visible.
        /// </summary>
        public static readonly DependencyProperty ButtonColumnWidthProperty = DependencyProperty.Register("ButtonColumnWidth", typeof(double), typeof(nqWpfZoomPartMinimap), new PropertyMetadata(50.0, ButtonColumnWidthProperty_Changed));

        public double ButtonColumnWidth
        {
            get { return (double)GetValue(ButtonColumnWidthProperty); }
            set { SetValue(ButtonColumnWidthProperty, value); }
        }

        private static void ButtonColumnWidthProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)e.NewValue < 1)
            {
                ((nqWpfZoomPartMinimap)d).ButtonColumnVisibility = Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty ButtonColumnVisibilityProperty = DependencyProperty.Register("ButtonColumnVisibility", typeof(Visibility), typeof(nqWpfZoomPartMinimap), new PropertyMetadata(Visibility.Visible));

        public Visibility ButtonColumnVisibility
        {
            get { return (Visibility)GetValue(ButtonColumnVisibilityProperty); }
            set { SetValue(ButtonColumnVisibilityProperty, value); }
        }

        /// <summary>
        /// Default 40. A value below 1 collapses the slider column in the same one-way manner as
        /// ButtonColumnWidth.
        /// </summary>
        public static readonly DependencyProperty SliderColumnWidthProperty = DependencyProperty.Register("SliderColumnWidth", typeof(double), typeof(nqWpfZoomPartMinimap), new PropertyMetadata(40.0, SliderColumnWidthProperty_Changed));

        public double SliderColumnWidth
        {
            get { return (double)GetValue(SliderColumnWidthProperty); }
            set { SetValue(SliderColumnWidthProperty, value); }
        }

        private static void SliderColumnWidthProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)e.NewValue < 1)
            {
                ((nqWpfZoomPartMinimap)d).SliderColumnVisibility = Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty SliderColumnVisibilityProperty = DependencyProperty.Register("SliderColumnVisibility", typeof(Visibility), typeof(nqWpfZoomPartMinimap), new PropertyMetadata(Visibility.Visible));

        public Visibility SliderColumnVisibility
        {
            get { return (Visibility)GetValue(SliderColumnVisibilityProperty); }
            set { SetValue(SliderColumnVisibilityProperty, value); }
        }

        /// <summary>
        /// Kept in the control's own resource dictionary under the key "Background", not as a
        /// dependency property.
        /// </summary>
        public Brush FillBackground
        {
            get { return (Brush)this.Resources["Background"]; }
            set { this.Resources["Background"] = value; }
        }

        #region Minimap übertragen

        /// <summary>
        /// fullWidthView/fullHeightView record whether the viewer shows the whole image in that
        /// direction, and bounds is the last rectangle the viewer reported.
        /// </summary>
        private nqWpfZoomPartViewer zoomPartViewer;
        private bool fullWidthView = false;
        private bool fullHeightView = false;
        private Rect bounds;

        /// <summary>
        /// Handlers are moved from the old viewer to the new one, so only one viewer drives the
        /// minimap. Assigning the same viewer again does nothing.
        /// </summary>
        public nqWpfZoomPartViewer ZoomPartViewer
        {
            get => this.zoomPartViewer;
            set
            {
                if (value != this.zoomPartViewer)
                {
                    if (this.zoomPartViewer != null)
                    {
                        this.zoomPartViewer.CanvasPanelSizeChanged -= this.ImageViewWindow_CanvasPanelSizeChanged;
                        this.zoomPartViewer.ZoomFullView -= this.ZoomPartViewer_ZoomFullView;
                    }

                    this.zoomPartViewer = value;

                    if (this.zoomPartViewer != null)
                    {
                        this.zoomPartViewer.CanvasPanelSizeChanged += this.ImageViewWindow_CanvasPanelSizeChanged;
                        this.zoomPartViewer.ZoomFullView += this.ZoomPartViewer_ZoomFullView;
                        this.NotifyMimimapScaledSizeChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The viewer reports its bounds for a full view, and the minimap then runs a full zoom
        /// with them stored.
        /// </summary>
        private void ZoomPartViewer_ZoomFullView(Rect bounds)
        {
            this.bounds = bounds;
            this.Zoom(ZoomMode.Full);
        }

        /// <summary>
        /// When the image fits completely in both directions, the method returns before storing
        /// bounds or moving the rectangle.
        /// </summary>
        private void ImageViewWindow_CanvasPanelSizeChanged(bool fullWidthView, bool fullHeightView, Rect bounds)
        {
            this.fullWidthView = fullWidthView;
            this.fullHeightView = fullHeightView;

            if (fullWidthView && fullHeightView)
            {
                return;
            }

            this.bounds = bounds;

            // A negative bounds.Left means the image is shifted left by that many viewer pixels,
            // and it is scaled by the minimap-to-viewer ratio; for example, Left -400 with
            // smallImg 200 wide and a viewer image 1000 wide gives 80.
            double naviLeft = (this.bounds.Left < 0) ? -this.bounds.Left * (this.smallImg.ActualWidth / this.ZoomPartViewer.img_ActualWidth) : 0;
            double naviTop = (this.bounds.Top < 0) ? -this.bounds.Top * (this.smallImg.ActualHeight / this.ZoomPartViewer.img_ActualHeight) : 0;

            // A viewer image width or height of 0 makes the ratio NaN or infinite, and the offset
            // then falls back to 0.
            if (double.IsNaN(naviLeft) || double.IsInfinity(naviLeft))
            {
                naviLeft = 0;
            }
            if (double.IsNaN(naviTop) || double.IsInfinity(naviTop))
            {
                naviTop = 0;
            }

            this.NaviRect.Margin = new Thickness(naviLeft, naviTop, 0, 0);

            this.NotifyMimimapScaledSizeChanged();
        }

        #endregion

        #region Imageview übertragen

        /// <summary>
        /// Starting each event with an empty handler lets the click handlers invoke it without a
        /// null check, even with no subscribers.
        /// </summary>
        public event Action ImageViewWindowToggled = () => { };

        public event Action ImageRotated = () => { };

        #endregion

        #region nqWpfZoomPartViewer übertragen

        /// <summary>
        /// Each In or Out click changes RenderScale by this fixed amount.
        /// </summary>
        private const double ZoomChange = 0.5;

        /// <summary>
        /// zoomMinimum is overwritten with the full-zoom scale after every successful Zoom.
        /// zoomMaximum is the upper limit a step may reach.
        /// </summary>
        private double zoomMinimum = 0.2;
        private double zoomMaximum = 10;

        private bool NaviRectBoundaryCheck = true;

        /// <summary>
        /// Read once, when the control is constructed; Zoom uses its AutoZoomMode and
        /// DefectZoomFactor.
        /// </summary>
        private IDefectViewSettings m_DefectViewSettings = ServiceExtensions.Settings[SettingsType.DefectView] as IDefectViewSettings;


        public nqWpfZoomPartMinimap()
        {
            this.InitializeComponent();
            // The scaled rectangle size depends on smallImg's actual size, so bindings are
            // refreshed whenever it changes.
            this.smallImg.SizeChanged += this.SmallImg_SizeChanged;
        }

        private static void OnScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is nqWpfZoomPartMinimap f)
            {
                f.NotifyMimimapScaledSizeChanged();
            }
        }

        /// <summary>
        /// Defaults to 1.0, and every change re-announces MinimapScaledWidth/Height.
        /// </summary>
        public static DependencyProperty RenderScaleProperty =
    DependencyProperty.Register(
        "RenderScale",
        typeof(double),
        typeof(nqWpfZoomPartMinimap),
        new FrameworkPropertyMetadata(
            1.0,
            OnScalePropertyChanged
        ));

        public double RenderScale
        {
            get { return (double)GetValue(RenderScaleProperty); }
            set { SetValue(RenderScaleProperty, value); }
        }

        #endregion

        private void NotifyMimimapScaledSizeChanged()
        {
            this.OnPropertyChanged("MinimapScaledWidth");
            this.OnPropertyChanged("MinimapScaledHeight");
        }

        private void SmallImg_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Update values reliant on image dimensions
            this.NotifyMimimapScaledSizeChanged();
        }

        /// <summary>
        /// Uses the smaller axis ratio so one factor converts in both directions; for example,
        /// smallImg 200x100 and a viewer image 1000x800 give min(0.2, 0.125) = 0.125. Without a
        /// viewer it is 0.5.
        /// </summary>
        public double ViewportsUniformScale
        {
            get
            {
                if (this.ZoomPartViewer is null)
                {
                    return 0.5;
                }

                return Math.Min(this.smallImg.ActualWidth / this.ZoomPartViewer.img_ActualWidth, this.smallImg.ActualHeight / this.ZoomPartViewer.img_ActualHeight);
            }
        }

        /// <summary>
        /// In full-width view the rectangle spans the whole minimap. Otherwise bounds.Width is
        /// scaled; for example, 500 with smallImg 200 and a viewer image 1000 gives 100.
        /// </summary>
        public double MinimapScaledWidth
        {
            get
            {
                double scale = this.ZoomPartViewer is null ? 0.5 : this.smallImg.ActualWidth / this.ZoomPartViewer.img_ActualWidth;

                if (this.fullWidthView)
                {
                    return this.smallImg.ActualWidth;
                }
                return this.bounds.Width * scale;
            }
        }

        public double MinimapScaledHeight
        {
            get
            {
                double scale = this.ZoomPartViewer is null ? 0.5 : this.smallImg.ActualHeight / this.ZoomPartViewer.img_ActualHeight;

                if (this.fullHeightView)
                {
                    return this.smallImg.ActualHeight;
                }
                return this.bounds.Height * scale;
            }
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            this.isDragged = false;
        }

        /// <summary>
        /// last holds the previous pointer position, and isDragged is set only by a mouse-down on
        /// NaviRect.
        /// </summary>
        private Point last;
        private bool isDragged;

        /// <summary>
        /// Moves are handled only during a drag started on NaviRect, with the left button held and
        /// the sender holding mouse capture.
        /// </summary>
        private void grid2_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isDragged)
            {
                return;
            }

            FrameworkElement g = sender as FrameworkElement;
            if ((e.LeftButton == MouseButtonState.Pressed) && g.IsMouseCaptured)
            {
                Point p = e.GetPosition(g);
                double deltaX = p.X - this.last.X;
                double deltaY = p.Y - this.last.Y;

                if (deltaX == 0 && deltaY == 0)
                {
                    e.Handled = true;
                    return;
                }

                double left = this.NaviRect.Margin.Left + deltaX;
                double top = this.NaviRect.Margin.Top + deltaY;

                if (NaviRectBoundaryCheck)
                {
                    this.CheckNaviRectMargins(ref left, ref top);
                }

                // The deltas are recomputed after clamping, so the viewer moves only by the amount
                // the rectangle actually moved.
                deltaX = left - this.NaviRect.Margin.Left;
                deltaY = top - this.NaviRect.Margin.Top;

                this.NaviRect.Margin = new Thickness(left, top, 0, 0);
                this.last = p;

                // Minimap pixels become viewer pixels by dividing by the uniform scale and
                // multiplying by RenderScale; for example, 10 / 0.125 * 2 = 160, applied with the
                // opposite sign.
                this.ZoomPartViewer?.MatrixTranslate(-deltaX / this.ViewportsUniformScale * this.RenderScale, -deltaY / this.ViewportsUniformScale * this.RenderScale);
            }
        }

        private void NaviRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement f = this.ControlGrid;

            this.last = e.GetPosition(f);
            // Capture goes to ControlGrid rather than to the rectangle, so moves keep arriving
            // even when the pointer leaves the rectangle.
            f.CaptureMouse();
            this.isDragged = true;
        }

        private void NaviRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ControlGrid.ReleaseMouseCapture();
            this.isDragged = false;
        }

        /// <summary>
        /// Keeps the rectangle inside smallImg by clamping the left/top edges to 0 and then pulling
        /// back any right/bottom overflow. For example, with the image 200 wide, the rectangle 50
        /// wide and left 170, the right margin is -20 and left becomes 150. A rectangle larger than
        /// the image ends up with a negative margin.
        /// </summary>
        private void CheckNaviRectMargins(ref double aMarginLeft, ref double aMarginTop)
        {
            if (this.NaviRectBoundaryCheck)
            {
                var minWidth = this.MinimapScaledWidth;
                var minHeigth = this.MinimapScaledHeight;

                FrameworkElement bgSource = this.smallImg;
                double rightMargin = bgSource.ActualWidth - aMarginLeft - minWidth;
                double bottomMargin = bgSource.ActualHeight - aMarginTop - minHeigth;

                if (aMarginLeft < 0)
                {
                    aMarginLeft = 0;
                    rightMargin = bgSource.ActualWidth - aMarginLeft - minWidth;
                }

                if (aMarginTop < 0)
                {
                    aMarginTop = 0;
                    bottomMargin = bgSource.ActualHeight - aMarginTop - minHeigth;
                }

                if (rightMargin < 0)
                {
                    rightMargin = 0;
                    aMarginLeft = bgSource.ActualWidth - rightMargin - minWidth;
                }

                if (bottomMargin < 0)
                {
                    // The first assignment is overwritten, so the top becomes the image height
                    // minus the rectangle height.
                    aMarginTop = 0;
                    aMarginTop = bgSource.ActualHeight - aMarginTop - minHeigth;
                }
            }
        }

        /// <summary>
        /// Centers the rectangle on the clicked point and sets the viewer's offset absolutely; the
        /// click is ignored during a drag.
        /// </summary>
        private void smallImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.isDragged)
            {
                return;
            }

            FrameworkElement f = sender as FrameworkElement;
            Point p = e.GetPosition(f);

            var minWidth = this.MinimapScaledWidth;
            var minHeigth = this.MinimapScaledHeight;

            // A non-finite size, for example from a viewer image of size 0, would give an invalid
            // margin, so the click is ignored.
            if (double.IsInfinity(minWidth) || double.IsInfinity(minHeigth) || double.IsNaN(minWidth) || double.IsNaN(minHeigth))
            {
                return;
            }

            var left = p.X - minWidth / 2;
            var top = p.Y - minHeigth / 2;

            if (this.NaviRectBoundaryCheck)
            {
                this.CheckNaviRectMargins(ref left, ref top);
            }

            this.NaviRect.Margin = new Thickness(left, top, 0, 0);

            this.ZoomPartViewer?.MatrixSetOffset(-left / this.ViewportsUniformScale * this.RenderScale, -top / this.ViewportsUniformScale * this.RenderScale);
        }

        #region Zoom Buttons

        /// <summary>
        /// Always runs a full zoom; with non-empty bounds and auto-zoom enabled, it zooms onto
        /// those bounds instead.
        /// </summary>
        public void UpdateZoom(Rect? zoomBounds, bool rotated)
        {
            this.Zoom(ZoomMode.Full, zoomBounds, rotated);
        }

        private void Zoom(ZoomMode zoom, Rect? zoomBounds = null, bool rotated = false)
        {
            bool zoomfull = false;
            bool isAutoZoom = false;

            var actual = this.RenderScale;
            // The full-view scale is fetched on every call because it depends on the viewer's
            // current size.
            var min = this.CalculateFullZoomValue();

            double newscale = 1.0;
            switch (zoom)
            {
                case ZoomMode.In:
                    newscale = this.RenderScale + ZoomChange;
                    break;
                case ZoomMode.Out:
                    newscale = this.RenderScale - ZoomChange;
                    break;
                case ZoomMode.Full:
                    newscale = min;
                    break;
            }

            //Max zoom
            if (newscale > this.zoomMaximum || newscale <= 0)
            {
                return;
            }

            if (this.m_DefectViewSettings.AutoZoomMode != TubeContracts.Configuration.AutoZoomMode.Off && zoomBounds != null)
            {
                if (zoomBounds.Value.Height > 0 && zoomBounds.Value.Width > 0)
                {
                    // Caps magnification at DefectZoomFactor. For example, with a bitmap 4000 wide
                    // and factor 4, bounds 500 wide give 4000 / max(1000, 500) = 4, and bounds
                    // 2000 wide give 2. Bitmap and ZoomPartViewer must be non-null here.
                    double baseScale = this.Bitmap.Width / Math.Max(this.Bitmap.Width / this.m_DefectViewSettings.DefectZoomFactor, zoomBounds.Value.Width);

                    newscale = this.ZoomPartViewer.MatrixTranslateandScale(baseScale, zoomBounds.Value, rotated);
                    isAutoZoom = true;
                }
            }

            // zoomMinimum still holds the value from the previous call. For example, stepping Out
            // from 1.0 to 0.5 with a stored minimum of 0.8 snaps to the full view and resets the
            // rectangle to the origin.
            if (!isAutoZoom && ((zoom == ZoomMode.Full) || (newscale < this.zoomMinimum)))
            {
                newscale = min;
                zoomfull = true;

                //Full Navi Rectangle
                this.NaviRect.Margin = new Thickness(0, 0, 0, 0);
                this.fullWidthView = true;
                this.fullHeightView = true;
            }

            // The viewer receives the change relative to the current scale (newscale / actual),
            // not the absolute scale.
            this.ZoomPartViewer?.MatrixMidpointScaleAndSetOffset(newscale / actual, isAutoZoom, zoomfull);

            // Setting RenderScale re-announces the rectangle size, and storing min makes the next
            // step compare against the current full-view scale.
            this.RenderScale = newscale;
            this.zoomMinimum = min;
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Without a bitmap there is nothing to zoom, so the click is marked handled and
            // ignored.
            if (this.Bitmap == null)
            {
                e.Handled = true;
                return;
            }

            this.Zoom(ZoomMode.In);
        }

        private void btnZoom100_Click(object sender, RoutedEventArgs e)
        {
            if (this.Bitmap == null)
            {
                e.Handled = true;
                return;
            }

            this.Zoom(ZoomMode.Full);
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (this.Bitmap == null)
            {
                e.Handled = true;
                return;
            }

            this.Zoom(ZoomMode.Out);
        }

        private void ObjectAnimationUsingKeyFrames_Changed(object sender, EventArgs e)
        {
            MessageBox.Show("ObjectAnimationUsingKeyFrames_Changed");
        }

        #endregion

        /// <summary>
        /// Without a viewer the full-view scale is 1.
        /// </summary>
        private double CalculateFullZoomValue()
        {
            if (this.ZoomPartViewer is null)
            {
                return 1;
            }

            return this.ZoomPartViewer.CalculateFullZoomValue();
        }

        private void ToggleImageViewWindow_Click(object sender, RoutedEventArgs e)
        {
            this.ImageViewWindowToggled();
        }

        /// <summary>
        /// Called when the rotate button is clicked.
        /// </summary>
        /// <param name="sender">The rotate button.</param>
        /// <param name="e">Click Event args.</param>
        private void ButtonRotateImage_Click(object sender, RoutedEventArgs e)
        {
            this.ImageRotated();
        }

        /// <summary>
        /// Clearing Bitmap disables the slider through its callback, clearing BitmapOverlay raises
        /// the routed event, and clearing WasteInfo empties the waste canvas.
        /// </summary>
        public void ClearView()
        {
            this.Bitmap = null;
            this.BitmapOverlay = null;
            this.WasteInfo = null;
        }
    }
}
