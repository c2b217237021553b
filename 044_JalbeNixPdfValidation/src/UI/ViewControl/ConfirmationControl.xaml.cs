/*
 * Connects the named elements from the markup to the inherited image-control fields, so the base
 * ImageControl logic works on this view's image, canvas, viewbox and transforms. It also sets up a
 * fade-in image and a defect mask over the background image.
 */
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using System.Windows;
using System.Windows.Controls;
using TubeContracts.Enums;
using AuxiliaryFunctions.Extensions;
using System.Windows.Threading;

namespace JalbeNix.PdfValidation.UI.ViewControl
{
    /// <summary>
    /// Interaction logic for ConfirmationControl.xaml
    /// </summary>
    public partial class ConfirmationControl : ConfirmationControlImpl
    {
        public ConfirmationControl()
        {
            // This must run before the assignments below, because the named elements are only
            // created when the markup loads.
            InitializeComponent();
            image = imageBackground;
            grid = gridMain;
            canvas = canvasInner;
            viewbox = viewboxImage;
            translateTransformImage = imageTranslateTransform;
            translateTransformCanvas = canvasTranslateTransform;
            rotateTransformImage = imageRotateTransform;
            rotateTransformCanvas = canvasRotateTransform;
            scaleTransformImage = imageScaleTransform;
            scaleTransformCanvas = canvasScaleTransform;
            m_fadeInImage = fadeInImage;
            // Both overlay layers get the background image's own RenderTransform object, so any
            // change to that object applies to all three images together.
            m_fadeInImage.RenderTransform = image.RenderTransform;
            m_defectMask = defectMaskImage;
            m_defectMask.RenderTransform = image.RenderTransform;
        }
    }
}
