/*
 * Acquisition statistics with fixed values: every rate, temperature, threshold, fill state and
 * count reads as zero, and the overload handler reads as inactive. Camera.Statistics returns a new
 * instance on each read.
 */
using JalbeNix.Vision.Contracts;

namespace JalbeNix.SimuCam.StripeCamera
{
	public class Statistics : IAcquisitionStatistics
	{
		public double FramesPerSecond
		{
			get { return 0; }
		}
		public double SensorTemperature
		{
			get { return 0; }
		}
		public double BoardTemperature
		{
			get { return 0; }
		}
		public bool OverloadHandlerActive
		{
			get { return false; }
		}
		public double OverloadHandlerThreshold
		{
			get { return 0; }
		}
		public double OverloadHandlerCameraBufferFillState
		{
			get { return 0; }
		}
		public long FrameCount
		{
			get { return 0; }
		}
	}
}
