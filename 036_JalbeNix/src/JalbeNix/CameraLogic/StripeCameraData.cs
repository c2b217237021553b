using System;
using JalbeNix.Controller.V4.SocketHandling;

namespace JalbeNix.CameraLogic
{
	// Token: 0x020001F8 RID: 504
	internal class StripeCameraData
	{
		public int StripeID { get; set; }

		public int PreviousStripeID { get; set; }

		public IntPtr LastStripe { get; set; }

		// Token: 0x17008515 RID: 34069
		// (get) Token: 0x06002422 RID: 9250 RVA: 0x0004964E File Offset: 0x0004784E
		// (set) Token: 0x06002423 RID: 9251 RVA: 0x00049656 File Offset: 0x00047856
		public int MissedTriggerCount { get; set; }

		// Token: 0x17008516 RID: 34070
		// (get) Token: 0x06002424 RID: 9252 RVA: 0x0004965F File Offset: 0x0004785F
		// (set) Token: 0x06002425 RID: 9253 RVA: 0x00049667 File Offset: 0x00047867
		public int TopLine { get; set; }

		// Token: 0x17008517 RID: 34071
		// (get) Token: 0x06002426 RID: 9254 RVA: 0x00049670 File Offset: 0x00047870
		// (set) Token: 0x06002427 RID: 9255 RVA: 0x00049678 File Offset: 0x00047878
		public bool FirstTimeoutSinceLastStripe { get; set; }

		// Token: 0x17008518 RID: 34072
		// (get) Token: 0x06002428 RID: 9256 RVA: 0x00049681 File Offset: 0x00047881
		// (set) Token: 0x06002429 RID: 9257 RVA: 0x00049689 File Offset: 0x00047889
		public int NumberOfStripesToSkip
		{
			// The field is volatile, so a value set on one thread is seen by readers on other
			// threads without a lock.
			get
			{
				return this.numberOfStripesToSkip;
			}
			set
			{
				this.numberOfStripesToSkip = value;
			}
		}

		// Token: 0x04001431 RID: 5169
		private volatile int numberOfStripesToSkip;
	}
}
