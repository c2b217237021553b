/*
 * Holds one blob filter sized for the current stripe width and repeat height, and rebuilds it only
 * when one of those two sizes changes. The constructor and UpdateBlobFilters share one path: the
 * old filter is disposed, the new settings are stored, and CreateDefaultBlobFilters builds a
 * filter with fixed per-mode thresholds. Callers read the live object through Filters, which is
 * null after Dispose.
 */
namespace TubeScan;

using System;

using TubeContracts.Enums;
using TubeSpeedAlgorithms;

internal class BlobFilters : IDisposable
{
    /// <summary>
    /// Starts at -1, so the first UpdateBlobFilters call (made from the constructor) sees a change
    /// and builds a filter for any other width.
    /// </summary>
    private int m_stripeWidth = -1;
    private int m_repeatHeightLines = -1;
    private int m_numberOfParallelThreads = 1;
    private int m_downsamplingHorizontal = 1;
    private int m_downsamplingVertical = 1;

    public BlobFilters(int stripeWidth, int repeatHeightLines, int numberOfParallelThreads = 1, int downsamplingHorizontal = 1, int downsamplingVertical = 1)
    {
        this.UpdateBlobFilters(stripeWidth, repeatHeightLines, numberOfParallelThreads, downsamplingHorizontal, downsamplingVertical);
    }

    public void UpdateBlobFilters(int stripeWidth, int repeatHeightLines, int numberOfParallelThreads = 1, int downsamplingHorizontal = 1, int downsamplingVertical = 1)
    {
        // Only a change in width or repeat height triggers a rebuild. Thread count and
        // downsampling passed on their own are ignored, and they are stored only when a rebuild
        // happens.
        if (this.m_stripeWidth != stripeWidth || this.m_repeatHeightLines != repeatHeightLines)
        {
            // The old filter is disposed before it is replaced, so one filter object is held at a
            // time.
            this.DisposeFilters();
            this.m_stripeWidth = stripeWidth;
            this.m_repeatHeightLines = repeatHeightLines;
            this.m_numberOfParallelThreads = numberOfParallelThreads;
            this.m_downsamplingHorizontal = downsamplingHorizontal;
            this.m_downsamplingVertical = downsamplingVertical;
            this.Filters = this.CreateDefaultBlobFilters();
        }
    }

    public nqBlobFilter Filters { get; private set; }

    private nqBlobFilter CreateDefaultBlobFilters()
    {
        nqBlobFilter filter = new nqBlobFilter(this.m_stripeWidth, this.m_repeatHeightLines, 1)
        {
            NumberOfParallelThreads = this.m_numberOfParallelThreads,
            DownsamplingHorizontal = this.m_downsamplingHorizontal,
            DownsamplingVertical = this.m_downsamplingVertical,

            MinBlobExclusionWidth = 2,
            MinBlobExclusionHeight = 2,
            AreaSubFilterEnabled = true,
        };

        // Enum.GetValues returns one element per HRDefectInspectionMode member. This loop writes
        // the same minimum area and streak sizes into each mode's slot, so the per-mode arrays
        // must hold at least that many entries.
        for (int i = 0; i < Enum.GetValues(typeof(HRDefectInspectionMode)).GetLength(0); i++)
        {
            filter.MinAreaWidth[i] = 12;
            filter.MinAreaHeight[i] = 12;
            filter.MinAreaDensityInPercent[i] = 100;
            filter.MinBlobStreakWidth[i] = 3;
            filter.MinBlobStreakHeight[i] = 3;
        }

        return filter;
    }

    public void Dispose()
    {
        this.DisposeFilters();
    }

    /// <summary>
    /// Clearing Filters after disposal makes a second call, such as Dispose after a rebuild, return
    /// early instead of disposing again.
    /// </summary>
    private void DisposeFilters()
    {
        if (this.Filters == null)
        {
            return;
        }

        this.Filters.Dispose();
        this.Filters = null;
    }
}
