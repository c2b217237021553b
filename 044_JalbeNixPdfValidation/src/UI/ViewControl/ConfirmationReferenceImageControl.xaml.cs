/*
 * Maps the named elements of the reference-image markup onto the inherited ImageControl fields, so
 * the base class can show and transform displayImage in this view.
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
    /// Interaction logic for ConfirmationReferenceImageControl.xaml
    /// </summary>
    public partial class ConfirmationReferenceImageControl : ConfirmationReferenceImageControlImpl
    {
        public ConfirmationReferenceImageControl()
        {
            // This has to come before the field assignments, since the named elements exist only
            // after the markup loads.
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
        }
    }
}
