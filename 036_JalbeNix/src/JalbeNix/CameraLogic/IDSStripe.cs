/*
 * Wraps a locked camera sequence buffer pointer as a stripe. Unlock hands the buffer back to the
 * camera, skipping the call when the pointer is zero.
 */
using System;
using JalbeNix.Vision.Contracts;
using TubeHardware;

namespace JalbeNix.CameraLogic
{
	internal class IDSStripe : ISimpleCameraStripe
	{
		private nqEye m_Cam;

		public IDSStripe(IntPtr data, nqEye cam)
		{
			Data = data;
			m_Cam = cam;
		}

		public IntPtr Data { get; private set; }

		public override string ToString()
		{
			return string.Format("Stripe: {0}", Data);
		}

		public void Unlock(string reason)
		{
			if (Data != IntPtr.Zero)
			{
				m_Cam.UnlockSeqBuf(-1, Data);
			}
		}
	}
}
