/*
 * Four flow directions, each tagged with a resource key in Translations for its localized
 * description.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Enums
{
    /// <summary>
    /// TypeDescriptor returns EnumDescriptionTypeConverter for this type, so string conversions of
    /// its values go through it.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum FlowDirections
    {
        [LocalizedDescription("LEFTTORIGHT", typeof(Translations))]
        LeftToRight,

        [LocalizedDescription("TOPDOWN", typeof(Translations))]
        TopDown,

        [LocalizedDescription("RIGHTTOLEFT", typeof(Translations))]
        RightToLeft,

        [LocalizedDescription("BOTTOMUP", typeof(Translations))]
        BottomUp
    };
}
