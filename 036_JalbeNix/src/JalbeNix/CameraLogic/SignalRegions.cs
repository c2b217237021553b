/*
 * Maps camera line numbers to signal line numbers across changes of direction. Regions are kept in
 * the order added, and each new region ends the previous one at its start. Each region's mapping
 * continues from the previous region's value at start - 1, counting up for forward regions and
 * down for backward ones. Reset leaves one forward region from 0 that maps lines to themselves.
 */
using System.Collections.Generic;

namespace JalbeNix.CameraLogic
{
	internal class SignalRegions
	{
		public SignalRegions()
		{
			this.Reset();
		}

		public void Reset()
		{
			this.m_Regions.Clear();
			this.AddForward(0L);
		}

		public void AddForward(long cameraLine)
		{
			this.m_Regions.AddLast(new SignalRegions.ForwardSignalRegion(cameraLine, (this.m_Regions.Last != null) ? this.m_Regions.Last.Value : null));
		}

		/// <summary>
		/// Needs a region already present; after construction or Reset there always is one.
		/// </summary>
		public void AddBackward(long cameraLine)
		{
			LinkedList<SignalRegions.ForwardSignalRegion> regions = this.m_Regions;
			LinkedListNode<SignalRegions.ForwardSignalRegion> last = this.m_Regions.Last;
			regions.AddLast(new SignalRegions.BackwardSignalRegion(cameraLine, last.Value));
		}

		public long CalculateSignalLine(long cameraLine)
		{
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

		private LinkedList<SignalRegions.ForwardSignalRegion> m_Regions = new LinkedList<SignalRegions.ForwardSignalRegion>();

		private class ForwardSignalRegion
		{
			public ForwardSignalRegion(long start, SignalRegions.ForwardSignalRegion previousRegion)
			{
				if (previousRegion != null)
				{
					this.PreviousRegion = previousRegion;
					this.PreviousRegion.End = start;
				}
				this.Start = start;
			}

			public virtual long CalculateSignalLine(long line)
			{
				if (this.PreviousRegion == null)
				{
					return line;
				}
				return this.PreviousRegion.CalculateSignalLine(this.Start - 1L) + line - (this.Start + 1L);
			}

			public SignalRegions.ForwardSignalRegion PreviousRegion;

			public long Start;

			public long End = long.MaxValue;
		}

		private class BackwardSignalRegion : SignalRegions.ForwardSignalRegion
		{
			public BackwardSignalRegion(long start, SignalRegions.ForwardSignalRegion previousRegion) : base(start, previousRegion)
			{
			}

			public override long CalculateSignalLine(long line)
			{
				return this.PreviousRegion.CalculateSignalLine(this.Start - 1L) + (this.Start + 1L) - line;
			}
		}
	}
}
