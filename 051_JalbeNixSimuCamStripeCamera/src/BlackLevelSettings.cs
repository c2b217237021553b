/*
 * Black level stub: auto mode always reads false, offset reads zero, and assignments are ignored.
 */
using JalbeNix.Vision.Contracts;

namespace JalbeNix.SimuCam.StripeCamera
{
	internal class BlackLevelSettings : IBlackLevelSettings
	{
		public bool AutoModeEnabled
		{
			get { return false; }
			set { }
		}

		public double Offset
		{
			get { return 0; }
			set { }
		}
	}
}
