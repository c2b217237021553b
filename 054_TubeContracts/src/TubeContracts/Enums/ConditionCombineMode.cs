/*
 * Chooses AND or OR for combining conditions. Each member passes a string and the Translations
 * type to LocalizedDescription, with EnumDescriptionTypeConverter as the converter.
 */
namespace TubeContracts.Enums
{
    using System.ComponentModel;

    using TubeContracts.Converter;
    using TubeContracts.Localization;
    using TubeContracts.Resources;

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ConditionCombineMode
    {
        [LocalizedDescription("AND", typeof(Translations))]
        And,
        [LocalizedDescription("OR", typeof(Translations))]
        Or,
    }
}
