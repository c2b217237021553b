/*
 * Keeps one label's inspection outcome: a defect size for each of up to four images, and a bitmask
 * of the images that were flagged. Callers Reset it, then call SetInspectionResult, then query
 * counts or masks. Queries compare each stored size against a filter by the enum's underlying
 * value and look only at the first imageCount images.
 */
using System.Runtime.CompilerServices;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.RollCounter.Objects
{
	internal class Label
	{
		private LaneDefectSize[] m_Images = new LaneDefectSize[4];

		internal uint ImageDefectMask { get; private set; }

		internal LaneDefectSize[] Images => m_Images;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal bool IsDefective(LaneDefectSize filter, int imageCount)
		{
			// A None filter looks only at the flagged-image mask and ignores the stored sizes.
			if (filter == LaneDefectSize.None)
			{
				return ImageDefectMask != 0;
			}
			for (int i = 0; i < imageCount; i++)
			{
				if (m_Images[i] >= filter)
				{
					return true;
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal int GetDefectiveImageCount(LaneDefectSize filter, int imageCount)
		{
			int count = 0;
			for (int i = 0; i < imageCount; i++)
			{
				if (m_Images[i] >= filter)
				{
					count++;
				}
			}
			return count;
		}

		public int GetDefectiveImageCountOfSize(LaneDefectSize size, int imageCount)
		{
			int count = 0;
			for (int i = 0; i < imageCount; i++)
			{
				if (m_Images[i] == size)
				{
					count++;
				}
			}
			return count;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void SetInspectionResult(LaneDefectSize size, int imageCount, uint imageMask)
		{
			ImageDefectMask = imageMask;
			for (int i = 0; i < imageCount; i++)
			{
				// Only flagged images receive the size and the others keep their old value, so
				// call Reset first. Mask 0b0101 with four images writes images 0 and 2.
				if ((imageMask & (1 << i)) > 0)
				{
					m_Images[i] = size;
				}
			}
		}

		internal void Set(Label other)
		{
			ImageDefectMask = other.ImageDefectMask;
			// Copies all four slots whatever the image count, so stale sizes beyond imageCount
			// come along too.
			for (int i = 0; i < m_Images.Length; i++)
			{
				m_Images[i] = other.m_Images[i];
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal uint GetDefectMask(LaneDefectSize filter, int imageCount)
		{
			uint mask = 0;
			for (int i = 0; i < imageCount; i++)
			{
				if (m_Images[i] >= filter)
				{
					// If images 1 and 3 meet the filter, the mask is 0b1010, which is 10.
					mask |= (uint)(1 << i);
				}
			}
			return mask;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void Reset()
		{
			ImageDefectMask = 0U;
			for (int i = 0; i < m_Images.Length; i++)
			{
				m_Images[i] = LaneDefectSize.None;
			}
		}
	}
}
