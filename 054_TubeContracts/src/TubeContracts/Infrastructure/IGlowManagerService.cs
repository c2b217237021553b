using System;
using TubeContracts.Imaging;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using System.Windows;

namespace TubeContracts.Infrastructure
{
    /// <summary>
    /// Controls the online and offline image display and zoom.
    /// </summary>
    public interface IGlowManagerService
    {
        event ZoomChangedEventHandler ManualZoomChanged;

        event Action ManualDefectConfirmationRequested;

        /// <summary>
        /// The view size used when fitting the zoom.
        /// </summary>
        Size ViewSize { get; set; }
        IStrobeView CurrentView { get; }

        /// <summary>
        /// The image for the last defect set in a defect repeat.
        /// </summary>
        IStrobeView LastDefectView { get; }
        
        /// <summary>
        /// The source the online image comes from.
        /// </summary>
        OnlineSource OnlineSource { get; set; }

        /// <summary>
        /// The ID to be given to the next view.
        /// </summary>
        int NextViewID { get; }

        /// <summary>
        /// Null means no manual zoom, so the automatic zoom is used.
        /// </summary>
        Rect? ManualZoom { get; set; }

        /// <summary>
        /// While true, the pharma view is frozen.
        /// </summary>
        bool PharmaFreeze { get; set; }

        /// <summary>
        /// While true, the display waits for a manual defect confirmation.
        /// </summary>
        bool WaitForManualDefectConfirmation { get;  set; }

        /// <summary>
        /// Fits zoomRect into viewSize, taking refRect as the reference.
        /// </summary>
        Rect OptimizeZoom(Rect refRect, Size viewSize, Rect zoomRect);

        /// <summary>
        /// Clears the online image shown at present.
        /// </summary>
        void ResetOnlineImage();

        /// <summary>
        /// Interpret the given buffer as online image. If the current image is displayed this triggers the host to refresh it. E.g. call this method from online camera thread.
        /// </summary>
        /// <param name="background">Background image.</param>
        /// <param name="foreground">Foreground image (may be zero if not applicable).</param>
        /// <param name="regX">Referernce mark position.</param>
        void SetOnlineImage(OnlineSource source, IInspectionResult repeat, IExclusiveNativeBuffer background, IExclusiveNativeBuffer foreground, int regX, IWasteInfo defectInfo);

        /// <summary>
        /// processed long.MaxValue is the default; reference may be null.
        /// </summary>
        void StartOfflineImage(IExclusiveNativeBuffer background, IExclusiveNativeBuffer foreground, int regX, IWasteInfo defectInfo, IExclusiveNativeBuffer reference = null, long processed = long.MaxValue);

        /// <summary>
        /// Ends the offline display started by StartOfflineImage.
        /// </summary>
        void StopOfflineImage();

        /// <summary>
        /// Stops and restarts updates of the live image.
        /// </summary>
        void FreezeLiveImage();
        void UnfreezeLiveImage();
    }
}
