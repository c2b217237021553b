using Brilato.Core.ImageProcessing;
using JalbeNix.Vision.Contracts;
using System;
using System.Drawing.Imaging;

namespace JalbeNix.SimuCam.StripeCamera
{
	/// <summary>
	/// Implements a stripe of the camera.
	/// </summary>
	internal class CameraStripe : ICameraStripe, ISimpleCameraStripe
	{
		/// <summary>
		/// Locks the image at once so Data points at live pixels until Unlock is called.
		/// </summary>
		public CameraStripe(Image image, int id)
		{
			ID = id;
			// Wall-clock ticks since year one, not a monotonic timer, so system clock changes
			// shift it.
			TimeStamp = TimeSpan.FromTicks(DateTime.Now.Ticks);
			m_image = image;
			m_bitmapData = m_image.Lock();
			Data = m_bitmapData.Scan0;
		}

		public TimeSpan TimeStamp { get; private set; }
		public int ID { get; private set; }

		

		/// <summary>
		/// Gets the scan result
		/// </summary>
		/// <value>The data.</value>
		public IntPtr Data { get; private set; }

		public long FrameID { get; set; }

		public int MissedFrames
		{
			get { return 0; }
		}
		#region Public Methods
		
		/// <summary>
		/// Saves the data to a bitmap file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void ToBitmap(string fileName)
		{
			if (m_image != null)
			{
				m_image.Save(fileName);
			}
		}

		#endregion

		/// <summary>
		/// Must be called exactly once per stripe to release the lock taken in the constructor; the
		/// reason is ignored.
		/// </summary>
		public void Unlock(string reason)
		{
			m_image.Unlock(m_bitmapData);
		}

		private Image m_image;
		private BitmapData m_bitmapData;
	}
}
