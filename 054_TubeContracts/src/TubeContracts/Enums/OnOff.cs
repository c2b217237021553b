/*
 * On and Off carry the ACTIVATED and DEACTIVATED Translations keys; On is 0, so default(OnOff) is
 * On.
 */
using System.ComponentModel;
using TubeContracts.Converter;
using TubeContracts.Localization;
using TubeContracts.Resources;

namespace TubeContracts.Enums
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum OnOff
    {
        [LocalizedDescription("ACTIVATED", typeof(Translations))]
        On,

        [LocalizedDescription("DEACTIVATED", typeof(Translations))]
        Off
    }
}
