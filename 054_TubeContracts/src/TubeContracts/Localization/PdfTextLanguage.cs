/*
 * Lists the PDF report text languages; Default is zero, so an unset value means Default.
 */
namespace TubeContracts.Localization
{
    public enum PdfTextLanguage
    {
        Default = 0,
        Japanese = 1,
        ChineseTraditional = 2,
        ChineseSimplified = 3
    }
}
