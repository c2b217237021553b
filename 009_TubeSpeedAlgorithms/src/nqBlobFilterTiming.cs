using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using PerformanceMonitoring;

namespace TubeSpeedAlgorithms;

/// <summary>
/// Owns one native timing block through unmTiming; Dispose frees it once, and the timing measures
/// are only held here.
/// </summary>
public class nqBlobFilterTiming : IDisposable
{
	private bool disposed;

	private IMeasure m_ProcessFilter_Total;

	private IMeasure m_ProcessFilter_PostProcess;

	private IMeasure m_ProcessImage_Total;

	private IMeasure m_ProcessImage_BuildObjectsMap;

	private IMeasure m_ProcessImage_ResetObjectsInfo;

	private IMeasure m_ProcessImage_CollectObjectsInfo;

	private IMeasure m_ProcessImage_ProcessBlobs;

	private IMeasure m_ProcessImage_Sort;

	public unsafe nqUnmBlobFilterTiming* unmTiming;

	private void DisposeCore()
	{
		if (!disposed)
		{
			FreeNative();
			disposed = true;
		}
	}

	private unsafe void FreeNative()
	{
		// Copying the pointer first lets the null check and the delete act on one value even if
		// the field changes meanwhile.
		nqUnmBlobFilterTiming* ptr = unmTiming;
		if (ptr != null)
		{
			Module1.delete(ptr, 64uL);
			unmTiming = null;
		}
		// Keeps this object reachable until the native free returns, so a finalizer cannot run
		// midway.
		GC.KeepAlive(this);
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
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
