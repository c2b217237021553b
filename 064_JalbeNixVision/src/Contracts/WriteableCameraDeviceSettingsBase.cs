using System.Drawing;
using System;

using JalbeNix.Vision.Data;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// This base class describes a camera settings that can be written to the camera.
    /// Derived camera implementations could be read/write only.
    /// </summary>
    public abstract class WriteableCameraDeviceSettingsBase : IWriteableCameraDeviceSettings
    {

        /// <summary>
        /// Area of interest on the sensor in pixels.
        /// </summary>
        public abstract Rectangle Aoi { get; set; }

        public abstract bool MirrorUpDown { get; set; }

        public abstract bool MirrorLeftRight { get; set; }

        public abstract TimeSpan ExposureTime { get; set; }

        public abstract IBlackLevelSettings BlackLevelSettings { get;  }

        public abstract IGainSettings GainSettings { get; }

        public abstract bool ExternalTriggerIsEnabled { get; set; }

        // shutter mode as we read it from the xml, this may be not supported by all vendors and cameras
        public abstract HardwareDefinitionEntry ShutterMode { get; set; }

        /// <summary>
        /// This value does not need to be translated. Read any value known in xml.
        /// </summary>
        public abstract int ShutterModeIndex { get;  }

        /// <summary>
        /// If the camera supports channel based U,V processing (like FLIR/Blackfly) then this value must be set.
        /// </summary>
        public abstract ColorSaturationUVParameter ColorSaturationUVChannelBased { get; set; }

        /// <summary>
        /// If tthe camera does not support the channel based U,V processing (like DFK33GX265, or FLIR Grasshopper3),
        /// then user must set Color Saturation Coefficient. 
        /// Create the color correction matrix and adapt it according to user definitions.
        /// </summary>
        public abstract Double ColorSaturationByMatrixCalculation { get; set; }
        /// <summary>
        /// Frames per second.
        /// </summary>
        public abstract Double FrameRate { get; set; }

        public abstract HardwareDefinitionEntry BayerDefinition { get; set; }
        /// <summary>
        /// When false, mirroring is presumably done outside the camera; MirrorUpDown and
        /// MirrorLeftRight still hold the requested state.
        /// </summary>
        public abstract bool ApplyMirroringOnCamera { get; set; }
        /// <summary>
        /// Applied in addition to GainSettings.
        /// </summary>
        public abstract double DigitalGain { get; set; }
        public abstract HardwareDefinitionEntry ColorProcessingMode { get; set; }
    }
}
