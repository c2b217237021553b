/*
 * Picks the enabled flag and the flash duration for one light type from an illumination settings
 * object, so callers can handle the four lights through one switch instead of reading four
 * separate property pairs.
 */
using System;

namespace TubeContracts.Hardware
{
    public static class IIlluminationSettingsExtensions
    {
        public static (bool, TimeSpan) GetSettings(this IIlluminationSettings me, LightType type)
        {
            switch (type)
            {
                case LightType.FrontLight:
                    return (me.FrontLightEnabled, me.FrontLightFlashDuration);
                case LightType.UVLight:
                    return (me.UVLightEnabled, me.UVLightFlashDuration);
                case LightType.BackLight1:
                    return (me.BackLight1Enabled, me.BackLight1FlashDuration);
                case LightType.BackLight2:
                    return (me.BackLight2Enabled, me.BackLight2FlashDuration);
                default:
                    // A LightType outside the four handled ones throws ArgumentException instead
                    // of returning a default pair.
                    throw new ArgumentException("Unknown LightType");
            }
        }
    }
}
