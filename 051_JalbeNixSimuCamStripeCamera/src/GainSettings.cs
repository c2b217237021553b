/*
 * Gain stub: every gain reads as zero and boost as false, and all writes are discarded.
 */
using JalbeNix.Vision.Contracts;

namespace JalbeNix.SimuCam.StripeCamera
{
	internal class GainSettings : IGainSettings
	{
		public int MasterGain
		{
			get { return 0; }
			set { }
		}

		public bool BoostEnabled
		{
			get { return false; }
			set { }
		}

		public int RedGain
		{
			get { return 0; }
			set { }
		}

		public int GreenGain
		{
			get { return 0; }
			set { }
		}

		public int BlueGain
		{
			get { return 0; }
			set { }
		}
	}
}
