/*
 * Turns inspection results and image rectangles into lane bitmasks and image bitmasks. The static
 * constructor reads the snapshot lanes and the roll geometry from the service registry, caches
 * them and subscribes to their updates, so the static methods always use current values. A
 * rectangle's horizontal extent chooses lanes through the lane helpers. Its vertical extent,
 * divided by the image height, chooses image indices within one repeat.
 */
using System;
using System.Drawing;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Lanes
{
	public static class MaskExtensions
	{
		private static ISnapshotLaneService s_SnapshotLaneService;
		private static IRollSettings s_RollSettings;

		private static int s_RepeatHeight;
		private static int s_ImagesPerLane;
		/// <summary>
		/// This is the repeat height divided by the images per lane, and it is recomputed whenever
		/// either value changes.
		/// </summary>
		private static int s_ImageHeight;
		private static ILane[] s_Lanes;

		/// <summary>
		/// inspectionResults is indexed by image, then by lane index. A lane's bit is set only when
		/// the lane is enabled and its count is positive. Example: lanes 0 and 3 positive in image
		/// 0 give a mask of 9.
		/// </summary>
		public static void FromInspectionResults(int[,] inspectionResults, out DefectMask defectMask, 
			out DefectPixelCounts pixelCounts)
		{
			defectMask = new DefectMask();
			pixelCounts = new DefectPixelCounts(s_Lanes.Length, s_ImagesPerLane);

			for (var l = 0; l < s_ImagesPerLane; l++)
			{
				var mask = 0;
				foreach (var lane in s_Lanes)
				{
					var index = lane.Index;
					var pixelCount = inspectionResults[l, index];
					if (!lane.Enabled || pixelCount <= 0)
						continue;

					mask |= 1 << index;
					pixelCounts[l, index] = pixelCount;
				}

				defectMask[l] = (LaneType) (uint) mask;
			}
		}

		public static DefectMask DefectMaskFromRectangle(Rectangle rect)
		{
			var mask = new DefectMask();

			var laneMask = GetLaneMask(ref rect);
			int first_image, last_image;
			GetImageRange(ref rect, out first_image, out last_image);

			// Every image row the rectangle touches receives the same lane mask.
			for (var i = first_image; i <= last_image; i++)
				mask[i] = (LaneType) laneMask;

			return mask;
		}

		public static DefectMask Add(DefectMask m1, Rectangle m2)
		{
			var laneMask = GetLaneMask(ref m2);
			int first_image, last_image;
			GetImageRange(ref m2, out first_image, out last_image);

			// The rectangle's lane bits are ORed into the existing rows rather than replacing
			// them.
			for (var i = first_image; i <= last_image; i++)
				m1[i] |= (LaneType) laneMask;

			return m1;
		}

		public static LaneImageMask ImageMaskFromRectangle(Rectangle rect)
		{
			var result = new LaneImageMask
			{
				LaneMask = (LaneType) GetLaneMask(ref rect),
				ImageMask = (ImageType) GetImageMask(ref rect)
			};

			return result;
		}

		#region private methods

		static MaskExtensions()
		{
			s_SnapshotLaneService = ServiceExtensions.Services[ServiceType.SnapshotLane] as ISnapshotLaneService;
			s_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;

			s_SnapshotLaneService.LanesUpdated += OnLanesChanged;
			s_RollSettings.PropertyChanged += OnRollSettingsChanged;

			s_RepeatHeight = s_RollSettings.PhysicalRepeatHeight_px;
			s_ImagesPerLane = s_RollSettings.ImagesPerLane;
			s_ImageHeight = s_RepeatHeight / s_ImagesPerLane;
			s_Lanes = s_SnapshotLaneService.SnapshotInspectionLanes;
		}

		internal static uint GetLaneMask(ref Rectangle inspectedRect)
		{
			return s_Lanes.GetLaneMask(inspectedRect.Left, inspectedRect.Right);
		}

		/// <summary>
		/// Sets bits first through last. A byte holds only eight image bits.
		/// </summary>
		internal static byte GetImageMask(ref Rectangle inspectedRect)
		{
			int first, last;
			GetImageRange(ref inspectedRect, out first, out last);
			byte mask = 0;
			for (var i = first; i <= last; i++)
			{
				mask |= (byte) (1 << i);
			}
			return mask;
		}

		internal static void GetLaneRange(ref Rectangle inspectedRect, out int firstImage, out int lastImage)
		{
			s_Lanes.GetLaneRange(inspectedRect.Left, inspectedRect.Right, out firstImage, out lastImage);
		}

		internal static void GetImageRange(ref Rectangle inspectedRect, out int firstImage, out int lastImage)
		{
			// Both rows are divided by the image height and clamped to valid image indices, then
			// swapped if reversed. Example: height 250 and 4 images map rows 300 to 1200 to images
			// 1 to 4, which is clamped to 3.
			firstImage = inspectedRect.Top / s_ImageHeight;
			if (firstImage < 0)
				firstImage = 0;
			else if (firstImage >= s_ImagesPerLane)
				firstImage = s_ImagesPerLane - 1;

			lastImage = inspectedRect.Bottom / s_ImageHeight;
			if (lastImage < 0)
				lastImage = 0;
			else if (lastImage >= s_ImagesPerLane)
				lastImage = s_ImagesPerLane - 1;

			if (lastImage >= firstImage) 
				return;

			var tmp = firstImage;
			firstImage = lastImage;
			lastImage = tmp;
		}

		private static void OnRollSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Each branch recomputes the image height using the other cached value.
			switch (e.PropertyName)
			{
				case nameof(s_RollSettings.PhysicalRepeatHeight_px):
					s_RepeatHeight = s_RollSettings.PhysicalRepeatHeight_px;
					s_ImageHeight = s_RepeatHeight / s_ImagesPerLane;
					break;

				case nameof(s_RollSettings.ImagesPerLane):
					s_ImagesPerLane = s_RollSettings.ImagesPerLane;
					s_ImageHeight = s_RepeatHeight / s_ImagesPerLane;
					break;
			}
		}

		private static void OnLanesChanged()
		{
			s_Lanes = s_SnapshotLaneService.SnapshotInspectionLanes;
		}

		#endregion
	}
}
