/*
 * Process-wide device definitions for the simulated camera. Instance creates the single object on
 * first read, and the Bayer, shutter-mode and color-processing tables start empty and can be
 * replaced through their setters.
 */
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;

namespace JalbeNix.SimuCam.StripeCamera
{
	public class Definitions : IDeviceDefinitions
	{
		private Definitions()
		{
		}

		public static Definitions Instance
		{
			get { return instance ?? (instance = new Definitions()); }
		}

		public HardwareDefinitions BayerDefinitions { get; set; } = new HardwareDefinitions();

		public HardwareDefinitions ShutterModeDefinitions { get; set; } = new HardwareDefinitions();

		public HardwareDefinitions ColorProcessingDefinitions { get; set; } = new HardwareDefinitions();

		#region Fields

		private static Definitions instance;
		#endregion
	}
}
