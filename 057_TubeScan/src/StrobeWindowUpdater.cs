/*
 * Drives a strobe window that runs on its own dispatcher thread, feeding it live camera repeats,
 * defect-queue images and rollmap images through the glow manager, which builds each view before
 * it is passed to the window. Live frames are handed to the window with AddLive, and the window's
 * UpdateLive event is wired to UpdateLiveWindow. UpdateLiveWindow groups
 * NumberOfRepeatsToShowInLiveView consecutive repeats and renders only when a group is complete.
 * The group state and the reused result mask buffer are kept in fields across calls and partly
 * cleared whenever the inspection changes. ShowStrobe must be called first; until the dispatcher
 * exists, the other public methods do nothing.
 */
using AuxiliaryFunctions;
using Brilato.Core;
using Native;
using NLog;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using System;
using System.Threading;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan
{
    class StrobeWindowUpdater
    {

        /// <summary>
        /// Top line of the first repeat in the current group; the line offsets of later repeats in
        /// the group are measured from it.
        /// </summary>
        private long TopLineToDisplayFrom;
        /// <summary>
        /// Waste infos collected across a group with their line offsets; null when one repeat is
        /// shown per view.
        /// </summary>
        private WasteInfos m_WasteInfos;
        /// <summary>
        /// Becomes true if any repeat in the current group asked to skip its image, and suppresses
        /// rendering for the rest of that group.
        /// </summary>
        private bool SkipViewing;
        /// <summary>
        /// Position of the next repeat within the current group; returns to 0 when a group
        /// completes, when zoomed, or on reset.
        /// </summary>
        private int IndexOfCurrentRepeatInLiveView;
        /// <summary>
        /// Mask buffer reused across calls when several repeats are shown; it is replaced only when
        /// it no longer fits.
        /// </summary>
        private ExclusiveNativeBuffer m_ResultDisplayBuffer;
        /// <summary>
        /// Starts true so that the first group clears any stale mask lines; afterwards it records
        /// whether the current group holds a shown defect.
        /// </summary>
        private bool ShowDefectBuffer = true;
        private readonly IGlowManagerService m_GlowManager = ServiceExtensions.Services[ServiceType.GlowManager] as IGlowManagerService;
        private readonly static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly DefectViewSettings m_DefectViewSettings = ServiceExtensions.Settings[SettingsType.DefectView] as DefectViewSettings;
        private readonly IDefectQueueSettings m_DefectQueueSettings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;

        /// <summary>
        /// Looked up on each access; the measures below are created once per instance from it.
        /// </summary>
        private static IPerformanceMonitoringService PerfMonService { get { return ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as IPerformanceMonitoringService; } }
        private readonly InspectionService m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as InspectionService;
        private readonly IMeasure m_StrobeDefectCopy = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Strobe Defect Copy", "µs", 1000000, null, "Strobe Processing");
        private readonly IMeasure m_StrobeWindowCall = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Strobe Window Call", "µs", 1000000, null, "Strobe Processing");
        private readonly IMeasure m_StrobeFrameCounter = PerfMonService.GetMeasure(MeasureType.RateOfCountsPerSecond, "Live Window Frames", "Frames/s", 1, null, "Strobe Processing");
        private readonly IMeasure m_StrobeZoom = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Strobe Zoom", "µs", 1000000, null, "Strobe Processing");
        private readonly IMeasure m_StrobeClear = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Clear Result Buffer", "µs", 1000000, null, "Strobe Processing");
        private readonly IMeasure m_DroppedFrames = PerfMonService.GetMeasure(MeasureType.RateOfCountsPerSecond, "Dropped Live Window Frames", "Frames/s", 1, null, "Strobe Processing");

        /// <summary>
        /// Created lazily by ShowStrobe; every other entry point checks for it first.
        /// </summary>
        private AuxiliaryFunctions.DispatcherWindowThread<StrobeWindowWPF> m_StrobeDispatcher;

        public StrobeWindowUpdater() {
            m_InspectionService.InspectionChanged += OnInspectionChanged;
        }
        
        public void ShowStrobe() {
            if (m_StrobeDispatcher == null) {
                m_StrobeDispatcher = new DispatcherWindowThread<StrobeWindowWPF>("StrobeWindow");
                // UpdateLiveWindow is only reached through this event, so live updates start once
                // the window exists.
                m_StrobeDispatcher.Window.UpdateLive += (a) => UpdateLiveWindow(a);
            }
            else if (m_StrobeDispatcher.Window != null) {
                // Reopens an existing window through its action queue rather than creating a
                // second dispatcher thread.
                m_StrobeDispatcher.Window.AddAction(() => { m_StrobeDispatcher.Window.Show(); });
            }
        }

        /// <summary>
        /// Queues the display on the window's action queue, so the glow manager calls below run
        /// from that queue and not on the caller's thread.
        /// </summary>
        public void ShowDefectQueueImage(IInspectionResult inspectionResult, WasteInfo wasteInfo, DefectSelectionAction action) {
            if (m_StrobeDispatcher != null && m_StrobeDispatcher.Window != null) {
                m_StrobeDispatcher.Window.AddAction(() => {
                    switch (action) {
                        case DefectSelectionAction.DefectImage:
                        case DefectSelectionAction.ShowNextDefect:
                            // Shows the registered snapshot as an offline image with its reference
                            // image and the repeat's line.
                            m_GlowManager.StartOfflineImage(inspectionResult.RegisteredRepeat.Snapshot,
                                inspectionResult.UpsampledResultMask, inspectionResult.RegisteredRepeat.RegistrationInfo.RegX,
                                wasteInfo, inspectionResult.RegisteredRepeat.ReferenceImage, inspectionResult.RegisteredRepeat.Line);
                            break;
                        case DefectSelectionAction.RepeatImage:
                            m_GlowManager.SetOnlineImage(OnlineSource.DefectQueue, inspectionResult, inspectionResult.RegisteredRepeat.Snapshot,
                                inspectionResult.UpsampledResultMask, inspectionResult.RegisteredRepeat.RegistrationInfo.RegX, wasteInfo);
                            break;
                    }
                    // Runs for every action; for an action not listed above, the glow manager's
                    // current view is shown unchanged.
                    ShowImageInStrobeWindow(m_GlowManager.CurrentView);

                    // Offline mode stays active only for ShowNextDefect and RepeatImage; for
                    // DefectImage or any other action it is stopped right after the view has been
                    // passed to the window.
                    if (action != DefectSelectionAction.ShowNextDefect && action != DefectSelectionAction.RepeatImage) {
                        m_GlowManager.StopOfflineImage();
                    }

                });
            }
        }

        /// <summary>
        /// Unlike the defect-queue path, offline mode is not stopped here; it stays until
        /// StopOffline is called.
        /// </summary>
        public void ShowRollmapImage(ExclusiveNativeBuffer defectImage, ExclusiveNativeBuffer defectMask, ExclusiveNativeBuffer refImage, WasteInfo info) {
            if (m_StrobeDispatcher != null && m_StrobeDispatcher.Window != null) {
                m_StrobeDispatcher.Window.AddAction(() => {
                    m_GlowManager.StartOfflineImage(defectImage, defectMask, 0, info, refImage, long.MaxValue);
                    ShowImageInStrobeWindow(m_GlowManager.CurrentView);
                });
            }
        }

        public void UpdateLiveImage(LiveWindowUpdateInfo liveInfo) {
            m_StrobeDispatcher?.Window?.AddLive(liveInfo);
        }

        /// <summary>
        /// When liveView is null, the repeat's own registered snapshot is displayed, which is the
        /// single-repeat or zoomed case.
        /// </summary>
        private void ShowLiveImage(IInspectionResult repeat, IExclusiveNativeBuffer liveView, 
            ExclusiveNativeBuffer defectBuffer, bool showDefectBuffer, InspectionDefectType defectType, IWasteInfo wasteInfo = null) {
            m_StrobeWindowCall.StartMeasure();
            this.m_GlowManager.SetOnlineImage(OnlineSource.Camera, repeat, liveView ?? repeat.RegisteredRepeat.Snapshot,
                    showDefectBuffer ? defectBuffer : null, repeat.RegisteredRepeat.RegistrationInfo.RegX, wasteInfo);
            // The last defect view is passed alongside the live view only when one repeat is shown
            // per view.
            ShowImageInStrobeWindow(m_GlowManager.CurrentView, m_DefectViewSettings.NumberOfRepeatsToShowInLiveView == 1 ? m_GlowManager.LastDefectView : null);
            m_StrobeWindowCall.StopMeasure();
        }

        private void ShowImageInStrobeWindow(IStrobeView liveView, IStrobeView lastDefectView = null) {
            try {
                // Displaying is skipped entirely while live images are switched off in production
                // data.
                if (tsProductionData.Instance.ShowLiveImages && m_StrobeDispatcher != null) {
                    m_StrobeDispatcher.Window.ShowWPFImage(liveView, lastDefectView);
                }
            }
            catch (ThreadAbortException ex) {
                log.Info(ex, "Show Image was aborted.");
            }
            catch (Exception ex) {
                log.Warn(ex, "Image could not be shown in strobe window");
            }
        }

        private void OnInspectionChanged(object arg1, InspectionChangedEventArgs arg2) {
            Reset();
        }

        private ExclusiveNativeBuffer GetResultDisplayBuffer(IExclusiveNativeBuffer master) {
            // Reallocates when the width differs or when the buffer is too short for 11 times the
            // master's used rows. For example, a 500-row master gives a 5500-row buffer, and a
            // later 600-row master needs 6600 rows and forces a new one.
            if (m_ResultDisplayBuffer == null || master.Width != m_ResultDisplayBuffer.Width || master.RowsInUse * 11 > m_ResultDisplayBuffer.Height) {
                m_ResultDisplayBuffer = new ExclusiveNativeBuffer("m_ResultDisplayBuffer", master.Width, 11 * master.RowsInUse, 1, false, true, true);
            }

            return m_ResultDisplayBuffer;
        }

        private ExclusiveNativeBuffer GetResultMaskBuffer(IExclusiveNativeBuffer resultSnapshot, int repeatsToShow = 1, long currentTopLineToDisplayFromOffset = 0) {
            if (repeatsToShow == 1) {
                // A single repeat needs no shared buffer; a copy is returned whenever the snapshot
                // is circular.
                return (ExclusiveNativeBuffer) resultSnapshot.CloneIfCircular();
            }
            else {
                m_StrobeDefectCopy.StartMeasure();
                var resultBuffer = GetResultDisplayBuffer(resultSnapshot);
                // Writes this repeat's mask lines at its line offset within the group, so the
                // masks of several repeats stack in one buffer.
                resultBuffer.CopyLines(resultSnapshot, currentTopLineToDisplayFromOffset);
                
                m_StrobeDefectCopy.StopMeasure();

                return resultBuffer;
            }
        }

        private void Reset() {
            // Clearing is queued on the window rather than done at once, so it is ordered with the
            // window's other queued actions.
            this.m_StrobeDispatcher?.Window?.AddAction(() => this.ClearBuffers());
        }

        internal void StopOffline() {
            this.m_StrobeDispatcher?.Window?.AddAction(() => {
                // Releases any pending manual confirmation set by UpdateLiveWindow before leaving
                // offline mode.
                this.m_GlowManager.WaitForManualDefectConfirmation = false;
                this.m_GlowManager.StopOfflineImage();
            });
        }

        private void ClearBuffers() {
            this.m_StrobeDispatcher.Window.ClearQueues();
            m_ResultDisplayBuffer?.Clear();
            IndexOfCurrentRepeatInLiveView = 0;
            ShowDefectBuffer = true;
        }

        /// <summary>
        /// Returns a non-null waste info only on the repeat that completes a group. With 3 repeats
        /// per view, the first two calls return null and the third returns the combined WasteInfos.
        /// With one repeat, every call returns that frame's WasteInfo. The line difference is
        /// always returned.
        /// </summary>
        private (IWasteInfo combinedWasteInfo, long linesDiff) IsUpdateLiveViewRequired(LiveWindowUpdateInfo live, bool zoomed) {
            // Waits for pending operations on the inspection before its snapshot and mask are read
            // below.
            live.InspectionWithMask.WaitForAsyncOperationsToBeFinsished();
            var repeatsToShow = m_DefectViewSettings.NumberOfRepeatsToShowInLiveView;
            if (zoomed) {
                // Zoom forces one repeat per view and restarts grouping, so every zoomed frame
                // starts and completes its own group.
                repeatsToShow = 1;
                IndexOfCurrentRepeatInLiveView = 0;
            }
            if (IndexOfCurrentRepeatInLiveView == 0) {
                if (ShowDefectBuffer) {
                    // Removes the previous group's defect mask lines only if that group actually
                    // showed a defect.
                    m_ResultDisplayBuffer?.ClearUsedLines();
                    ShowDefectBuffer = false;
                }
                TopLineToDisplayFrom = live.Snapshot.TopLine;
                m_WasteInfos = repeatsToShow == 1 ? null : new WasteInfos();
                SkipViewing = false;
            }

            var linesDiff = (live.Snapshot.Snapshot).GetLinesDiff(live.Snapshot.Snapshot.TopLine, TopLineToDisplayFrom);
            m_WasteInfos?.Add(live.WasteInfo, linesDiff);
            SkipViewing |= live.SkipImage;
            // A defect on any repeat marks the whole group as showing its defect buffer, unless
            // defects are shown on target.
            ShowDefectBuffer |= live.ContainsDefect && !m_DefectQueueSettings.ShowDefectOnTarget;
            IndexOfCurrentRepeatInLiveView++;

            if (IndexOfCurrentRepeatInLiveView >= repeatsToShow) {
                IndexOfCurrentRepeatInLiveView = 0;
                return (m_WasteInfos ?? live.WasteInfo, linesDiff);
            }
            else {
                return (null, linesDiff);
            }
        }

        private void UpdateLiveWindow(LiveWindowUpdateInfo liveInfo) {
            m_StrobeClear.StartMeasure();
            // The bookkeeping call is timed under the clear-buffer measure because it may clear
            // the mask buffer's used lines.
            var zoomed = m_GlowManager.ManualZoom.HasValue == true;

            var (combinedWasteInfo, linesDiff) = IsUpdateLiveViewRequired(liveInfo, zoomed);

            m_StrobeClear.StopMeasure();

            // Group bookkeeping has already advanced by this point, so a dropped frame still
            // counts toward its group even though it is not drawn.
            if (liveInfo.OverloadedDropFrame == true) {
                m_DroppedFrames.AddMeasure(1);
                return;
            }

            m_StrobeFrameCounter.AddMeasure();

            // signaling in the VC++ way did arrive in the strobe window after the call to ClearBuffers
            // and thus we have to check the skip viewing flag here.
            if (this.SkipViewing) {
                return;
            }

            var defectType = liveInfo.InspectionWithMask.DefectType;
            var repeatsToShow = m_DefectViewSettings.NumberOfRepeatsToShowInLiveView;

            // Without a defect in this frame, the mask accumulated so far for the group, possibly
            // null, is kept.
            var strobeMask = this.m_ResultDisplayBuffer;
            if (liveInfo.ContainsDefect && !m_DefectQueueSettings.ShowDefectOnTarget && liveInfo.InspectionWithMask.UpsampledResultMask != null) {
                strobeMask = GetResultMaskBuffer(liveInfo.InspectionWithMask.UpsampledResultMask, repeatsToShow, linesDiff);
            }

            if (combinedWasteInfo != null) {
                ExclusiveNativeSnapshotBuffer defectBufferLines = null;
                if (repeatsToShow > 1 && !zoomed) {
                    // Spans from the group's first line to the end of the last repeat, capped at
                    // the ring buffer height. For example, a last repeat starting 2000 lines after
                    // the first, with 1000 repeat lines, gives 3000 rows.
                    var defectImageMaxRows = Math.Min((int) (linesDiff + m_InspectionService.RepeatLines), tsMemory.Instance.StripedBitmapRingBuffer.Height);
                    defectBufferLines = tsMemory.Instance.StripedBitmapRingBuffer.CreateCircularSnapShot(TopLineToDisplayFrom, (int) defectImageMaxRows);
                    if (strobeMask != null) {
                        // Trims the image and the mask to the same used rows and columns so that
                        // they overlay each other.
                        defectBufferLines.RowsInUse = strobeMask.RowsInUse = Math.Min((int) defectImageMaxRows, strobeMask.Height);
                        defectBufferLines.ColumnsInUse = strobeMask.ColumnsInUse = Math.Min(liveInfo.Snapshot.Snapshot.ColumnsInUse, strobeMask.Width);
                    }
                }
                else {
                    if (strobeMask != null) {
                        strobeMask.RowsInUse = liveInfo.Snapshot.Snapshot.RowsInUse;
                        strobeMask.ColumnsInUse = liveInfo.Snapshot.Snapshot.ColumnsInUse;
                    }
                }
                // The glow manager waits for confirmation only when the completed group showed a
                // defect; StopOffline releases it.
                if (this.m_DefectViewSettings.ManualDefectConfirmation == true && this.ShowDefectBuffer == true) {
                    this.m_GlowManager.WaitForManualDefectConfirmation = true;
                }

                ShowLiveImage(liveInfo.InspectionWithMask, defectBufferLines, strobeMask, ShowDefectBuffer, defectType, combinedWasteInfo);
            }
        }
    }
}
