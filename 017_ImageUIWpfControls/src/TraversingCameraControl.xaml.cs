/*
 * Takes the elements named in its XAML layout and hands them to the fields of its EagleViewControl
 * base. This covers the cylinder image, the detail rectangles, the layout containers, the paired
 * image and canvas transforms, and the size toggle button.
 */
using System.Windows;
using System.Windows.Controls;
using Orientation = System.Windows.Controls.Orientation;


namespace ImageUI.WpfControls
{
    /// <summary>
    /// Interaction logic for TraversingCameraControl.xaml
    /// </summary>
    public partial class TraversingCameraControl : EagleViewControl
    {


        public TraversingCameraControl()
        {
            // InitializeComponent must run first because it loads the XAML and sets the named
            // element fields. Before it, those fields are null, and every assignment below would
            // store null.
            InitializeComponent();

            InitializeZoomTriangles( gridShiftTriangleTop, gridShiftTriangleRight, gridShiftTriangleBottom, gridShiftTriangleLeft );

            image = cylinderImage;
            detailImage = zoomImage;
            detailZoomArea = detailZoomRectangle;
            detailProcessingArea = detailProcessingRectangle;
            detailFrame = detailRectangle;

            grid = gridMain;
            canvas = canvasInner;
            viewbox = viewboxImage;

            translateTransformImage = imageTranslateTransform;
            translateTransformCanvas = canvasTranslateTransform;

            rotateTransformImage = imageRotateTransform;
            rotateTransformCanvas = canvasRotateTransform;

            scaleTransformImage = imageScaleTransform;
            scaleTransformCanvas = canvasScaleTransform;

            buttonToggleSize = imageButtonToggleSize;

        }
    }
}
