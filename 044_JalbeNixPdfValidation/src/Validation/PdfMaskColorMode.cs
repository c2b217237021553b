using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;

namespace JalbeNix.PdfValidation.Validation
{
    /// <summary>
    /// Defines if and how the mask is colored
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PdfMaskColorMode
    {
        /// <summary>Display modified areas in the color they had. </summary>
        [LocalizedDescription("MASK_COLOR_MODE_COLORED", typeof(Resources.Translations))]
        Colored,

        /// <summary>Display in binary mode using configured colors </summary>
        [LocalizedDescription("MASK_COLOR_MODE_BINARY", typeof(Resources.Translations))]
        Binary,

        /// <summary>Display in binary mode using inverted colors (defaults)</summary>
        [LocalizedDescription("MASK_COLOR_MODE_BINARYINVERTED", typeof(Resources.Translations))]
        BinaryInvert
    }
}
