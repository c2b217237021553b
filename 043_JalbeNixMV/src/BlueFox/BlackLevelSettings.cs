/*
 * Exposes the camera's black level offset through its analog controls and reports auto black level
 * as unavailable. Every read, write and range query first writes "DigitalAll" to the black level
 * selector, so the value or limits that follow belong to that channel. Writes are clamped to the
 * device's current limits before reaching the camera, and the offset is then also stored in the
 * camera's proxy settings.
 */
using mv.impact.acquire;
using NLog;
using JalbeNix.Vision.Contracts;
using System;

namespace JalbeNix.MV.BlueFox
{
    internal class BlackLevelSettings : IBlackLevelSettings
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private const string blackLevelAutoOff = "Off";
        private const string blackLevelAutoOn = "Continuous";
        private readonly Camera camera;

        public BlackLevelSettings(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Reading always yields false, and any assignment, true or false, throws
        /// NotSupportedException naming the camera model.
        /// </summary>
        public bool AutoModeEnabled { get { return false; } set { throw new NotSupportedException($"Auto black level is not supported by this '{camera.Model}' cameras!"); } }

        public double Offset
        {
            get
            {
                camera.AnalogControl.blackLevelSelector.writeS("DigitalAll");
                return camera.AnalogControl.blackLevel.read();
            }
            set
            {
                (double minValue, double maxValue) valueRange = GetValueRange();
                var min = valueRange.minValue;
                // Clamps into the device range; with limits 0 to 100, a value of 150 becomes 100
                // and -5 becomes 0.
                double newValue = Math.Min(valueRange.maxValue, Math.Max(min, value));
                camera.AnalogControl.blackLevelSelector.writeS("DigitalAll");
                camera.AnalogControl.blackLevel.write(newValue);
                camera.ProxySettings.BlackLevelSettings.Offset = value;
            }
        }

        protected bool AutoModeEnabledSupported { get { return false; } }

        private (double minValue, double maxValue) GetValueRange()
        {
            camera.AnalogControl.blackLevelSelector.writeS("DigitalAll");
            // The limits are read after the selector write, so they describe the "DigitalAll"
            // channel.
            double _max = camera.AnalogControl.blackLevel.maxValue;
            double _min = camera.AnalogControl.blackLevel.minValue;
            return (
                    _min,
                    _max
            );
        }
    }
}
