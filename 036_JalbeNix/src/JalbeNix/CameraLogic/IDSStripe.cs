using System;
using JalbeNix.Vision.Contracts;
using TubeHardware;

namespace JalbeNix.CameraLogic
{
	// Token: 0x020001F4 RID: 500
	internal class IDSStripe : ISimpleCameraStripe
	{
		private nqEye m_Cam;

		// Token: 0x006023F1 RID: 9201 RVA: 0x0032F011 File Offset: 0x0032D211
		public IDSStripe(IntPtr data, nqEye cam)
		{
			Data = data;
			m_Cam = cam;
		}

		// Token: 0x17008476 RID: 33910
		// (get) Token: 0x006023F2 RID: 9202 RVA: 0x0032F027 File Offset: 0x0032D227
		// (set) Token: 0x006023F3 RID: 9203 RVA: 0x0032F02F File Offset: 0x0032D22F
		public IntPtr Data { get; private set; }

		// Token: 0x006023F4 RID: 9204 RVA: 0x0032F038 File Offset: 0x0032D238
		public override string ToString()
		{
			return string.Format("Stripe: {0}", Data);
		}

		// Token: 0x006023F5 RID: 9205 RVA: 0x0032F04F File Offset: 0x0032D24F
		public void Unlock(string reason)
		{
			// A zero pointer means there is no sequence buffer to release; the reason argument is
			// not used.
			if (Data != IntPtr.Zero)
			{
				// -1 is passed as the buffer id; only the memory pointer identifies the buffer.
				m_Cam.UnlockSeqBuf(-1, Data);
			}
		}
	}
}
