using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Native;
using TubeContracts;

namespace TubeSpeedAlgorithms;

/// <summary>
/// Owns the native BlobsFiltering instance; every member calls into it, so none may be used after
/// Dispose.
/// </summary>
public class nqBlobFilter : IDisposable
{
	private bool disposed;

	protected unsafe BlobsFiltering* filter;

	protected bool mBlobFilterEnabled;

	protected bool mAreaSubFilterEnabled;

	protected bool mHasDefects;

	public nqBlobFilterTiming Timing;

	private void DisposeCore()
	{
		// The disposed flag makes a second Dispose a no-op, so Timing and the native filter are
		// each released at most once.
		if (!disposed)
		{
			// Timing is disposed unconditionally here, so it must be set before Dispose is called
			// or this throws.
			Timing.Dispose();
			FreeNative();
			disposed = true;
		}
	}

	private unsafe void FreeNative()
	{
		BlobsFiltering* ptr;
		BlobsFiltering* ptr2 = filter;
		if (ptr2 != null)
		{
			ptr = ptr2;
			// The native object is passed to Module1.ani before its memory is released by delete,
			// so this order must be kept.
			Module1.ani(ptr);
			Module1.delete(ptr, 32uL);
			// Nulling the field prevents a double free if the finalizer path runs after an
			// explicit Dispose.
			filter = null;
		}
		GC.KeepAlive(this);
	}

	public unsafe void CheckDimensions(int aWidth, int aHeight)
	{
		Module1.anx(filter, aWidth, aHeight);
		// Each native call is followed by KeepAlive so the GC cannot finalize this object and free
		// filter while native code still uses it.
		GC.KeepAlive(this);
	}

	public unsafe void SetImageAlphaAsDefect(ExclusiveNativeBuffer src, byte alpha)
	{
		IntPtr memoryPtr = src.MemoryPtr;
		// The native side gets a raw pointer plus ring-buffer top line and mask; src must stay
		// alive and unmoved for the whole call.
		Module1.any(filter, memoryPtr.ToPointer(), src.TopLine, src.CircularRowsMask, alpha);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinAreaWidth(int fl)
	{
		// fl is cast straight to HRDefectInspectionMode with no range check; every per-mode
		// setting below follows this pattern.
		int result = Module1.anm(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinAreaWidth(int fl, int value)
	{
		Module1.anm(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinAreaHeight(int fl)
	{
		int result = Module1.ann(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinAreaHeight(int fl, int value)
	{
		Module1.ann(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinAreaDensityInPercent(int fl)
	{
		int result = Module1.ano(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinAreaDensityInPercent(int fl, int value)
	{
		Module1.ano(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinBlobStreakWidth(int fl)
	{
		int result = Module1.anp(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinBlobStreakWidth(int fl, int value)
	{
		Module1.anp(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	public unsafe int get_MinBlobStreakHeight(int fl)
	{
		int result = Module1.anq(filter, (HRDefectInspectionMode)fl);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe void set_MinBlobStreakHeight(int fl, int value)
	{
		Module1.anq(filter, (HRDefectInspectionMode)fl, value);
		GC.KeepAlive(this);
	}

	[IndexerName("MinBlobHotPixels")]
	public unsafe int this[int fl]
	{
		get
		{
			int result = Module1.anr(filter, (HRDefectInspectionMode)fl);
			GC.KeepAlive(this);
			return result;
		}
	}

	public bool BlobFilterEnabled
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			// Kept only in managed state; unlike AreaSubFilterEnabled it is never passed to the
			// native filter.
			return mBlobFilterEnabled;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			mBlobFilterEnabled = value;
		}
	}

	public unsafe int MinBlobExclusionWidth
	{
		get
		{
			int result = Module1.ans(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			Module1.ans(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int MinBlobExclusionHeight
	{
		get
		{
			int result = Module1.ant(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			Module1.ant(filter, value);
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
			bool result = Module1.anu(filter);
			GC.KeepAlive(this);
			return result;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			Module1.anu(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe nint ObjectLablesImage
	{
		set
		{
			// The native filter keeps only this pointer, so the caller must keep the label image
			// alive while the filter uses it.
			void* ptr = (void*)value;
			Module1.anj(filter, ptr);
			GC.KeepAlive(this);
		}
	}

	public unsafe int NumberOfParallelThreads
	{
		set
		{
			Module1.ank(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int DownsamplingHorizontal
	{
		get
		{
			int result = Module1.anv(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			Module1.anv(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int DownsamplingVertical
	{
		get
		{
			int result = Module1.anw(filter);
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			Module1.anw(filter, value);
			GC.KeepAlive(this);
		}
	}

	public unsafe int GetBlobCount()
	{
		int result = Module1.anz(filter);
		GC.KeepAlive(this);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool GetBlobsBounds(int blobNumber, int* blobLeft, int* blobTop, int* blobRight, int* blobBottom)
	{
		bool result = Module1.aoa(filter, blobNumber, blobLeft, blobTop, blobRight, blobBottom);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe int GetBlobsPixelCount(int blobNumber)
	{
		int result = Module1.aoc(filter, blobNumber);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe int GetBlobZoneFilter(int blobNumber)
	{
		int result = Module1.aod(filter, blobNumber);
		GC.KeepAlive(this);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool GetBlobsDimension(int blobNumber, int* blobWidth, int* blobHeight)
	{
		bool result = Module1.aoe(filter, blobNumber, blobWidth, blobHeight);
		GC.KeepAlive(this);
		return result;
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Only the explicit path touches Timing; the finalizer path frees just native memory,
		// since Timing may already be finalized.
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
		GC.SuppressFinalize(this);
	}
}
