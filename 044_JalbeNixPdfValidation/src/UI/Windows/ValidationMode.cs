/*
 * Four window modes, numbered 0 to 3: Validation, Review, Calibration and Mask.
 */
namespace JalbeNix.PdfValidation.UI.Windows
{
    public enum ValidationMode
    {
        Validation,
        Review,
        Calibration,
        Mask
    }
}
