/*
 * Interface languages with plain, non-localized Description texts; the TypeConverter attribute
 * routes conversions of these values through EnumDescriptionTypeConverter.
 */
using System.ComponentModel;
using TubeContracts.Converter;

namespace TubeContracts.Enums
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum Language
    {
        [Description("German")]
        nqGerman,

        [Description("English")]
        nqEnglish,

        [Description("French")]
        nqFrench,

        [Description("Italian")]
        nqItalian,

        [Description("Spanish")]
        nqSpanish,

        [Description("Chinese")]
        nqChinese,

        [Description("Japanese")]
        nqJapanese,

        /// <summary>
        /// The member name says Netherland while its description says Dutch; code that compares or
        /// stores values uses the member name, not the text.
        /// </summary>
        [Description("Dutch")]
        nqNetherland,

        [Description("Bulgarian")]
        nqBulgarian,

        [Description("Russian")]
        nqRussian,

        [Description("Polish")]
        nqPolish,

        [Description("Korean")]
        nqKorean,

        [Description("Danish")]
        nqDanish,

        [Description("Finnish")]
        nqFinnish,

        [Description("Portuguese")]
        nqPortuguese,

        /// <summary>
        /// Last of sixteen members with implicit value 15; languages appended after it leave
        /// existing values unchanged.
        /// </summary>
        [Description("Czech")]
        nqCzech
    }
}
