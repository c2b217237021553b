/*
 * Turns per-light illumination settings into a record for one device and into combined camera
 * timing values. FromSettings picks the enabled flag, flash duration and flash delay of one light
 * and copies the shared exposure offset. GetIlluminationTimings builds such a record for every
 * IlluminationDevice value and combines them. The exposure time covers the longest enabled flash
 * plus the offset, never below the system minimum. The flash duration equals that exposure time,
 * and the flash delay is the largest delay found.
 */
using TubeContracts.Hardware;
using TubeContracts.Enums;
using System;
using JalbeNix.Controller.Timing;

namespace JalbeNix.CameraLogic.Illumination
{
	
	internal class IlluminationDeviceInfo
	{
		public bool DeviceEnabled { get; set; }
		public TimeSpan FlashDelay { get; set; }
		public TimeSpan FlashDuration { get; set; }
		public TimeSpan ExposureTimeOffset { get; set; }

        /// <summary>
        /// Any value not matched above, FrontLight included, gets the front light's settings.
        /// </summary>
        public static IlluminationDeviceInfo FromSettings(IIlluminationSettings settings, IlluminationDevice device)
        {
            switch (device)
            {
                case IlluminationDevice.UVLight:
                    return new IlluminationDeviceInfo
                    {
                        DeviceEnabled = settings.UVLightEnabled,
                        FlashDuration = settings.UVLightFlashDuration,
                        FlashDelay = settings.UVLightFlashDelay,
                        ExposureTimeOffset = settings.ExposureTimeOffset
                    };
                case IlluminationDevice.BackLight1:
                    return new IlluminationDeviceInfo
                    {
                        DeviceEnabled = settings.BackLight1Enabled,
                        FlashDuration = settings.BackLight1FlashDuration,
                        FlashDelay = settings.BackLight1FlashDelay,
                        ExposureTimeOffset = settings.ExposureTimeOffset
                    };
                case IlluminationDevice.BackLight2:
                    return new IlluminationDeviceInfo
                    {
                        DeviceEnabled = settings.BackLight2Enabled,
                        FlashDuration = settings.BackLight2FlashDuration,
                        FlashDelay = settings.BackLight2FlashDelay,
                        ExposureTimeOffset = settings.ExposureTimeOffset
                    };
                case IlluminationDevice.FrontLight:
                default:
                    return new IlluminationDeviceInfo
                    {
                        DeviceEnabled = settings.FrontLightEnabled,
                        FlashDuration = settings.FrontLightFlashDuration,
                        FlashDelay = settings.FrontLightFlashDelay,
                        ExposureTimeOffset = settings.ExposureTimeOffset
                    };
            }
        }
    }

    static class IlluminationSettings
    {
        public static IlluminationDeviceInfo GetIlluminationInfo(
            this IIlluminationSettings settings, IlluminationDevice device)
        {
            return IlluminationDeviceInfo.FromSettings(settings, device);
        }

        public static IlluminationTimings GetIlluminationTimings(this IIlluminationSettings settings)
        {
            // Devices are visited as the integers 0 to count-1, so each member is covered only if
            // the enum is numbered consecutively from zero.
            int countDevices = Enum.GetValues(typeof(IlluminationDevice)).Length;

            var timings = new IlluminationTimings
            {
                FlashDelayInMicrons = int.MinValue
            };

            var minimumExposureTimeInMicrons = AuxiliaryFunctions.nqConst.MinimumExposureTime.ToMicrons();
            
            for (int i = 0; i < countDevices; ++i)
            {
                var device = (IlluminationDevice)(i);
                var info = IlluminationDeviceInfo.FromSettings(settings, device);
                if (info.DeviceEnabled)
                {
                    // Each enabled device needs ceiling(flash duration in µs) plus the exposure
                    // offset. For example, 100.4 µs with a 20 µs offset needs 121 µs, and the
                    // largest need across enabled devices is kept.
                    timings.ExposureTimeInMicrons = Math.Max(
                        timings.ExposureTimeInMicrons,
                        (uint)((int)Math.Ceiling(info.FlashDuration.ToMicrons()) +
                               info.ExposureTimeOffset.ToMicrons()));
                }
                // The clamp runs on every pass, so the result is at least the minimum even when no
                // device is enabled. For example, with a 50 µs minimum and all lights off, the
                // exposure is 50.
                timings.ExposureTimeInMicrons = Math.Max((uint)minimumExposureTimeInMicrons, timings.ExposureTimeInMicrons);
                timings.FlashDurationInMicrons = timings.ExposureTimeInMicrons;

                // This is taken over all devices, whether enabled or not. A disabled light with a
                // 300 µs delay still raises the result to 300.
                timings.FlashDelayInMicrons = Math.Max(timings.FlashDelayInMicrons, (int)info.FlashDelay.ToMicrons());
            }

            return timings;
        }
    }

    struct IlluminationTimings
    {
        public uint ExposureTimeInMicrons { get; set; }
        public uint FlashDurationInMicrons { get; set; }
        public int FlashDelayInMicrons { get; set; }
    }
}
