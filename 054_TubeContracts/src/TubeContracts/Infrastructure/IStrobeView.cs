/*
 * Exposes one strobe view read-only: a defect flag, background, foreground and reference buffers
 * with their IDs, and waste details.
 */
using System.Windows;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Pharma;

namespace TubeContracts.Infrastructure
{
    public interface IStrobeView
    {
        bool IsDefective { get; }
        int BackgroundID { get; }
        int ForegroundID { get; }
        int ReferenceID { get; }

        IWasteInfo DefectInfo { get; }
        IExclusiveNativeBuffer Background { get; }
        IExclusiveNativeBuffer Foreground { get; }
        IExclusiveNativeBuffer Reference { get; }
        int RegX { get; }
        /// <summary>
        /// The result depends on the given view size and ZoomMode flags, unlike the fixed
        /// UnzoomedRect.
        /// </summary>
        Rect GetZoomedRect(Size viewSize, ZoomMode mode);
        Rect UnzoomedRect { get; }

        long ProcessedLine { get; }
    }
}
