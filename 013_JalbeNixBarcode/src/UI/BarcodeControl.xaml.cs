/*
 * Code-behind that, after InitializeComponent, hands the XAML-named image, grid, canvas, viewbox,
 * transforms and toggle button to the inherited fields, so the base control's zoom, shift and
 * drawing logic works on these elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Logic;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.OCR;
using JalbeNix.InspectionFeatureLogic.UI;

using ImageUI.WpfControls.Shapes;

using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;

using Rectangle = System.Drawing.Rectangle;

namespace JalbeNix.Barcode.UI
{
    public partial class BarcodeControl : BarcodeControlImpl
    {
        public BarcodeControl() : base()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since the named elements are not created before it
            // runs.
            InitializeZoomTriangles(gridShiftTriangleTop, gridShiftTriangleRight, gridShiftTriangleBottom, gridShiftTriangleLeft);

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

            zoomTriangleMoveImageDivider = 4;

            // Wires the toggle-size button to the inherited handler.
            imageButtonToggleSize.MouseLeftButtonDown += this.OnImageButtonToggleSize;
        }
    }
}
