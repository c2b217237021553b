using JalbeNix.Vision.Data;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Hardware option tables that each device offers.
    /// </summary>
    public interface IDeviceDefinitions
    {
        #region Properties

        /// <summary>
        /// Gets the bayer definitions.
        /// </summary>
        /// <value>The bayer definitions.</value>
        HardwareDefinitions BayerDefinitions {get;}

        /// <summary>
        /// Gets the shutter mode definitions.
        /// </summary>
        /// <value>The shutter mode definitions.</value>
        HardwareDefinitions ShutterModeDefinitions { get; }

        /// <summary>
        /// Colour processing modes, in the same form as the bayer and shutter tables.
        /// </summary>
        HardwareDefinitions ColorProcessingDefinitions { get; }

        #endregion
    }
}
