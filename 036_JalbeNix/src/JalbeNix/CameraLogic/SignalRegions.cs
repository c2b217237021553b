using System.Collections.Generic;

namespace JalbeNix.CameraLogic
{
	// Token: 0x020001F5 RID: 501
	internal class SignalRegions
	{
		// Token: 0x060023F6 RID: 9206 RVA: 0x000493AD File Offset: 0x000475AD
		public SignalRegions()
		{
			this.Reset();
		}

		// Token: 0x060023F7 RID: 9207 RVA: 0x000493BB File Offset: 0x000475BB
		public void Reset()
		{
			// After a reset there is always one forward region starting at line 0, so AddBackward
			// always has a Last node.
			this.m_Regions.Clear();
			this.AddForward(0L);
		}

		// Token: 0x060023F8 RID: 9208 RVA: 0x000493D0 File Offset: 0x000475D0
		public void AddForward(long cameraLine)
		{
			// Adding a region sets the End of the previous one to this start, so the regions stay
			// contiguous and only the newest stays open-ended.
			this.m_Regions.AddLast(new SignalRegions.ForwardSignalRegion(cameraLine, (this.m_Regions.Last != null) ? this.m_Regions.Last.Value : null));
		}

		// Token: 0x060023F9 RID: 9209 RVA: 0x00049418 File Offset: 0x00047618
		public void AddBackward(long cameraLine)
		{
			LinkedList<SignalRegions.ForwardSignalRegion> regions = this.m_Regions;
			LinkedListNode<SignalRegions.ForwardSignalRegion> last = this.m_Regions.Last;
			regions.AddLast(new SignalRegions.BackwardSignalRegion(cameraLine, last.Value));
		}

		// Token: 0x060023FA RID: 9210 RVA: 0x00049454 File Offset: 0x00047654
		public long CalculateSignalLine(long cameraLine)
		{
			// Searches newest first; a line before every region start is returned unchanged.
			for (LinkedListNode<SignalRegions.ForwardSignalRegion> linkedListNode = this.m_Regions.Last; linkedListNode != null; linkedListNode = linkedListNode.Previous)
			{
				SignalRegions.ForwardSignalRegion value = linkedListNode.Value;
				if (value.Start <= cameraLine && cameraLine < value.End)
				{
					return value.CalculateSignalLine(cameraLine);
				}
			}
			return cameraLine;
		}

		// Token: 0x040013DF RID: 5087
		private LinkedList<SignalRegions.ForwardSignalRegion> m_Regions = new LinkedList<SignalRegions.ForwardSignalRegion>();

		// Token: 0x020001F6 RID: 502
		private class ForwardSignalRegion
		{
			// Token: 0x060023FB RID: 9211 RVA: 0x000494BB File Offset: 0x000476BB
			public ForwardSignalRegion(long start, SignalRegions.ForwardSignalRegion previousRegion)
			{
				if (previousRegion != null)
				{
					this.PreviousRegion = previousRegion;
					this.PreviousRegion.End = start;
				}
				this.Start = start;
			}

			// Token: 0x060023FC RID: 9212 RVA: 0x000494E4 File Offset: 0x000476E4
			public virtual long CalculateSignalLine(long line)
			{
				if (this.PreviousRegion == null)
				{
					return line;
				}
				// Continues from where the previous region mapped Start-1. Example: with a first
				// region at 0 and a new one at 10, line 12 maps to 9 + 12 - 11 = 10.
				return this.PreviousRegion.CalculateSignalLine(this.Start - 1L) + line - (this.Start + 1L);
			}

			// Token: 0x040013E0 RID: 5088
			public SignalRegions.ForwardSignalRegion PreviousRegion;

			// Token: 0x040013E1 RID: 5089
			public long Start;

			// Token: 0x040013E2 RID: 5090
			public long End = long.MaxValue;
		}

		// Token: 0x020001F7 RID: 503
		private class BackwardSignalRegion : SignalRegions.ForwardSignalRegion
		{
			// Token: 0x060023FD RID: 9213 RVA: 0x00049518 File Offset: 0x00047718
			public BackwardSignalRegion(long start, SignalRegions.ForwardSignalRegion previousRegion) : base(start, previousRegion)
			{
			}

			// Token: 0x060023FE RID: 9214 RVA: 0x00049522 File Offset: 0x00047722
			public override long CalculateSignalLine(long line)
			{
				// Counts back down from the previous region's value at Start-1. Example: starting
				// at 10 after an identity region, line 12 maps to 9 + 11 - 12 = 8.
				return this.PreviousRegion.CalculateSignalLine(this.Start - 1L) + (this.Start + 1L) - line;
			}
		}
	}
}
