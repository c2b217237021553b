using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TubeSpeedAlgorithms
{
	/// <summary>
	/// The 32-byte native blob filter object; it holds the handle of its managed state.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	public struct BlobsFiltering
	{
		internal IntPtr State;
	}

	/// <summary>
	/// The 64-byte native timing block: Stopwatch ticks of the last run, per stage.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct nqUnmBlobFilterTiming
	{
		public long ProcessFilter_Total;
		public long ProcessFilter_PostProcess;
		public long ProcessImage_Total;
		public long ProcessImage_BuildObjectsMap;
		public long ProcessImage_ResetObjectsInfo;
		public long ProcessImage_CollectObjectsInfo;
		public long ProcessImage_ProcessBlobs;
		public long ProcessImage_Sort;
	}

	/// <summary>
	/// Settings and results of one blob filter. Per-mode settings are indexed by
	/// HRDefectInspectionMode.
	/// </summary>
	internal sealed class BlobsFilteringState
	{
		public const int Modes = 5;

		public int Width;
		public int Height;
		public int Feeds;
		public unsafe nqUnmBlobFilterTiming* Timing;

		public readonly int[] MinAreaWidth = new int[Modes];
		public readonly int[] MinAreaHeight = new int[Modes];
		public readonly int[] MinAreaDensityInPercent = new int[Modes];
		public readonly int[] MinBlobStreakWidth = new int[Modes];
		public readonly int[] MinBlobStreakHeight = new int[Modes];
		public int MinBlobExclusionWidth;
		public int MinBlobExclusionHeight;
		public bool AreaSubFilterEnabled;
		public int NumberOfParallelThreads = 1;
		public int DownsamplingHorizontal = 1;
		public int DownsamplingVertical = 1;
		public IntPtr ObjectLablesImage;

		/// <summary>
		/// Blob number (1..) of each map pixel of the last run, 0 for none; Columns wide.
		/// </summary>
		public int[] Labels = new int[0];
		public int Columns;
		public int Rows;
		public readonly List<Blob> Blobs = new List<Blob>();

		/// <summary>
		/// Bounds (inclusive) and pixel count in image pixels, i.e. map units times the
		/// downsampling.
		/// </summary>
		public struct Blob
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
			public int Pixels;
			public int ZoneFilter;
			public int Flags;
		}
	}
}
