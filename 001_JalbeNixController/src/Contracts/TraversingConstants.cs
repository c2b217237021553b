/*
 * The 13 data bits give a largest encodable pulse count of (1 << 13) − 1 = 8191.
 */
namespace JalbeNix.Controller.Contracts
{
	public class TraversingConstants
	{
		public const int IOExpanderOfCamera4NumberOfDataBits = 13;
		public const int MaxHardwareEncoderImpulsesFullResolutionMode = (1 << IOExpanderOfCamera4NumberOfDataBits) - 1;
	}
}
