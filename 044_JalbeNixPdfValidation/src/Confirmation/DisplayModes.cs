/*
 * Three display modes; default numbering makes PDF 0, Reference 1 and Fading 2.
 */
namespace JalbeNix.PdfValidation.Confirmation
{
    public enum DisplayModes
    {
        PDF,
        Reference,
        Fading,
    }
}
