using System.Drawing;
using JalbeNix.Vision.Data;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Settings that can be written to a device and copied between devices.
    /// </summary>
    public interface IWriteableCameraDeviceSettings
    {
        Rectangle Aoi { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [mirror up down].
        /// </summary>
        /// <value><c>true</c> if [mirror up down]; otherwise, <c>false</c>.</value>
        bool MirrorUpDown { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [mirror left right].
        /// </summary>
        /// <value><c>true</c> if [mirror left right]; otherwise, <c>false</c>.</value>
        bool MirrorLeftRight { get; set; }

        /// <summary>
        /// Gets or sets the exposure time.
        /// </summary>
        /// <value>The exposure time.</value>
        System.TimeSpan ExposureTime { get; set; }

        IBlackLevelSettings BlackLevelSettings { get; }

        IGainSettings GainSettings { get; }

        bool ExternalTriggerIsEnabled { get; set; }

        HardwareDefinitionEntry ShutterMode { get; set; }


        ColorSaturationUVParameter ColorSaturationUVChannelBased { get; set; }
        double ColorSaturationByMatrixCalculation { get; set; }

        ///<summary>
        /// Gets or sets the frame rate.
        ///</summary>
        ///<returns>
        ///a double value which defines the frames per second which will be calculate
        ///</returns>
        double FrameRate
        {
            get;
            set;
        }

        HardwareDefinitionEntry BayerDefinition { get; set; }

        /// <summary>
        /// If True -> images were mirrored by camera firmware
        /// else -> Slave systems should mirror the images
        /// </summary>
        bool ApplyMirroringOnCamera { get; set; }

        /// <summary>
        /// A gain applied digitally, separate from GainSettings.
        /// </summary>
        double DigitalGain { get; set; }

        HardwareDefinitionEntry ColorProcessingMode { get; set; }
    }
}
