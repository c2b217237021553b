using System;
using JalbeNix.Vision.Contracts;
using JalbeNix.Controller.Contracts;

namespace JalbeNix.SimuCam.StripeCamera
{
	/// <summary>
	/// No-op bus: reads always fail with null responses, writes are dropped.
	/// </summary>
	internal class I2C : II2C, II2CWriter
	{
		#region II2C Members
		
		public object SyncObject { get; } = new object();

		/// <summary>
		/// Gets the maximum length of the package.
		/// </summary>
		/// <value>The maximum length of the package.</value>
		public int MaxPackageLen
		{
			// Reported limit only; no transfer is ever done.
			get { return 32; }
		}

		public IAcquisitionDevice Camera
		{
			get { throw new NotImplementedException(); }
		}

		public void ConfigureGPIOForI2C()
		{
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// Reads the specified request.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="response">The response.</param>
		public bool Read(byte[] request, out byte[] response)
		{
			response = null;
			return false;
		}

		/// <summary>
		/// Reads the specified response.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <param name="len">The len.</param>
		public bool Read(out byte[] response, int len = 2)
		{
			response = null;
			return false;
		}

		/// <summary>
		/// Writes the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		public void Write(byte[] data)
		{
		}
		#endregion
	}
}
