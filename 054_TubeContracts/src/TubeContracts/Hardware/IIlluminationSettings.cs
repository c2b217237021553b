/*
 * Read-only flash settings for the four lights named in LightType, each with an enabled flag, a
 * flash delay and a flash duration, plus one exposure time offset shared by all of them.
 */
using System;

namespace TubeContracts.Hardware
{
    public interface IIlluminationSettings
    {
        bool FrontLightEnabled { get; }
        TimeSpan FrontLightFlashDelay { get; }
        TimeSpan FrontLightFlashDuration { get; }
        bool UVLightEnabled { get; }
        TimeSpan UVLightFlashDelay { get; }
        TimeSpan UVLightFlashDuration { get; }
        bool BackLight1Enabled { get; }
        TimeSpan BackLight1FlashDelay { get; }
        TimeSpan BackLight1FlashDuration { get; }
        bool BackLight2Enabled { get; }
        TimeSpan BackLight2FlashDelay { get; }
        TimeSpan BackLight2FlashDuration { get; }
        TimeSpan ExposureTimeOffset { get; }
    }
}
