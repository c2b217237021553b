/*
 * Lane defect sizes with Translations keys; TypeDescriptor hands conversions to
 * EnumDescriptionTypeConverter.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Enums
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum LaneDefectSize
    {
        /// <summary>
        /// None reuses the generic DEACTIVATED key, which OnOff.Off also uses, so both show the
        /// same text.
        /// </summary>
        [LocalizedDescription("DEACTIVATED", typeof(Translations))]
        None,

        [LocalizedDescription("LANEDEFECTSIZE_SMALL", typeof(Translations))]
        Small,

        [LocalizedDescription("LANEDEFECTSIZE_MEDIUM", typeof(Translations))]
        Medium,

        [LocalizedDescription("LANEDEFECTSIZE_LARGE", typeof(Translations))]
        Large
    }
}
