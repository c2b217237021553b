/*
 * Presents an I2C endpoint bound to one camera and one device address, as made by
 * Camera.CreateI2cObject. Write passes the bytes to a DelayedWriter built around DirectWrite, so
 * the actual write runs when that writer calls back. SyncObject gives callers a per-instance lock.
 */
using JalbeNix.Controller.Contracts;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision;

namespace JalbeNix.IDS.Ueye
{
	public class I2C : II2C, II2CWriter
	{
		public IAcquisitionDevice Camera { get; private set; }
		private readonly byte deviceAddress;

		private readonly DelayedWriter m_DelayedWriter;

		private uEye.Camera NativeCamera
		{
			// The as-cast yields null for any device that isn't this library's Camera, and the
			// property access then throws NullReferenceException.
			get { return (Camera as Camera).NativeCameraObject; }
		}

		public int MaxPackageLen
		{
			get { return 32; }
		}

		/// <summary>
		/// One lock object per instance, for callers that serialize their access.
		/// </summary>
		public object SyncObject { get; } = new object();

		public I2C(IAcquisitionDevice camera, byte deviceAddress)
		{
			this.Camera = camera;
			this.deviceAddress = deviceAddress;

			m_DelayedWriter = new DelayedWriter(DirectWrite);
		}

		public void Reset()
		{
			//No Reset implemented right now, because camera are not able to use i2c
			return;
		}

		public void Write(byte[] data)
		{
			m_DelayedWriter.Write(data);
		}

		private void DirectWrite(byte[] data)
		{
        }

        public void ConfigureGPIOForI2C()
        {
			//only necessary for clib implementation
        }

		public bool Read(byte[] request, out byte[] response)
		{
			response = null;
			return false;
		}

		public bool Read(out byte[] response, int len = 2)
		{
			response = null;
			return false;
		}
	}
}
