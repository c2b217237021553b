/*
 * Takes the elements named in its XAML layout and hands them to the fields of its
 * ZoneEditorControl base. It also sets its own zoom triangle divider and attaches an overlay image
 * that follows the display image.
 */
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;


namespace ImageUI.WpfControls
{
    /// <summary>
    /// Interaction logic for ZoneEditingControl.xaml
    /// </summary>
    public partial class ZoneEditingControl : ZoneEditorControl
    {
        public ZoneEditingControl()
        {
            // This must come first, because the named fields read below stay null until the XAML
            // has loaded.
            InitializeComponent();

            InitializeZoomTriangles( gridShiftTriangleTop, gridShiftTriangleRight, gridShiftTriangleBottom, gridShiftTriangleLeft );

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

            buttonToggleSize = imageButtonToggleSize;

            drawingIndicator = drawingIndicatorRectangle;

            // Override divider for editing
            this.zoomTriangleMoveImageDivider = 4;

            // Shared pan, zoom and rotation.
            m_overlay = overlayImage;
            // Assigning the same RenderTransform object makes the overlay follow every pan, zoom
            // and rotation applied to the display image.
            overlayImage.RenderTransform = displayImage.RenderTransform;
        }
    }
}
