/*
 * Exposes a uEye camera's settings through the CameraSettingsBase contract by reading and writing
 * each property directly on camera.NativeCameraObject, so nothing is cached here and every get
 * queries the device again. Most accessors check the returned Status and turn anything but Success
 * into a UeyeCameraException carrying the camera's serial number. The sensor size, shutter mode,
 * saturation, Bayer and pixel format accessors ignore the status. Hardware enums become
 * HardwareDefinitionEntry objects by using the enum's integer value as an index into
 * Definitions.Instance tables. The constructor and Load both call SetImmutableParams, so the
 * expose timeout is written again after a parameter file has been loaded.
 */
using System.Drawing;

using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Settings;
using JalbeNix.Vision.Data;

using uEye;
using uEye.Types;
using uEye.Defines;

namespace JalbeNix.IDS.Ueye
{
    public partial class CameraSettings : CameraSettingsBase
    {
        /// <summary>
        /// The camera field is assigned first because the black level and gain helpers are built
        /// from the camera, and the AOI calculator receives this instance, which ApplyAoi later
        /// relies on.
        /// </summary>
        public CameraSettings(Camera camera, ref ICameraSettingsProxy proxySettings) : base(ref proxySettings)
        {
            this.camera = camera;
            this.BlackLevelSettings = new BlackLevelSettings(camera);
            this.GainSettings = new GainSettings(camera);
            AoiCalculator = new UeyeAoiCalculator(this);
            // Runs last, once the camera field is set, so the fixed timeout is in place before any
            // caller uses the settings.
            SetImmutableParams();
        }

        public override bool ExternalTriggerIsEnabled
        {
            get
            {
                Status status = camera.NativeCameraObject.Trigger.Get(out TriggerMode triggerMode);

                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get trigger status!");
                }

                // Only the exact combination Continuous plus Hi_Lo counts as enabled; Continuous
                // alone, or any other mode value, reads as false.
                return triggerMode == (TriggerMode.Continuous | TriggerMode.Hi_Lo);
            }
            set 
            {
                // Writes exactly the two values the getter compares against, so setting true or
                // false and reading it back gives the same result.
                TriggerMode triggerMode = value ? (TriggerMode.Continuous | TriggerMode.Hi_Lo) : TriggerMode.Continuous;

                Status status = camera.NativeCameraObject.Trigger.Set(triggerMode);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get trigger status!");
                }
            }
        }

        public override Size SensorSize
        {
            get 
            {
                // The status of this call is not checked, and the full MaxSize is returned
                // whatever AOI is currently set.
                camera.NativeCameraObject.Information.GetSensorInfo(out SensorInfo sensinfo);

                return new Size(sensinfo.MaxSize.Width, sensinfo.MaxSize.Height); 
            }
        }

        public override Point SensorShift
        {
            get 
            {
                // Always (0, 0).
                return default;
            }
        }

        public override string SettingsFileExtension { get { return ".ini"; } }

        public override Rectangle Aoi
        {
            get
            {
                // The SDK fills the Rectangle directly, so X and Y are the AOI's offsets on the
                // sensor and Width and Height its size.
                Status status = camera.NativeCameraObject.Size.AOI.Get(out Rectangle aoiDef);

                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get mirror up down setting!");
                }

                return aoiDef;
            }
            set
            {
                // The rectangle is split into its four components for the SDK call; ApplyAoi reads
                // the AOI back afterwards instead of trusting the written value.
                Status status = camera.NativeCameraObject.Size.AOI.Set(value.X, value.Y, value.Width, value.Height);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get mirror up down setting!");
                }
            }
        }

        public override bool MirrorUpDown
        {
            get 
            {
                Status status = camera.NativeCameraObject.RopEffect.Get(out RopEffectMode ropEffect);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get mirror up down setting!");
                }

                // Both mirror properties read the same RopEffect value, so testing just the UpDown
                // flag keeps the left-right state from affecting this result.
                return ropEffect.HasFlag(RopEffectMode.UpDown);
            }
            set 
            {
                // Passes the UpDown flag together with the requested on or off state instead of a
                // whole combined mode value.
                Status status = camera.NativeCameraObject.RopEffect.Set(RopEffectMode.UpDown, value);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set mirror up down setting!");
                }
            }
        }

        public override bool MirrorLeftRight
        {
            get 
            {
                Status status = camera.NativeCameraObject.RopEffect.Get(out RopEffectMode ropEffect);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get mirror left right setting!");
                }

                return ropEffect.HasFlag(RopEffectMode.LeftRight);
            }
            set 
            {
                // Same pattern as MirrorUpDown, with the LeftRight flag and its own on or off
                // state.
                Status status = camera.NativeCameraObject.RopEffect.Set(RopEffectMode.LeftRight, value);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set mirror left right setting!");
                }
            }
        }

        public override System.TimeSpan ExposureTime
        {
            get
            {
                Status status = camera.NativeCameraObject.Timing.Exposure.Get(out double milliseconds);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get exposure time!");
                }

                // Treats the SDK value as milliseconds and multiplies by 10,000 to get ticks.
                // For example, 2.5 gives 25,000 ticks (2.5 ms). The setter below applies
                // the inverse scaling, so a value written and read back round-trips apart from
                // truncation.
                return System.TimeSpan.FromTicks((long)(milliseconds * 10000d));
            }
            set
            {
                // The exposure is passed to the SDK in milliseconds. This is the inverse of the
                // getter's scaling.
                Status status = camera.NativeCameraObject.Timing.Exposure.Set(value.TotalMilliseconds);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set exposure time!");
                }
            }
        }

        public override double FrameRate
        {
            get
            {
                Status status = camera.NativeCameraObject.Timing.Framerate.Get(out double fps);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to get frame rate!");
                }

                return fps;
            }
            set
            {
                // The value goes to the SDK unchanged, with no range check here; an SDK refusal
                // surfaces as the exception below.
                Status status = camera.NativeCameraObject.Timing.Framerate.Set(value);
                if (status != Status.Success)
                {
                    throw new UeyeCameraException(status, camera.SerialNumber, "Failed to set frame rate!");
                }
            }
        }

        public override HardwareDefinitionEntry ShutterMode
        { 
            get 
            { 
                camera.NativeCameraObject.Device.Feature.ShutterMode.Get(out Shuttermode shutterMode);

                // The status is ignored, and the shutter mode's integer value is used as an index,
                // so ShutterModeDefinitions.Elements must have an entry at every index the camera
                // can report or this throws an out-of-range exception.
                return Definitions.Instance.ShutterModeDefinitions.Elements[(int)shutterMode];
            }
            set
            {
                // Casts HardwareConstant back to the enum, which undoes the getter's lookup only
                // when each entry's constant matches its index in the table.
                camera.NativeCameraObject.Device.Feature.ShutterMode.Set((Shuttermode)value.HardwareConstant);
            }
        }

        public override int ShutterModeIndex
        {
            get
            {
                // Returns 0 without reading the current mode when RollingGlobal is not supported;
                // otherwise RollingGlobal gives 1 and any other mode gives 0.
                if(! this.ShutterModeSupported)
                {
                    return 0;
                }

                return this.ShutterMode.HardwareConstant == (uint)Shuttermode.RollingGlobal
                    ? 1
                    : 0;
            }
        }

        public override ColorSaturationUVParameter ColorSaturationUVChannelBased
        {
            get 
            {
                // U and V saturation come back as two separate integers, and the status is not
                // checked.
                camera.NativeCameraObject.Saturation.Get(out int sat_u, out int sat_v);

                return new ColorSaturationUVParameter(sat_u, sat_v);
            }
            set 
            {
                camera.NativeCameraObject.Saturation.Set(value.SaturationU, value.SaturationV);
            }
        }

        public override HardwareDefinitionEntry BayerDefinition
        {
            get
            {
                // The converter setting is tied to the current pixel format, so NativePixelFormat
                // is queried first on every get and set; after a pixel format change this reads a
                // different converter entry.
                camera.NativeCameraObject.Color.Converter.Get(NativePixelFormat, out ColorConvertMode convertMode);

                return Definitions.Instance.BayerDefinitions.Elements[(int)convertMode];
            }
            set
            {
                // Uses the pixel format read at the time of the call, so the conversion mode is
                // applied to whatever format the camera currently has.
                camera.NativeCameraObject.Color.Converter.Set(NativePixelFormat, (ColorConvertMode)value.HardwareConstant);
            }
        }

        public override double ColorSaturationByMatrixCalculation
        { 
            get
            {
                throw new System.NotImplementedException();
            } 
            set
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Support is tested only for the RollingGlobal mode, which is the one case
        /// ShutterModeIndex distinguishes.
        /// </summary>
        protected bool ShutterModeSupported
        {
            get
            {
                return camera.NativeCameraObject.Device.Feature.ShutterMode.IsSupported(Shuttermode.RollingGlobal);
            }
        }

        protected bool SaturationSupported
        {
            get
            {
                return camera.NativeCameraObject.Saturation.Supported;
            }
        }

        protected bool TurboModeEnabledSupported 
        {
            get 
            {
                return false; // no feature available.
            }
        }

        protected bool ColorSaturationByMatrixCalculationSupported
        {
            get
            {
                return false; // no feature available.
            }
        }

        protected ColorMode NativePixelFormat
        {
            get
            {
                // The status of the pixel format query is not checked before the value is
                // returned.
                camera.NativeCameraObject.PixelFormat.Get(out ColorMode pixelFormat);

                return pixelFormat;
            }
        }

        /// <summary>
        /// Always reports false, and the setter discards its value.
        /// </summary>
        public override bool ApplyMirroringOnCamera 
        {
            get => false;
            set { }
        }

        public override double DigitalGain { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        public override HardwareDefinitionEntry ColorProcessingMode { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }

        public override void Save()
        {
            base.Save();
        }

        public override void Save(string fileName)
        {
            // Writes the camera's current parameters to the given file through the SDK; a failure
            // throws with the file name in the message.
            Status status = camera.NativeCameraObject.Parameter.Save(fileName);

            if (status != Status.Success)
            {
                throw new UeyeCameraException(status, camera.SerialNumber, $"Failed to save camera settings '{fileName}'!");
            }
        }

        public override void Load(string fileName)
        {
            // The SDK load runs first; if it fails the exception is thrown before base.Load and
            // SetImmutableParams, so neither runs.
            Status status = camera.NativeCameraObject.Parameter.Load(fileName);
            if (status != Status.Success)
            {
                throw new UeyeCameraException(status, camera.SerialNumber, $"Failed to load camera settings '{fileName}'!");
            }

            base.Load(fileName);
            // Reapplied after loading so the expose timeout set in SetImmutableParams is in force
            // again whatever the file held.
            SetImmutableParams();
        }

        public override void ApplyAoi(int desiredHeight, int verticalOffset, out int realHeight)
        {
            // Two SDK round trips happen here: the calculated rectangle is written through the Aoi
            // setter, then the next line reads the AOI back.
            Aoi = AoiCalculator.Calculate(desiredHeight, verticalOffset, out realHeight);
            // Overwrites the calculator's realHeight with the height the camera actually reports,
            // so callers get the device's value even where it differs from the calculated one.
            realHeight = Aoi.Height;
        }

        private void SetImmutableParams()
        {
            // Sets the timeout for the Expose mode with a fixed value, called from the constructor
            // and after each Load.
            camera.NativeCameraObject.Timeout.Set(TimeoutMode.Expose, 429496729u);
        }

        public override ParameterInfo<double> GetParameterStatus(string parameterName)
        {
            throw new System.NotImplementedException();
        }
    }
}
