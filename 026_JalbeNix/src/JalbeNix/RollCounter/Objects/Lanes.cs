using System;
using System.Collections.Generic;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.RollCounter.Objects
{
	/// <summary>
	/// The labels of one repeat, one per lane (indexed by lane index), each holding the results of
	/// the lane's images, plus the mask of lanes that were not inspected.
	/// </summary>
	internal class Lanes
	{
		private Label[] m_Labels = new Label[0];
		private int m_LaneCount;
		private int m_ImagesPerLane;

		internal LaneType LaneNotInspectedMask { get; private set; }

		internal int LabelCount => m_LaneCount;

		internal int ImageCountPerLane => m_ImagesPerLane;

		internal int ImageCount => m_LaneCount * m_ImagesPerLane;

		internal int NotInspectedLabelCount
		{
			get
			{
				int count = 0;
				for (int lane = 0; lane < m_LaneCount; lane++)
				{
					if (LaneNotInspectedMask.IsSet(lane))
						count++;
				}
				return count;
			}
		}

		internal int NotInspectedImageCount => NotInspectedLabelCount * m_ImagesPerLane;

		internal int NotInspectedImageCountOfLane(int lane)
		{
			return LaneNotInspectedMask.IsSet(lane) ? m_ImagesPerLane : 0;
		}

		/// <summary>
		/// Image i of a lane is defective when inspectionResults[i, lane] is not 0; it then gets the
		/// lane's size from laneDefects. Disabled lanes are not inspected and keep no results.
		/// laneDefectMask gets the lanes with a defective image, imageLineDefectDetected the images
		/// that are defective on any lane.
		/// </summary>
		internal void SetInspectionResult(LaneDefectSize[] laneDefects, int images, ref LaneType laneDefectMask, int[,] inspectionResults, ILane[] laneStates, bool[] imageLineDefectDetected)
		{
			Resize(laneStates.Length, images);

			LaneType notInspected = LaneType.None;
			LaneType defective = LaneType.None;
			Array.Clear(imageLineDefectDetected, 0, imageLineDefectDetected.Length);

			foreach (var lane in laneStates)
			{
				int index = lane.Index;
				if (!lane.Enabled)
				{
					notInspected.Set(index);
					continue;
				}

				uint imageMask = 0;
				for (int i = 0; i < images; i++)
				{
					if (inspectionResults[i, index] != 0)
					{
						imageMask |= 1u << i;
						imageLineDefectDetected[i] = true;
					}
				}

				m_Labels[index].SetInspectionResult(laneDefects[index], images, imageMask);
				if (imageMask != 0)
					defective.Set(index);
			}

			LaneNotInspectedMask = notInspected;
			laneDefectMask = defective;
		}

		internal void SetNotInspected(int lanes, int images, LaneType lanesNotInspectedMask)
		{
			Resize(lanes, images);
			LaneNotInspectedMask = lanesNotInspectedMask;
		}

		/// <summary>
		/// Copies the results of other and reports them as the results of this repeat: the
		/// defective lanes and images, and each defective lane's largest size into sizes.
		/// </summary>
		internal void Set(Lanes other, ref LaneType laneDefectMask, bool[] imageLineDefectDetected, ILaneDefectSizeClassification sizes)
		{
			Resize(other.m_LaneCount, other.m_ImagesPerLane);
			LaneNotInspectedMask = other.LaneNotInspectedMask;

			LaneType defective = LaneType.None;
			Array.Clear(imageLineDefectDetected, 0, imageLineDefectDetected.Length);

			for (int lane = 0; lane < m_LaneCount; lane++)
			{
				var label = m_Labels[lane];
				label.Set(other.m_Labels[lane]);
				if (label.ImageDefectMask == 0)
					continue;

				defective.Set(lane);
				var size = LaneDefectSize.None;
				for (int i = 0; i < m_ImagesPerLane; i++)
				{
					if ((label.ImageDefectMask & (1u << i)) != 0)
					{
						imageLineDefectDetected[i] = true;
						if (label.Images[i] > size)
							size = label.Images[i];
					}
				}
				sizes.SetLaneMask(lane, size);
			}

			laneDefectMask = defective;
		}

		internal bool HasDefect(LaneDefectSize size, bool defectForNotInspected)
		{
			for (int lane = 0; lane < m_LaneCount; lane++)
			{
				if (IsDefective(lane, size, defectForNotInspected))
					return true;
			}
			return false;
		}

		internal int GetDefectiveLabelCount(LaneDefectSize size, bool defectForNotInspected)
		{
			int count = 0;
			for (int lane = 0; lane < m_LaneCount; lane++)
			{
				if (IsDefective(lane, size, defectForNotInspected))
					count++;
			}
			return count;
		}

		internal int GetDefectiveImageCount(LaneDefectSize size, bool defectForNotInspected)
		{
			int count = 0;
			for (int lane = 0; lane < m_LaneCount; lane++)
			{
				count += GetDefectiveImageCountPerLane(lane, defectForNotInspected, size);
			}
			return count;
		}

		internal int GetDefectiveImageCountPerLane(int lane, bool inspectionOffAsDefect, LaneDefectSize sizeFilter)
		{
			if (lane >= m_LaneCount)
				return 0;

			if (LaneNotInspectedMask.IsSet(lane))
				return inspectionOffAsDefect ? m_ImagesPerLane : 0;

			return m_Labels[lane].GetDefectiveImageCount(sizeFilter, m_ImagesPerLane);
		}

		internal int GetDefectiveImageCountOfSize(LaneDefectSize size)
		{
			int count = 0;
			for (int lane = 0; lane < m_LaneCount; lane++)
			{
				count += GetDefectiveImageCountOfLaneOfSize(lane, size);
			}
			return count;
		}

		internal int GetDefectiveImageCountOfLaneOfSize(int lane, LaneDefectSize size)
		{
			if (lane >= m_LaneCount || LaneNotInspectedMask.IsSet(lane))
				return 0;

			return m_Labels[lane].GetDefectiveImageCountOfSize(size, m_ImagesPerLane);
		}

		/// <summary>
		/// The defective images as (lane, image, size); with a filter only those of that size or
		/// larger.
		/// </summary>
		internal (int, int, LaneDefectSize)[] GetDefects(LaneDefectSize? sizeFilter)
		{
			var defects = new List<(int, int, LaneDefectSize)>();
			for (int lane = 0; lane < m_LaneCount; lane++)
			{
				var label = m_Labels[lane];
				for (int i = 0; i < m_ImagesPerLane; i++)
				{
					if ((label.ImageDefectMask & (1u << i)) != 0 && (sizeFilter == null || label.Images[i] >= sizeFilter.Value))
						defects.Add((lane, i, label.Images[i]));
				}
			}
			return defects.ToArray();
		}

		internal void Reset()
		{
			for (int lane = 0; lane < m_Labels.Length; lane++)
			{
				m_Labels[lane].Reset();
			}
			m_LaneCount = 0;
			m_ImagesPerLane = 0;
			LaneNotInspectedMask = LaneType.None;
		}

		private bool IsDefective(int lane, LaneDefectSize size, bool defectForNotInspected)
		{
			if (LaneNotInspectedMask.IsSet(lane))
				return defectForNotInspected;

			return m_Labels[lane].IsDefective(size, m_ImagesPerLane);
		}

		/// <summary>
		/// Labels are kept for reuse; new ones start reset.
		/// </summary>
		private void Resize(int lanes, int images)
		{
			if (lanes > m_Labels.Length)
			{
				int old = m_Labels.Length;
				Array.Resize(ref m_Labels, lanes);
				for (int lane = old; lane < lanes; lane++)
				{
					m_Labels[lane] = new Label();
					m_Labels[lane].Reset();
				}
			}
			m_LaneCount = lanes;
			m_ImagesPerLane = images;
		}
	}
}
