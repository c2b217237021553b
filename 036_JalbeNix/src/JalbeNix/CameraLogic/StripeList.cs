/*
 * Keeps StripeInfo ranges in the order added under one lock, so stripes can be added on one thread
 * and queried on another. Both lookups assume entries arrive sorted by position and stop at the
 * first entry past the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TubeContracts.Hardware;

namespace JalbeNix.CameraLogic
{
	internal class StripeList
	{
		public void Reset()
		{
			lock (this.m_Lock)
			{
				this.m_Stripes.Clear();
			}
		}

		/// <summary>
		/// Also prunes: every leading entry ending at or before start is removed, so a later call
		/// with a smaller start no longer sees it.
		/// </summary>
		public StripeInfo[] GetStripeInfos(long start, long length)
		{
			long stop = start + length;
			object @lock = this.m_Lock;
			StripeInfo[] array;
			lock (@lock)
			{
				while (this.m_Stripes.First != null && this.m_Stripes.First.Value.Stop <= start)
				{
					this.m_Stripes.RemoveFirst();
				}
				if (this.m_Stripes.First == null)
				{
					array = Array.Empty<StripeInfo>();
				}
				else
				{
					// ToArray runs the lazy iterator inside the lock. Only leading entries ending
					// at or before stop are returned, so one entry ending later hides any entries
					// after it.
					array = this.GetStripesUntil(stop).ToArray<StripeInfo>();
				}
			}
			return array;
		}

		private IEnumerable<StripeInfo> GetStripesUntil(long stop)
		{
			for (LinkedListNode<StripeInfo> node = this.m_Stripes.First; node != null && node.Value.Stop <= stop; node = node.Next)
			{
				yield return node.Value;
			}
		}

		/// <summary>
		/// Tests for overlap with Start &lt; end and Stop &gt; start, matching any listed type.
		/// With no types it returns false, and it removes nothing.
		/// </summary>
		public bool HasStripeInfo(long start, long length, params StripeInfoType[] info)
		{
			long end = start + length;
			object @lock = this.m_Lock;
			bool result;
			lock (@lock)
			{
				for (LinkedListNode<StripeInfo> linkedListNode = this.m_Stripes.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
				{
					StripeInfo stripeInfo = linkedListNode.Value;
					if (stripeInfo.Start >= end)
					{
						break;
					}
					if (stripeInfo.Stop > start && info.Any((StripeInfoType x) => x == stripeInfo.InfoType))
					{
						return true;
					}
				}
				result = false;
			}
			return result;
		}

		public void AddStripeInfo(StripeInfo stripeInfo)
		{
			lock (this.m_Lock)
			{
				this.m_Stripes.AddLast(stripeInfo);
			}
		}

		private LinkedList<StripeInfo> m_Stripes = new LinkedList<StripeInfo>();

		private object m_Lock = new object();
	}
}
