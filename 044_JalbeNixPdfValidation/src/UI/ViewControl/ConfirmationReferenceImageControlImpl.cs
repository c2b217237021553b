/*
 * An empty ImageControl subclass that serves as the base type for the reference-image view.
 */
using ImageUI.WpfControls;
using System.Windows.Controls;

namespace JalbeNix.PdfValidation.UI.ViewControl
{
    public class ConfirmationReferenceImageControlImpl : ImageControl
    {
        public ConfirmationReferenceImageControlImpl()
        {
        }
    }
}
