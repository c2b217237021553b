using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace TubeSpeedAlgorithms
{
	/// <summary>
	/// The blob filter. Its input is a planar defect image: each row holds four byte planes one
	/// quarter of the stride apart - primary, secondary and matrix defects (any non-zero byte is
	/// a defect pixel) and a structure map. Defect pixels joined through their 8 neighbours form a
	/// blob. A blob's zone filter (HRDefectInspectionMode) is primary, else secondary, else matrix
	/// by the defects it holds, structured when any of its pixels lies on the structure map; its
	/// flags carry the defect types found and dbfStreak. A blob is dropped when it is narrower or
	/// lower than the exclusion size; otherwise it is kept when it reaches the streak width or
	/// height of its zone, when it has at least MinBlobHotPixels pixels, or when the area sub-filter
	/// is off. Kept blobs are numbered from 1 in top-left order; bounds and pixel counts are given
	/// in image pixels (map units times the downsampling). The work runs on the calling thread.
	/// </summary>
	internal static unsafe partial class NativeKernels
	{
		public static void* @new(ulong size)
		{
			return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
		}

		public static void delete(void* ptr, ulong size)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		private static BlobsFilteringState State(BlobsFiltering* filter)
		{
			return (BlobsFilteringState)GCHandle.FromIntPtr(filter->State).Target;
		}

		public static BlobsFiltering* BlobsFilteringCtor(BlobsFiltering* filter, int width, int height, int feeds, nqUnmBlobFilterTiming* timing)
		{
			var state = new BlobsFilteringState { Width = width, Height = height, Feeds = feeds, Timing = timing };
			filter->State = GCHandle.ToIntPtr(GCHandle.Alloc(state));
			return filter;
		}

		public static void BlobsFilteringDtor(BlobsFiltering* filter)
		{
			GCHandle.FromIntPtr(filter->State).Free();
			filter->State = IntPtr.Zero;
		}

		public static void BlobsFilteringSetObjectLablesImage(BlobsFiltering* filter, void* objectLablesImage) { State(filter).ObjectLablesImage = (IntPtr)objectLablesImage; }

		public static void BlobsFilteringSetNumberOfParallelThreads(BlobsFiltering* filter, int numberOfParallelThreads) { State(filter).NumberOfParallelThreads = numberOfParallelThreads; }

		public static int BlobsFilteringGetMinAreaWidth(BlobsFiltering* filter, HRDefectInspectionMode mode) { return State(filter).MinAreaWidth[(int)mode]; }

		public static void BlobsFilteringSetMinAreaWidth(BlobsFiltering* filter, HRDefectInspectionMode mode, int value) { State(filter).MinAreaWidth[(int)mode] = value; }

		public static int BlobsFilteringGetMinAreaHeight(BlobsFiltering* filter, HRDefectInspectionMode mode) { return State(filter).MinAreaHeight[(int)mode]; }

		public static void BlobsFilteringSetMinAreaHeight(BlobsFiltering* filter, HRDefectInspectionMode mode, int value) { State(filter).MinAreaHeight[(int)mode] = value; }

		public static int BlobsFilteringGetMinAreaDensityInPercent(BlobsFiltering* filter, HRDefectInspectionMode mode) { return State(filter).MinAreaDensityInPercent[(int)mode]; }

		public static void BlobsFilteringSetMinAreaDensityInPercent(BlobsFiltering* filter, HRDefectInspectionMode mode, int value) { State(filter).MinAreaDensityInPercent[(int)mode] = value; }

		public static int BlobsFilteringGetMinBlobStreakWidth(BlobsFiltering* filter, HRDefectInspectionMode mode) { return State(filter).MinBlobStreakWidth[(int)mode]; }

		public static void BlobsFilteringSetMinBlobStreakWidth(BlobsFiltering* filter, HRDefectInspectionMode mode, int value) { State(filter).MinBlobStreakWidth[(int)mode] = value; }

		public static int BlobsFilteringGetMinBlobStreakHeight(BlobsFiltering* filter, HRDefectInspectionMode mode) { return State(filter).MinBlobStreakHeight[(int)mode]; }

		public static void BlobsFilteringSetMinBlobStreakHeight(BlobsFiltering* filter, HRDefectInspectionMode mode, int value) { State(filter).MinBlobStreakHeight[(int)mode] = value; }

		/// <summary>
		/// Pixels a blob of the mode needs by area: MinAreaWidth x MinAreaHeight at
		/// MinAreaDensityInPercent, rounded up.
		/// </summary>
		public static int BlobsFilteringGetMinBlobHotPixels(BlobsFiltering* filter, HRDefectInspectionMode mode)
		{
			BlobsFilteringState s = State(filter);
			int m = (int)mode;
			return (int)Math.Min(int.MaxValue, Math.Ceiling((double)s.MinAreaWidth[m] * s.MinAreaHeight[m] * s.MinAreaDensityInPercent[m] / 100.0));
		}

		public static int BlobsFilteringGetMinBlobExclusionWidth(BlobsFiltering* filter) { return State(filter).MinBlobExclusionWidth; }

		public static void BlobsFilteringSetMinBlobExclusionWidth(BlobsFiltering* filter, int value) { State(filter).MinBlobExclusionWidth = value; }

		public static int BlobsFilteringGetMinBlobExclusionHeight(BlobsFiltering* filter) { return State(filter).MinBlobExclusionHeight; }

		public static void BlobsFilteringSetMinBlobExclusionHeight(BlobsFiltering* filter, int value) { State(filter).MinBlobExclusionHeight = value; }

		public static bool BlobsFilteringGetAreaSubFilterEnabled(BlobsFiltering* filter) { return State(filter).AreaSubFilterEnabled; }

		public static void BlobsFilteringSetAreaSubFilterEnabled(BlobsFiltering* filter, bool value) { State(filter).AreaSubFilterEnabled = value; }

		public static int BlobsFilteringGetDownsamplingHorizontal(BlobsFiltering* filter) { return State(filter).DownsamplingHorizontal; }

		public static void BlobsFilteringSetDownsamplingHorizontal(BlobsFiltering* filter, int value) { State(filter).DownsamplingHorizontal = value; }

		public static int BlobsFilteringGetDownsamplingVertical(BlobsFiltering* filter) { return State(filter).DownsamplingVertical; }

		public static void BlobsFilteringSetDownsamplingVertical(BlobsFiltering* filter, int value) { State(filter).DownsamplingVertical = value; }

		public static void BlobsFilteringCheckDimensions(BlobsFiltering* filter, int width, int height)
		{
			BlobsFilteringState s = State(filter);
			s.Width = width;
			s.Height = height;
		}

		/// <summary>
		/// Sets the alpha byte of every pixel of a kept blob in a BGRA image of the filter's width
		/// (ring rows from topLine).
		/// </summary>
		public static void BlobsFilteringSetImageAlphaAsDefect(BlobsFiltering* filter, void* image, long topLine, long rowMask, byte alpha)
		{
			BlobsFilteringState s = State(filter);
			int width = Math.Min(s.Columns * s.DownsamplingHorizontal, s.Width);
			for (int y = 0; y < s.Rows * s.DownsamplingVertical; y++)
			{
				byte* row = Row(image, y, topLine, rowMask, s.Width * 4L);
				for (int x = 0; x < width; x++)
				{
					if (s.Labels[y / s.DownsamplingVertical * s.Columns + x / s.DownsamplingHorizontal] != 0)
						row[4 * x + 3] = alpha;
				}
			}
		}

		public static int BlobsFilteringGetBlobCount(BlobsFiltering* filter) { return State(filter).Blobs.Count; }

		private static bool TryGetBlob(BlobsFiltering* filter, int blobNumber, out BlobsFilteringState.Blob blob)
		{
			List<BlobsFilteringState.Blob> blobs = State(filter).Blobs;
			bool valid = blobNumber >= 1 && blobNumber <= blobs.Count;
			blob = valid ? blobs[blobNumber - 1] : default;
			return valid;
		}

		public static bool BlobsFilteringGetBlobsBounds(BlobsFiltering* filter, int blobNumber, out int blobLeft, out int blobTop, out int blobRight, out int blobBottom)
		{
			bool valid = TryGetBlob(filter, blobNumber, out BlobsFilteringState.Blob blob);
			blobLeft = blob.Left;
			blobTop = blob.Top;
			blobRight = blob.Right;
			blobBottom = blob.Bottom;
			return valid;
		}

		public static int BlobsFilteringGetBlobsPixelCount(BlobsFiltering* filter, int blobNumber) { return TryGetBlob(filter, blobNumber, out BlobsFilteringState.Blob blob) ? blob.Pixels : 0; }

		public static int BlobsFilteringGetBlobZoneFilter(BlobsFiltering* filter, int blobNumber) { return TryGetBlob(filter, blobNumber, out BlobsFilteringState.Blob blob) ? blob.ZoneFilter : 0; }

		public static int BlobsFilteringGetFlags(BlobsFiltering* filter, int blobNumber) { return TryGetBlob(filter, blobNumber, out BlobsFilteringState.Blob blob) ? blob.Flags : 0; }

		public static bool BlobsFilteringGetBlobsDimension(BlobsFiltering* filter, int blobNumber, int* blobWidth, int* blobHeight)
		{
			bool valid = TryGetBlob(filter, blobNumber, out BlobsFilteringState.Blob blob);
			*blobWidth = valid ? blob.Right - blob.Left + 1 : 0;
			*blobHeight = valid ? blob.Bottom - blob.Top + 1 : 0;
			return valid;
		}

		private static int Find(List<int> parent, int label)
		{
			while (parent[label] != label)
				label = parent[label] = parent[parent[label]];
			return label;
		}

		/// <summary>
		/// Runs the filter over columns x rows of the planar defect image and clears, in place, the
		/// defect pixels of the dropped blobs. Writes the blob numbers to the object labels image
		/// (Int32 per pixel, columns wide) when one is set.
		/// </summary>
		public static void BlobsFilteringProcess(BlobsFiltering* filter, byte* image, int stride, int columns, int rows)
		{
			BlobsFilteringState s = State(filter);
			int planePitch = stride / 4;
			long start = Stopwatch.GetTimestamp();

			// BuildObjectsMap: provisional labels, equal labels joined in parent.
			if (s.Labels.Length < columns * rows)
				s.Labels = new int[columns * rows];
			int[] labels = s.Labels;
			var parent = new List<int> { 0 };
			for (int y = 0; y < rows; y++)
			{
				byte* row = image + (long)y * stride;
				for (int x = 0; x < columns; x++)
				{
					int i = y * columns + x;
					labels[i] = 0;
					if (row[x] == 0 && row[planePitch + x] == 0 && row[2 * planePitch + x] == 0)
						continue;
					int label = 0;
					for (int n = 0; n < 4; n++)
					{
						int nx = x + (n == 0 ? -1 : n - 2), ny = n == 0 ? y : y - 1;
						if (nx < 0 || ny < 0 || nx >= columns || labels[ny * columns + nx] == 0)
							continue;
						int other = Find(parent, labels[ny * columns + nx]);
						if (label == 0)
							label = other;
						else if (other != label)
							parent[Math.Max(other, label)] = label = Math.Min(other, label);
					}
					if (label == 0)
					{
						label = parent.Count;
						parent.Add(label);
					}
					labels[i] = label;
				}
			}
			long mapBuilt = Stopwatch.GetTimestamp();

			// ResetObjectsInfo
			int count = parent.Count;
			int[] left = new int[count], top = new int[count], right = new int[count], bottom = new int[count], pixels = new int[count], types = new int[count];
			bool[] structured = new bool[count];
			for (int l = 0; l < count; l++)
			{
				left[l] = top[l] = int.MaxValue;
				right[l] = bottom[l] = -1;
			}
			long infoReset = Stopwatch.GetTimestamp();

			// CollectObjectsInfo
			for (int y = 0; y < rows; y++)
			{
				byte* row = image + (long)y * stride;
				for (int x = 0; x < columns; x++)
				{
					int i = y * columns + x;
					if (labels[i] == 0)
						continue;
					int l = labels[i] = Find(parent, labels[i]);
					left[l] = Math.Min(left[l], x);
					right[l] = Math.Max(right[l], x);
					top[l] = Math.Min(top[l], y);
					bottom[l] = Math.Max(bottom[l], y);
					pixels[l]++;
					for (int p = 0; p < 3; p++)
					{
						if (row[p * planePitch + x] != 0)
							types[l] |= 1 << p;
					}
					structured[l] |= row[3 * planePitch + x] != 0;
				}
			}
			long infoCollected = Stopwatch.GetTimestamp();

			// ProcessBlobs
			var kept = new List<BlobsFilteringState.Blob>();
			var keptLabels = new List<int>();
			for (int l = 1; l < count; l++)
			{
				if (pixels[l] == 0)
					continue;
				int w = right[l] - left[l] + 1, h = bottom[l] - top[l] + 1;
				if (w < s.MinBlobExclusionWidth || h < s.MinBlobExclusionHeight)
					continue;
				HRDefectInspectionMode mode = (types[l] & (int)nqDefectBlobFlags.dbfBlobDefectTypePrimary) != 0
					? (structured[l] ? HRDefectInspectionMode.PrimaryStructured : HRDefectInspectionMode.PrimaryUnstructured)
					: (types[l] & (int)nqDefectBlobFlags.dbfBlobDefectTypeSecondary) != 0
						? (structured[l] ? HRDefectInspectionMode.SecondaryStructured : HRDefectInspectionMode.SecondaryUnstructured)
						: HRDefectInspectionMode.Matrix;
				int m = (int)mode;
				bool streak = w >= s.MinBlobStreakWidth[m] || h >= s.MinBlobStreakHeight[m];
				if (s.AreaSubFilterEnabled && !streak && pixels[l] < BlobsFilteringGetMinBlobHotPixels(filter, mode))
					continue;
				kept.Add(new BlobsFilteringState.Blob
				{
					Left = left[l] * s.DownsamplingHorizontal,
					Top = top[l] * s.DownsamplingVertical,
					Right = (right[l] + 1) * s.DownsamplingHorizontal - 1,
					Bottom = (bottom[l] + 1) * s.DownsamplingVertical - 1,
					Pixels = pixels[l] * s.DownsamplingHorizontal * s.DownsamplingVertical,
					ZoneFilter = m,
					Flags = types[l] | (streak ? (int)nqDefectBlobFlags.dbfStreak : 0)
				});
				keptLabels.Add(l);
			}
			long blobsProcessed = Stopwatch.GetTimestamp();

			// Sort: top-left order, numbered from 1.
			int[] order = new int[kept.Count];
			for (int k = 0; k < order.Length; k++)
				order[k] = k;
			Array.Sort(order, (a, b) => kept[a].Top != kept[b].Top ? kept[a].Top.CompareTo(kept[b].Top) : kept[a].Left.CompareTo(kept[b].Left));
			int[] number = new int[count];
			s.Blobs.Clear();
			for (int k = 0; k < order.Length; k++)
			{
				s.Blobs.Add(kept[order[k]]);
				number[keptLabels[order[k]]] = k + 1;
			}
			s.Columns = columns;
			s.Rows = rows;
			long sorted = Stopwatch.GetTimestamp();

			// PostProcess
			int* objectLabels = (int*)s.ObjectLablesImage;
			for (int y = 0; y < rows; y++)
			{
				byte* row = image + (long)y * stride;
				for (int x = 0; x < columns; x++)
				{
					int i = y * columns + x;
					int blobNumber = labels[i] = number[labels[i]];
					if (objectLabels != null)
						objectLabels[i] = blobNumber;
					if (blobNumber == 0)
						row[x] = row[planePitch + x] = row[2 * planePitch + x] = 0;
				}
			}
			long end = Stopwatch.GetTimestamp();

			if (s.Timing != null)
			{
				s.Timing->ProcessImage_BuildObjectsMap = mapBuilt - start;
				s.Timing->ProcessImage_ResetObjectsInfo = infoReset - mapBuilt;
				s.Timing->ProcessImage_CollectObjectsInfo = infoCollected - infoReset;
				s.Timing->ProcessImage_ProcessBlobs = blobsProcessed - infoCollected;
				s.Timing->ProcessImage_Sort = sorted - blobsProcessed;
				s.Timing->ProcessImage_Total = sorted - start;
				s.Timing->ProcessFilter_PostProcess = end - sorted;
				s.Timing->ProcessFilter_Total = end - start;
			}
		}

		/// <summary>
		/// Run-length code of a kept blob over its bounds, row by row: blocks of (zeros, defect
		/// pixels), each count as a little-endian base-128 varint (7 bits a byte, bit 7 = more).
		/// Returns the number of blocks.
		/// </summary>
		public static int BlobsFilteringEncodeRLE(BlobsFiltering* filter, int blobNumber, out byte[] rle)
		{
			BlobsFilteringState s = State(filter);
			var bytes = new List<byte>();
			int blocks = 0;
			if (TryGetBlob(filter, blobNumber, out BlobsFilteringState.Blob blob))
			{
				int zeros = 0, defects = 0;
				for (int y = blob.Top; y <= blob.Bottom; y++)
				{
					for (int x = blob.Left; x <= blob.Right; x++)
					{
						if (s.Labels[y / s.DownsamplingVertical * s.Columns + x / s.DownsamplingHorizontal] == blobNumber)
						{
							defects++;
							continue;
						}
						if (defects > 0)
						{
							AppendVarInt(bytes, zeros);
							AppendVarInt(bytes, defects);
							blocks++;
							zeros = defects = 0;
						}
						zeros++;
					}
				}
				if (defects > 0)
				{
					AppendVarInt(bytes, zeros);
					AppendVarInt(bytes, defects);
					blocks++;
				}
			}
			rle = bytes.ToArray();
			return blocks;
		}

		private static void AppendVarInt(List<byte> bytes, int value)
		{
			uint v = (uint)value;
			while (v >= 0x80)
			{
				bytes.Add((byte)(v | 0x80));
				v >>= 7;
			}
			bytes.Add((byte)v);
		}
	}
}
