using System.Drawing;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.SimuCam.StripeCamera
{
	/// <summary>
	/// A simple calculator, uses full width and provided height with offset
	/// </summary>
	public class SimuCamAoiCalculator : AoiCalculator
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SimuCamAoiCalculator" /> class.
		/// </summary>
		/// <param name="settings">The cameraSettings.</param>
		public SimuCamAoiCalculator(ICameraSettings settings)
			: base(settings)
		{
		}

		/// <summary>
		/// Calculates the AOI using the given settings and limits.
		/// </summary>
		/// <param name="desiredHeight">The desired height.</param>
		/// <param name="verticalOffset">The vertical offset.</param>
		/// <param name="numberOfLinesToSkip">The Number of lines to skip.</param>
		/// <returns>The calculated AOI, real width and height of the screen.</returns>
		public override Rectangle Calculate(int desiredHeight, int verticalOffset, out int numberOfLinesToSkip)
		{
			numberOfLinesToSkip = 0;
			// Integer division rounds both halves down; a desired height larger than the sensor
			// gives a negative top.
			return new Rectangle(0, settings.SensorSize.Height / 2 - desiredHeight / 2, settings.SensorSize.Width, desiredHeight);
		}
	}
}
