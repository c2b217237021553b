/*
 * Holds per-camera stripe bookkeeping as plain properties. Only NumberOfStripesToSkip has a
 * volatile backing field, so its reads and writes across threads are not cached.
 */
using System;
using JalbeNix.Controller.V4.SocketHandling;

namespace JalbeNix.CameraLogic
{
	internal class StripeCameraData
	{
		public int StripeID { get; set; }

		public int PreviousStripeID { get; set; }

		public IntPtr LastStripe { get; set; }

		public int MissedTriggerCount { get; set; }

		public int TopLine { get; set; }

		public bool FirstTimeoutSinceLastStripe { get; set; }

		public int NumberOfStripesToSkip
		{
			get
			{
				return this.numberOfStripesToSkip;
			}
			set
			{
				this.numberOfStripesToSkip = value;
			}
		}

		private volatile int numberOfStripesToSkip;
	}
}
