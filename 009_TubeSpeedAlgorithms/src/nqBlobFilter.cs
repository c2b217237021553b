/*
 * Wraps a native blob-filtering object and forwards its settings, processing and per-blob queries
 * to NativeKernels. The constructor builds an nqBlobFilterTiming first, because the native
 * constructor is given that object's timing block. ApplyInPlace runs the native filter over a
 * buffer, sets HasDefects from the resulting blob count and passes the stage times to Timing. The
 * per-blob getters and ExtractRLECompressedHeaders then read the results of that run. The static
 * ExtractBlobDefectCompressed decodes an encoded blob to copy live-image colour bytes, and Dispose
 * frees Timing and then the native object.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Native;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Inspection.Buffers;

namespace TubeSpeedAlgorithms;

public class nqBlobFilter : IDisposable
{
	private bool disposed;

	/// <summary>
	/// Native object used by every call below; FreeNative sets it to null.
	/// </summary>
	protected unsafe BlobsFiltering* filter;

	protected bool mBlobFilterEnabled;

	protected bool mAreaSubFilterEnabled;

	/// <summary>
	/// Set by ApplyInPlace from the blob count, and also writable through HasDefects.
	/// </summary>
	protected bool mHasDefects;

	/// <summary>
	/// Its unmTiming block is handed to the native constructor, so the native filter writes its
	/// stage times there.
	/// </summary>
	public nqBlobFilterTiming Timing;

	/// <summary>
	/// A filter for images of width x height; feeds is kept with the native settings.
	/// </summary>
	public unsafe nqBlobFilter(int width, int height, int feeds)
	{
		Timing = new nqBlobFilterTiming();
		// The raw allocation size here must match the size passed to delete in FreeNative.
		// BlobsFilteringCtor builds the object in that memory and returns the pointer kept in
		// filter.
		filter = NativeKernels.BlobsFilteringCtor((BlobsFiltering*)NativeKernels.@new(32uL), width, height, feeds, Timing.unmTiming);
	}

	private void DisposeCore()
	{
		// disposed stops a second DisposeCore from disposing Timing again; FreeNative also checks
		// for null, so a repeated call frees nothing.
		if (!disposed)
		{
			Timing.Dispose();
			FreeNative();
			disposed = true;
		}
	}

	private unsafe void FreeNative()
	{
		BlobsFiltering* ptr = filter;
		if (ptr != null)
		{
			// The native object is passed to NativeKernels.BlobsFilteringDtor before its memory is
			// released by delete, so this order must be kept.
			NativeKernels.BlobsFilteringDtor(ptr);
			NativeKernels.delete(ptr, 32uL);
			filter = null;
		}
		// Each GC.KeepAlive(this) after a native call keeps the wrapper reachable until that call
		// has returned.
		GC.KeepAlive(this);
	}

	public unsafe void CheckDimensions(int aWidth, int aHeight)
	{
		NativeKernels.BlobsFilteringCheckDimensions(filter, aWidth, aHeight);
		GC.KeepAlive(this);
	}

	public unsafe void SetImageAlphaAsDefect(ExclusiveNativeBuffer src, byte alpha)
	{
		IntPtr memoryPtr = src.MemoryPtr;
		// Unlike ApplyInPlace, this passes TopLine and CircularRowsMask of src rather than Stride
		// and the used columns and rows.
		NativeKernels.BlobsFilteringSetImageAlphaAsDefect(filter, memoryPtr.ToPointer(), src.TopLine, src.CircularRowsMask, alpha);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinAreaWidth(int fl)
	{
		// Every per-mode getter and setter casts fl to HRDefectInspectionMode, so each threshold
		// is held per mode; the cast is not range-checked here.
		int result = NativeKernels.BlobsFilteringGetMinAreaWidth(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinAreaWidth(int fl, int value)
	{
		NativeKernels.BlobsFilteringSetMinAreaWidth(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinAreaHeight(int fl)
	{
		int result = NativeKernels.BlobsFilteringGetMinAreaHeight(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinAreaHeight(int fl, int value)
	{
		NativeKernels.BlobsFilteringSetMinAreaHeight(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinAreaDensityInPercent(int fl)
	{
		int result = NativeKernels.BlobsFilteringGetMinAreaDensityInPercent(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinAreaDensityInPercent(int fl, int value)
	{
		NativeKernels.BlobsFilteringSetMinAreaDensityInPercent(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinBlobStreakWidth(int fl)
	{
		int result = NativeKernels.BlobsFilteringGetMinBlobStreakWidth(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinBlobStreakWidth(int fl, int value)
	{
		NativeKernels.BlobsFilteringSetMinBlobStreakWidth(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinBlobStreakHeight(int fl)
	{
		int result = NativeKernels.BlobsFilteringGetMinBlobStreakHeight(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinBlobStreakHeight(int fl, int value)
	{
		NativeKernels.BlobsFilteringSetMinBlobStreakHeight(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	/// <summary>
	/// The indexer only reads the hot-pixel minimum; this class has no way to set it.
	/// </summary>
	public unsafe int this[int fl]
	{
		get
		{
			int result = NativeKernels.BlobsFilteringGetMinBlobHotPixels(filter, (HRDefectInspectionMode)fl);
			GC.KeepAlive(this);
			return result;
		}
	}

	/// <summary>
	/// Routes through the indexer so MinBlobHotPixels can wrap it like the other per-mode values.
	/// </summary>
	public int get_MinBlobHotPixels(int fl)
	{
		return this[fl];
	}

	// The C++/CLI indexed properties, as objects C# callers can index: filter.MinAreaWidth[i].
	public nqIndexedProperty MinAreaWidth => new nqIndexedProperty(get_MinAreaWidth, set_MinAreaWidth);

	/// <summary>
	/// Each access builds a new nqIndexedProperty bound to this instance's getter and setter.
	/// </summary>
	public nqIndexedProperty MinAreaHeight => new nqIndexedProperty(get_MinAreaHeight, set_MinAreaHeight);

	public nqIndexedProperty MinAreaDensityInPercent => new nqIndexedProperty(get_MinAreaDensityInPercent, set_MinAreaDensityInPercent);

	public nqIndexedProperty MinBlobStreakWidth => new nqIndexedProperty(get_MinBlobStreakWidth, set_MinBlobStreakWidth);

	public nqIndexedProperty MinBlobStreakHeight => new nqIndexedProperty(get_MinBlobStreakHeight, set_MinBlobStreakHeight);

	/// <summary>
	/// null is passed in place of a setter, matching the read-only indexer.
	/// </summary>
	public nqIndexedProperty MinBlobHotPixels => new nqIndexedProperty(get_MinBlobHotPixels, null);

	public bool BlobFilterEnabled
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			// Kept only in the managed field, unlike AreaSubFilterEnabled, which is stored on the
			// native side.
			return mBlobFilterEnabled;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			mBlobFilterEnabled = value;
		}
	}

	/// <summary>
	/// The exclusion sizes are single values, not held per inspection mode.
	/// </summary>
	public unsafe int MinBlobExclusionWidth
	{
		get
		{
			int result = NativeKernels.BlobsFilteringGetMinBlobExclusionWidth(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			NativeKernels.BlobsFilteringSetMinBlobExclusionWidth(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int MinBlobExclusionHeight
	{
		get
		{
			int result = NativeKernels.BlobsFilteringGetMinBlobExclusionHeight(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			NativeKernels.BlobsFilteringSetMinBlobExclusionHeight(filter, value);
			GC.KeepAlive(this);
		}
	}

	public bool HasDefects
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return mHasDefects;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			mHasDefects = value;
		}
	}

	public unsafe bool AreaSubFilterEnabled
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			bool result = NativeKernels.BlobsFilteringGetAreaSubFilterEnabled(filter);
			GC.KeepAlive(this);
			return result;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			NativeKernels.BlobsFilteringSetAreaSubFilterEnabled(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe nint ObjectLablesImage
	{
		set
		{
			// The nint is passed on as a raw pointer; this class never frees that memory.
			NativeKernels.BlobsFilteringSetObjectLablesImage(filter, (void*)value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int NumberOfParallelThreads
	{
		set
		{
			NativeKernels.BlobsFilteringSetNumberOfParallelThreads(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int DownsamplingHorizontal
	{
		get
		{
			int result = NativeKernels.BlobsFilteringGetDownsamplingHorizontal(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			NativeKernels.BlobsFilteringSetDownsamplingHorizontal(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int DownsamplingVertical
	{
		get
		{
			int result = NativeKernels.BlobsFilteringGetDownsamplingVertical(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			NativeKernels.BlobsFilteringSetDownsamplingVertical(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int GetBlobCount()
	{
		// Reports the blobs of the last ApplyInPlace run, the same count that sets HasDefects
		// there.
		int result = NativeKernels.BlobsFilteringGetBlobCount(filter);
		GC.KeepAlive(this);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool GetBlobsBounds(int blobNumber, out int blobLeft, out int blobTop, out int blobRight, out int blobBottom)
	{
		bool result = NativeKernels.BlobsFilteringGetBlobsBounds(filter, blobNumber, out blobLeft, out blobTop, out blobRight, out blobBottom);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe int GetBlobsPixelCount(int blobNumber)
	{
		int result = NativeKernels.BlobsFilteringGetBlobsPixelCount(filter, blobNumber);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe int GetBlobZoneFilter(int blobNumber)
	{
		int result = NativeKernels.BlobsFilteringGetBlobZoneFilter(filter, blobNumber);
		GC.KeepAlive(this);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool GetBlobsDimension(int blobNumber, int* blobWidth, int* blobHeight)
	{
		// blobWidth and blobHeight are written through the caller's pointers, so both must point
		// to writable ints.
		bool result = NativeKernels.BlobsFilteringGetBlobsDimension(filter, blobNumber, blobWidth, blobHeight);
		GC.KeepAlive(this);
		return result;
	}

	/// <summary>
	/// Bounds (right and bottom exclusive), defect pixel count and nqDefectBlobFlags of a blob;
	/// false for a blob number outside 1 to GetBlobCount().
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool GetBlobInfo(int blobNumber, ref Rectangle rect, ref int defectPixels, ref int defectFlags)
	{
		// Calls the native functions directly and keeps the wrapper alive once at the end, instead
		// of going through the single-value wrappers.
		bool result = NativeKernels.BlobsFilteringGetBlobsBounds(filter, blobNumber, out int left, out int top, out int right, out int bottom);
		if (result)
		{
			// The native bounds are inclusive, while FromLTRB takes an exclusive right and bottom.
			// For example, left 10 and right 12 give a width of 3.
			rect = Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
			defectPixels = NativeKernels.BlobsFilteringGetBlobsPixelCount(filter, blobNumber);
			// On false, rect, defectPixels and defectFlags keep whatever values the caller passed
			// in.
			defectFlags = NativeKernels.BlobsFilteringGetFlags(filter, blobNumber);
		}
		GC.KeepAlive(this);
		return result;
	}

	/// <summary>
	/// Filters the planar defect image of src (see NativeKernels' blob filter) in place: the pixels of
	/// dropped blobs are cleared and the kept blobs become available through GetBlob*.
	/// </summary>
	public unsafe void ApplyInPlace(ExclusiveNativeBuffer src)
	{
		NativeKernels.BlobsFilteringProcess(filter, (byte*)src.MemoryPtr.ToPointer(), src.Stride, src.ColumnsInUse, src.RowsInUse);
		// Read straight after processing, so HasDefects always reflects this run.
		mHasDefects = NativeKernels.BlobsFilteringGetBlobCount(filter) > 0;
		// Must follow BlobsFilteringProcess, which fills Timing.unmTiming with the stage times
		// that AddMeasures reads.
		Timing.AddMeasures();
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Writes the run-length code of the blob's pixels over its bounds to dest and returns the
	/// number of blocks; size gets the bytes written (0 when dest is full).
	/// </summary>
	public unsafe int ExtractRLECompressedHeaders(int blobNumber, IByteRingBuffer dest, ref long size)
	{
		// The native side returns the encoding as a managed array together with the number of
		// blocks it holds.
		int blocks = NativeKernels.BlobsFilteringEncodeRLE(filter, blobNumber, out byte[] rle);
		GC.KeepAlive(this);
		// size is set to the full encoded length before space is reserved, because GetWritePtr is
		// asked for exactly that many bytes.
		size = rle.Length;
		IRingBufferPtr ptr = dest.GetWritePtr(size);
		if (ptr == null)
		{
			size = 0;
			return 0;
		}
		// The using disposes the write pointer even if Marshal.Copy throws.
		using (ptr)
		{
			Marshal.Copy(rle, 0, ptr.Ptr, rle.Length);
		}
		return blocks;
	}

	/// <summary>
	/// Walks the run-length code of a blob with the inclusive bounds x1, y1, x2, y2 and writes
	/// blue, green and red of each of its pixels in the live image (shifted by regX) to pixels.
	/// A pixel counts as structured where the feature map is set, or always without one.
	/// </summary>
	public static unsafe void ExtractBlobDefectCompressed(IRingBufferBlockPtrs rle, ExclusiveNativeBuffer aFeatureMapByte, ExclusiveNativeSnapshotBuffer aLiveOriginal, int regX,
		IRingBufferBlockPtrs pixels, int x1, int y1, int x2, int y2, int numberOfRLEBlocks, ref int numberOfDefectPixelsStructured)
	{
		// The bounds are inclusive, so x1 = 5 and x2 = 9 give a width of 5.
		int width = x2 - x1 + 1;
		long rlePos = 0, pixelPos = 0;
		// position is a row-major index into the bounding box and carries over from one block to
		// the next.
		int position = 0;
		numberOfDefectPixelsStructured = 0;
		for (int block = 0; block < numberOfRLEBlocks; block++)
		{
			// Each block is a skip count added to position, followed by a run of consecutive
			// defect pixels. With a width of 5, a skip of 7 and a run of 2, the pixels are at
			// (x1+2, y1+1) and (x1+3, y1+1).
			position += ReadVarInt(rle, ref rlePos);
			int defects = ReadVarInt(rle, ref rlePos);
			for (int i = 0; i < defects; i++, position++)
			{
				int x = x1 + position % width, y = y1 + position / width;
				// The live image is read at x shifted by regX, while the feature map is read at
				// the unshifted x.
				byte* live = aLiveOriginal.GetPointer(x + regX, y);
				// Three bytes per pixel, so pixels must hold 3 bytes for each defect pixel in all
				// blocks.
				for (int c = 0; c < 3; c++)
					*At(pixels, pixelPos++) = live[c];
				if (aFeatureMapByte == null || *aFeatureMapByte.GetPointer(x, y) != 0)
					numberOfDefectPixelsStructured++;
			}
		}
	}

	private static unsafe byte* At(IRingBufferBlockPtrs block, long index)
	{
		// The ring buffer region is split into two spans. With FirstSize 100, index 103 maps to
		// SecondPtr + 3.
		return index < block.FirstSize ? (byte*)block.FirstPtr + index : (byte*)block.SecondPtr + (index - block.FirstSize);
	}

	/// <summary>
	/// Reads an unsigned LEB128 value: 7 bits per byte, low bits first, with the high bit marking
	/// that more bytes follow. The bytes 0x96 0x01 give 22 + (1 &lt;&lt; 7) = 150, and index ends
	/// up past the last byte read.
	/// </summary>
	private static unsafe int ReadVarInt(IRingBufferBlockPtrs block, ref long index)
	{
		int value = 0;
		for (int shift = 0; ; shift += 7)
		{
			byte b = *At(block, index++);
			value |= (b & 0x7F) << shift;
			if ((b & 0x80) == 0)
				return value;
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// With disposing true, Timing is disposed and the native filter freed. Otherwise only the
		// native filter is freed and Timing, a managed object, is left alone.
		if (disposing)
		{
			DisposeCore();
			return;
		}
		FreeNative();
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// Native memory is already released here, so finalization is suppressed.
		GC.SuppressFinalize(this);
	}
}
