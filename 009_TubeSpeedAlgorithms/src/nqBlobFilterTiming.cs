/*
 * Holds a zeroed native block in which the native blob filter writes its per-stage times, plus one
 * average-timer measure for each stage. nqBlobFilter passes unmTiming to the native constructor
 * and calls AddMeasures after each run. AddMeasures copies each field of the block into its own
 * measure. Dispose frees only the native block.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using PerformanceMonitoring;

namespace TubeSpeedAlgorithms;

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

	/// <summary>
	/// Public so nqBlobFilter can hand it to the native constructor; FreeNative sets it to null.
	/// </summary>
	public unsafe nqUnmBlobFilterTiming* unmTiming;

	/// <summary>
	/// Allocates the zeroed native block and takes one average-time counter per stage.
	/// </summary>
	public unsafe nqBlobFilterTiming()
	{
		unmTiming = (nqUnmBlobFilterTiming*)NativeKernels.@new(64uL);
		*unmTiming = default;
		m_ProcessFilter_Total = GetMeasure("ProcessFilter_Total");
		m_ProcessFilter_PostProcess = GetMeasure("ProcessFilter_PostProcess");
		m_ProcessImage_Total = GetMeasure("ProcessImage_Total");
		m_ProcessImage_BuildObjectsMap = GetMeasure("ProcessImage_BuildObjectsMap");
		m_ProcessImage_ResetObjectsInfo = GetMeasure("ProcessImage_ResetObjectsInfo");
		m_ProcessImage_CollectObjectsInfo = GetMeasure("ProcessImage_CollectObjectsInfo");
		m_ProcessImage_ProcessBlobs = GetMeasure("ProcessImage_ProcessBlobs");
		m_ProcessImage_Sort = GetMeasure("ProcessImage_Sort");
	}

	private static IMeasure GetMeasure(string name)
	{
		// All eight measures share the AverageTimer type, the unit, the scale and the "Blob
		// Filter" group, and differ only by name.
		return PerformanceMonitoringService.GetMeasureForNative(MeasureType.AverageTimer, name, "µs", 1E6, null, "Blob Filter");
	}

	/// <summary>
	/// Adds the stage times of the last run to the counters.
	/// </summary>
	internal unsafe void AddMeasures()
	{
		// Each field goes to the measure of the same name, so a new stage needs a field, a measure
		// and a line here.
		m_ProcessFilter_Total.AddMeasure(unmTiming->ProcessFilter_Total);
		m_ProcessFilter_PostProcess.AddMeasure(unmTiming->ProcessFilter_PostProcess);
		m_ProcessImage_Total.AddMeasure(unmTiming->ProcessImage_Total);
		m_ProcessImage_BuildObjectsMap.AddMeasure(unmTiming->ProcessImage_BuildObjectsMap);
		m_ProcessImage_ResetObjectsInfo.AddMeasure(unmTiming->ProcessImage_ResetObjectsInfo);
		m_ProcessImage_CollectObjectsInfo.AddMeasure(unmTiming->ProcessImage_CollectObjectsInfo);
		m_ProcessImage_ProcessBlobs.AddMeasure(unmTiming->ProcessImage_ProcessBlobs);
		m_ProcessImage_Sort.AddMeasure(unmTiming->ProcessImage_Sort);
	}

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
		nqUnmBlobFilterTiming* ptr = unmTiming;
		if (ptr != null)
		{
			// The size passed here must equal the one allocated in the constructor.
			NativeKernels.delete(ptr, 64uL);
			unmTiming = null;
		}
		GC.KeepAlive(this);
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Both paths free only the native block, since the measures need no release here.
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
