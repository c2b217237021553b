/*
 * The concrete validation view. It binds the markup elements to the inherited image-control
 * fields, shows lock and unlock buttons that switch the inherited Locked flag, raises ToggleSize
 * when the size button is clicked, and places an anchor-point marker on the canvas. The
 * PropertyChanged handler watches Locked and swaps which of the two buttons is shown. The anchor
 * marker is resized each time a new image source is set, using the screen's pixels per millimetre
 * and the unzoomed canvas scaling.
 */
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TubeContracts.Enums;
using AuxiliaryFunctions.Extensions;
using System.Windows.Threading;
using AuxiliaryFunctions.Hardware;

namespace JalbeNix.PdfValidation.UI.ViewControl
{
    /// <summary>
    /// Interaction logic for PDFValidatingControl.xaml
    /// </summary>
    public partial class PDFValidatingControl : PDFValidationControl
    {
        /// <summary>
        /// Backed by ButtonOpacityProperty, whose default is 0.7. Because DataContext is this
        /// control, the markup can bind to it directly.
        /// </summary>
        public double ButtonOpacity
        {
            get { return (double)GetValue(ButtonOpacityProperty); }
            set { SetValue(ButtonOpacityProperty, value); }
        }

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action ToggleSize = () => { };

        /// <summary>
        /// The getter reads only the locked button's state, while the setter enables or disables
        /// both buttons together.
        /// </summary>
        public bool LockingButtonIsEnabled
        {
            get
            {
                return imageButtonLocked.IsEnabled;
            }

            set
            {
                imageButtonLocked.IsEnabled = value;
                imageButtonUnlocked.IsEnabled = value;
            }
        }

        public PDFValidatingControl()
        {
            // Setting DataContext to the control itself lets bindings in the markup resolve
            // against its own properties, such as ButtonOpacity.
            this.DataContext = this;
            this.InitializeComponent();
            // The triangle grids are named elements, so this call has to follow
            // InitializeComponent.
            this.InitializeZoomTriangles(gridShiftTriangleTop, gridShiftTriangleRight, gridShiftTriangleBottom, gridShiftTriangleLeft);
            this.image = displayImage;
            this.grid = gridMain;
            this.canvas = canvasInner;
            this.viewbox = viewboxImage;
            this.translateTransformImage = imageTranslateTransform;
            this.translateTransformCanvas = canvasTranslateTransform;
            this.rotateTransformImage = imageRotateTransform;
            this.rotateTransformCanvas = canvasRotateTransform;
            this.scaleTransformImage = imageScaleTransform;
            this.scaleTransformCanvas = canvasScaleTransform;
            this.buttonToggleSize = imageButtonToggleSize;
            this.imageButtonToggleSize.MouseLeftButtonDown += this.ImageButtonToggleSize_MouseLeftButtonDown;
            zoomTriangleMoveImageDivider = 4;
            // The handler reacts to the Locked change notifications raised by the base class.
            PropertyChanged += OnSelfChanged;
            Locked = false;
        }

        public static readonly DependencyProperty ButtonOpacityProperty =
            DependencyProperty.Register("ButtonOpacity", typeof(double),
                typeof(PDFValidationControl), new PropertyMetadata(0.7));

        /// <summary>
        /// Only the button that matches the current state is shown. Collapsed also removes the
        /// other button from layout.
        /// </summary>
        private void OnSelfChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.Locked))
            {
                if (Locked)
                {
                    imageButtonLocked.Visibility = Visibility.Visible;
                    imageButtonUnlocked.Visibility = Visibility.Collapsed;
                }
                else
                {
                    imageButtonLocked.Visibility = Visibility.Collapsed;
                    imageButtonUnlocked.Visibility = Visibility.Visible;
                }
            }
        }

        private void ImageButtonToggleSize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleSize();
        }

        /// <summary>
        /// Clicking the unlocked icon locks the view, and the change notification then shows the
        /// locked icon instead.
        /// </summary>
        private void imageButtonUnlocked_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Locked = true;
        }

        private void imageButtonLocked_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Locked = false;
        }

        /// <summary>
        /// The setter stores the top-left corner, while the getter returns the centre. For example,
        /// a 20 by 20 marker set to (100, 50) gets Left 90 and Top 40, and the getter adds 10 back
        /// to return (100, 50).
        /// </summary>
        public Point AnchorPoint
        {
            get
            {
                // This returns the centre of the marker. The setter subtracts half the size, so
                // half the size is added back here.
                return new Point((double)anchorPointControl.GetValue(Canvas.LeftProperty) + anchorPointControl.Width / 2, (double)anchorPointControl.GetValue(Canvas.TopProperty) + anchorPointControl.Height / 2);
            }

            set
            {
                anchorPointControl.SetValue(Canvas.LeftProperty, value.X - anchorPointControl.Width / 2);
                anchorPointControl.SetValue(Canvas.TopProperty, value.Y - anchorPointControl.Height / 2);
            }
        }

        public override ImageSource Source
        {
            get
            {
                return base.Source;
            }

            // The base source is set first, so ResizeAnchorControl reads the scaling after the new
            // image is in place.
            set
            {
                base.Source = value;
                this.ResizeAnchorControl();
            }
        }

        /// <summary>
        /// Size is 10 times the screen's raw pixels per millimetre on the X axis, divided by the
        /// unzoomed canvas X scaling. For example, 4 px/mm and a scaling of 2 give 10 * 4 / 2 = 20
        /// canvas units. That value is used for both width and height, so the marker stays square.
        /// </summary>
        private void ResizeAnchorControl()
        {
            var pincushionScaling = 10;
            var dpmm = ScreenInformations.GetDpmm(DpiType.RAW, new System.Drawing.Point(0, 0));
            var size = pincushionScaling * dpmm.X / UnzoomedCanvasScaling.X;
            anchorPointControl.Width = size;
            anchorPointControl.Height = size;
        }

        /// <summary>
        /// When hidden, the marker is Collapsed, so it also drops out of layout.
        /// </summary>
        public bool AnchorPointVisible
        {
            get
            {
                return anchorPointControl.Visibility == Visibility.Visible;
            }

            set
            {
                anchorPointControl.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
