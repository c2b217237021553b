using System.Windows;

namespace TubeCalibration.UI
{
    /// <summary>
    /// The calibration image view: hands its named parts to the image control and the
    /// calibration lines.
    /// </summary>
    public partial class CalibrationImageControl : CalibrationImageControlImpl
    {
        public CalibrationImageControl()
        {
            // The named XAML elements are null until InitializeComponent has run.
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

            aboveVerticalCenterLine = lineAboveCenter;
            verticalCenterLine = lineCenter;
            belowVerticalCenterLine = lineBelowCenter;
            horizontalCenterLine = lineHorizontalCenter;
            verticalBorderLeft = lineBorderLeft;
            verticalBorderRight = lineBorderRight;
            lineGrid = gridInner;

            markerStyle = (Style)FindResource("DistanceMarkerStyle");
            infoStyle = (Style)FindResource("DistanceInfoStyle");
        }

        /// <summary>
        /// The vertical centre line stays in the middle of the image.
        /// </summary>
        private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            lineHorizontalCenter.X1 = lineHorizontalCenter.X2 = e.NewSize.Width / 2;
        }
    }
}
