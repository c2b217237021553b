/*
 * Processes each camera repeat around its reference image. When a new reference is requested, a
 * copy of the repeat goes through label-top correction, lane detection, web-boundary search and
 * auto-matrix detection, and the repeat is then stored as the reference with those results. Each
 * call then advances the traversing-camera reference sequence, rebuilds the min/max images and
 * inspection zones in shadow buffers when they were invalidated, feeds the averaging creator, and
 * checks that the shared buffers match the current size. One processThisRepeat flag runs through
 * these steps in that fixed order, and each step can only clear it. State shared across calls
 * lives in the singleton tsMemory and production-data objects, the last auto-matrix enable state,
 * the pending LED-code flag, and the lanes the active min/max images were built with.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using ImagingCore;
using Native;
using Brilato.Core;
using Brilato.Core.DistanceMonitoring;
using Brilato.Core.ImageProcessing;
using static Brilato.Core.nqZoneProcessing;
using Brilato.Core.InspectionConfig;
using Brilato.Core.TextInspection;
using Brilato.Core.TextureInspection;
using JalbeNix.AuxiliaryInspection;
using JalbeNix.Lanes;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.ReferenceImage;
using TubeForms;
using TubeRecorder;
using TubeResources;
using TubeScan.Inspection;
using TubeSpeedAlgorithms;
using TubeTraverse;
using Brilato.Core.Inspection;

namespace TubeScan
{
    partial class RepeatReferenceHandling
    {
        #region Constructor
        /// <summary>
        /// Stores the four collaborators that are passed in. Every other service used here is
        /// fetched from the service registry by field initializers, and those run before this body,
        /// so the registry must be filled before any instance is created.
        /// </summary>
        public RepeatReferenceHandling(RepeatRegistration registration, RepeatInspection inspection, AveragingMinMaxCreator averagingCreator, FeatureControl featureControl)
        {
            m_RepeatRegistration = registration;
            m_AveragingMinMaxCreator = averagingCreator;
            m_FeatureControl = featureControl;
            m_RepeatInspection = inspection;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Holds the lanes that the active min/max images and inspection zones were built with. It
        /// is null until the first successful min/max generation or the first ReInitReferenceLanes
        /// call, and it is not changed by a failed generation.
        /// </summary>
        public ILane[] MinMaxImageLanes { get { return m_MinMaxImageLanes; } }
        public IWebLane[] MinMaxImagesWebLanes { get { return m_MinMaxImageWebLanes; } }

        /// <summary>
        /// Bit mask of disabled lanes that belongs to MinMaxImageLanes and comes from
        /// GetDisabledLanesMask. It is zero until one of the same two paths sets it.
        /// </summary>
        public UInt32 DisabledLanesMask { get { return m_DisabledLanesMask; } }

        #endregion

        #region Public methods
        /// <summary>
        /// Runs once per repeat in a fixed order: optional reference take, sequence capture,
        /// min/max regeneration, averaging, then the buffer readiness check. processThisRepeat can
        /// only go from true to false along this path, never back. newReferenceImageInfo is Empty
        /// whenever no reference was taken here, and the later steps read that as "no new reference
        /// on this repeat".
        /// </summary>
        public void HandleReference(int repeatCounterTotal,
                                    ref long processedLines,
                                    ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot,
                                    RepeatSettings repeatSettings,
                                    ref bool processThisRepeat,
                                    out TubeContracts.Inspection.ReferenceImage.IReferenceRepeatInfo newReferenceImageInfo,
                                    TubeContracts.Hardware.StripeInfo[] stripeInfos)
        {
            //take a new reference image
            if (m_ReferenceImageService.TakeNewReference && processThisRepeat)
            {
                // Records which repeat counter started the new reference in the crash diagnostics,
                // before any detection runs.
                CrashDiagnostic.Add("NewReference", string.Format("RepeatCounter: {0}", repeatCounterTotal));

                // Notify that auto matrix detection is in progress...
                m_ReferenceImageService.FireAutoMatrixChange(AutoMatrixState.Started);

                //Execute Auto Matrix on repeat and set new Image in Image Source
                try
                {
                    (var autoMatrixDetected, var laneDetectionSucceeded, var labelTopDetected, var websReferenceDetected, var roi) = ExecuteAutoMatrix(ref processedLines, stripedBitmapRingBufferSnapshot, repeatSettings);
                    // The web bounds handed on are ordered with Min/Max so left never exceeds
                    // right. Without a web detection the full snapshot width is used.
                    // TakeReferenceImage uses them only in its log line. Example: roi Left 120,
                    // Right 900 with the web detected gives 120 and 900; with no web detected on a
                    // 4096-wide snapshot it gives 0 and 4096.
                    newReferenceImageInfo = TakeReferenceImage(repeatSettings,
                                                                repeatCounterTotal,
                                                                processedLines,
                                                                stripedBitmapRingBufferSnapshot,
                                                                ref processThisRepeat,
                                                                websReferenceDetected ? Math.Min(roi.Left, roi.Right) : 0,
                                                                websReferenceDetected ? Math.Max(roi.Left, roi.Right) : stripedBitmapRingBufferSnapshot.Width);
                    // Detection flags and the ROI are attached only to a reference that was really
                    // taken. A failed take returns the Empty info unchanged, and the repeat
                    // settings keep their previous reference info.
                    if (!newReferenceImageInfo.IsEmpty)
                    {
                        newReferenceImageInfo.HasAutoMatrix = autoMatrixDetected;
                        newReferenceImageInfo.LabelTopDetected = labelTopDetected;
                        newReferenceImageInfo.LanesDetected = laneDetectionSucceeded;
                        newReferenceImageInfo.AutoMatrixRoi = roi;
                        newReferenceImageInfo.WebDetected = websReferenceDetected;

                        //without multicore we set it here
                        repeatSettings.ReferenceImageInfo = newReferenceImageInfo;
                    }
                }
                finally
                {
                    // ... and finished (in any case!!!)
                    m_ReferenceImageService.FireAutoMatrixChange(AutoMatrixState.Done);
                }
            }
            else
            {
                // No reference was requested, or the repeat was already excluded. Empty tells the
                // sequence, averaging and readiness steps that no new reference exists on this
                // repeat.
                newReferenceImageInfo = ReferenceRepeatInfo.Empty;
            }

            // A repeat that just became the reference is never added to the traversing sequence,
            // because the sequence code and its LED search both require newReferenceImageTaken to
            // be false.
            TakeReferenceImageSequence(stripedBitmapRingBufferSnapshot, repeatSettings, !newReferenceImageInfo.IsEmpty);
            // Must run before averaging. A failed min/max generation clears processThisRepeat, and
            // HandleAveraging then resets the averaging creator for that repeat.
            GenerateMinMaxImages(repeatSettings, repeatCounterTotal, ref processThisRepeat);

            // The repeat counts as newly referenced only when the info is non-empty.
            // HandleAveraging resets on it only if TakeNewReference has already gone false by
            // then.
            processThisRepeat = HandleAveraging(repeatSettings, stripedBitmapRingBufferSnapshot, processThisRepeat, !newReferenceImageInfo.IsEmpty, stripeInfos);

            //Zone processing: Ready and active => Inspects...
            processThisRepeat = MinMaxReady(repeatSettings, processThisRepeat);
        }

        /// <summary>
        /// Executes label top correction, lane detection, web detection and auto matrix detection on the current repeat
        /// </summary>
        private (bool, bool, bool, bool, Rectangle) ExecuteAutoMatrix(ref long processedLines, ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot, RepeatSettings repeatSettings)
        {
            // The settings indexer returns the typed setting objects. ws gives the live-image
            // rotation, px the auto-matrix feature switches and sm the total used stripe width.
            var ws = (IWebViewingSettings)repeatSettings[SettingsType.WebViewing];
            var px = (IZoneProcessingAutoMatrixDetectionSystemSettings)repeatSettings[SettingsType.AutoMatrixDetection];
            var sm = (IScanModeInspectionSetting)repeatSettings[SettingsType.ScanModeInspection];
            // Each local flag stays false unless its step ran and succeeded in this call. The
            // tuple returned at the end ORs lanes, label top and web with the previous reference's
            // flags.
            bool laneDetectionSucceeded = false, labelTopCorrectionSucceeded = false, autoMatrixFound = false, websReferenceDetected = false;

            // The flags of the current reference decide which detections are repeated. An Empty
            // reference means nothing has been detected yet, so every enabled step runs.
            var referenceImage = m_ReferenceImageService.ReferenceImageInfo;

            //The auto-matrix should only be executed if one of the settings is enabled / 
            ////or any other event that would cause a change of the auto-matrix was triggered:
            		//      - Auto-Matrix was turned off
            		//      - An Auto-Matrix related feature was turned on
            		//      - An Auto-Matrix related setting was changed (also a result of turning a feature on)
            var turnedOff = (!px.Enabled && m_AutoMatrixWasEnabled);
            // Transitions are found by comparing with the state saved at the previous call. false
            // then true gives turnedOn, true then false gives turnedOff, and an unchanged state
            // gives both false.
            var turnedOn = (px.Enabled && !m_AutoMatrixWasEnabled);

            //Update the flag for the next calculation (reference)
            m_AutoMatrixWasEnabled = px.Enabled;

            // Auto-matrix runs unless it was just switched off. It runs when it was just switched
            // on, when there is no reference yet and it is enabled, or when the current reference
            // already has an auto matrix. Example: the switch stays on and the reference has
            // HasAutoMatrix false, so auto-matrix is not executed.
            var executeAutoMatrix = !turnedOff &&
                                    (turnedOn ||
                                    (referenceImage.IsEmpty && px.Enabled) ||
                                    ((referenceImage.HasAutoMatrix)));

            // Label-top correction repeats only while the reference still has it marked as
            // detected. Lane and web detection repeat only until they have succeeded once. All
            // three need their own feature switch, and all three run when the reference is Empty.
            var executeLabelTopCorrection = (referenceImage.IsEmpty || referenceImage.LabelTopDetected) && px.LabelTopCorrectionEnabled;
            var executeLaneDetection = (referenceImage.IsEmpty || !referenceImage.LanesDetected) && px.LaneDetectionEnabled;
            var executeWebsReferenceDetection = (referenceImage.IsEmpty || !referenceImage.WebDetected) && px.WebDetectionEnabled;

            // Web detection alone does not enter this block. The boundary search below runs only
            // when label-top, lane or auto-matrix work is also due; otherwise the method returns
            // all false.
            if (executeLabelTopCorrection || executeLaneDetection || executeAutoMatrix)
            {
                // Detection works on a separate buffer the size of the snapshot's width and used
                // rows. The snapshot itself is changed here only by the explicit label-top Shift
                // below.
                var stripedBitmapRingBufferCopy = new ExclusiveNativeBuffer(nameof(ExecuteAutoMatrix),
                    stripedBitmapRingBufferSnapshot.Width,
                    stripedBitmapRingBufferSnapshot.RowsInUse,
                    4,
                    false,
                    false,
                    true);

                // FillBuffer copies through a Bitmap, so each fill converts the whole image.
                FillBuffer(stripedBitmapRingBufferSnapshot, stripedBitmapRingBufferCopy);

                // In the next step is very important to transform from 'inspection lane' to tube coordinates if it's webs system.
                var roi = Rectangle.FromLTRB(repeatSettings.Lanes.GetLeftInspectionLaneBoundary(), 0, repeatSettings.Lanes.GetRightInspectionLaneBoundary(), stripedBitmapRingBufferSnapshot.RowsInUse);
                // The web search covers the whole used stripe width starting at column 0, not the
                // lane ROI, and it uses the snapshot rather than the copy.
                if (executeWebsReferenceDetection)
                {
                    int leftWebBoundary = 0, rightWebBoundary = 0;
                    // The Image wrapper around the snapshot is disposed right after the boundary
                    // search; left and right are its only results.
                    using (var snapshotImage = new Brilato.Core.ImageProcessing.Image(stripedBitmapRingBufferSnapshot))
                        OCV.FindWebBoundary(trace: null,
                                            image: snapshotImage,
                                            roi: new Rectangle(0, 0, sm.StripeWidthTotalNumberOfUsedPixels, stripedBitmapRingBufferSnapshot.RowsInUse),
                                            left: out leftWebBoundary,
                                            right: out rightWebBoundary,
                                            drawInto: null);
                    // A boundary found at the image edge is treated as not found and falls back to
                    // the lane boundary. Example: width 4096, found left 0 and right 3000 gives
                    // the lane left boundary and 3000. Found right 4095 would keep the lane right
                    // boundary instead.
                    roi = Rectangle.FromLTRB(leftWebBoundary == 0 ? roi.Left : leftWebBoundary,
                                             0,
                                             rightWebBoundary == sm.StripeWidthTotalNumberOfUsedPixels - 1 ? roi.Right : rightWebBoundary,
                                             stripedBitmapRingBufferSnapshot.RowsInUse);
                    // Set once the search has run, even when both sides fell back to the lane
                    // bounds.
                    websReferenceDetected = true;
                }
                else if (referenceImage.WebDetected)
                {
                    // Without a new search, a web region found earlier is reused from the stored
                    // reference; otherwise the lane-boundary ROI stays.
                    roi = referenceImage.AutoMatrixRoi;
                }

                // The first pass asks for every step that is due on the copied repeat. The ROI
                // limits the work, and Rotated follows the live-image rotation setting.
                var arguments = new AutoMatrixDetectionArguments
                {
                    DoLabelTopCorrection = executeLabelTopCorrection,
                    DoLaneDetection = executeLaneDetection,
                    DoAutoMatrix = executeAutoMatrix,
                    SingleRepeat = stripedBitmapRingBufferCopy,
                    Roi = roi,
                    Rotated = ws.RotateLiveImage
                };

                // Detection runs synchronously on the shared zone-processing object of the
                // production data.
                var result = tsProductionData.Instance.ZoneProcessing.AutoMatrixDetectionCore(arguments);

                // A null result ends detection with all flags false and a default ROI. The
                // previous reference's flags are not carried over in this case, so HandleReference
                // stores false flags on the new reference and the next call repeats lane and web
                // detection.
                if (result == null)
                    return (false, false, false, false, default);

                // The nullable success flags count only when they are present and true.
                if (executeLabelTopCorrection && result.LabelTopCorrectionSucceeded.HasValue && result.LabelTopCorrectionSucceeded.Value)
                {
                    var preShiftingTop = result.LabelTopPosition;
                    // The snapshot is shifted by the detected label top, and processedLines grows
                    // by the same amount so the caller's line count stays in step with the shifted
                    // image. Example: top 35 adds 35 to processedLines.
                    stripedBitmapRingBufferSnapshot.Shift(preShiftingTop);
                    processedLines += preShiftingTop;

                    // CameraRepeatY is measured from the registration sample zone in the global
                    // settings, not the repeat settings. Example: sample zone Y 200 with top 35
                    // gives 165. It is written to the repeat settings' current reference info,
                    // before the new reference is taken.
                    var itsRegistration = (IRegistrationSettings)JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Registration];
                    repeatSettings.ReferenceImageInfo.CameraRepeatY = itsRegistration.RegistrationSampleZoneY - preShiftingTop;
                    labelTopCorrectionSucceeded = true;
                }

                if (executeLaneDetection && result.LaneDetectionSucceeded.HasValue && result.LaneDetectionSucceeded.Value)
                {
                    // Lanes are set through TubeScanMain.Invoke rather than directly, using the
                    // detected divider positions and the ROI's left and right edges.
                    TubeScanMain.Instance.Invoke(new Action(() => m_LaneService.SetLanes(result.LaneDividerPositions, false, roi.Left, roi.Right)));
                    laneDetectionSucceeded = true;
                }

                if (executeAutoMatrix && executeLabelTopCorrection)
                {
                    //do autoMatrix detection with correct LabelTop again, because the autoMatrix was calculated with the wrong
                    //LabelTopPosition, because labelTopCorrection and autoMatrix were calculated with the same image
                    FillBuffer(stripedBitmapRingBufferSnapshot, stripedBitmapRingBufferCopy);
                    // The second pass runs auto-matrix only, on a copy refilled from the snapshot
                    // after any shift. It runs whenever label-top correction was requested,
                    // whether or not the correction succeeded.
                    arguments = new AutoMatrixDetectionArguments
                    {
                        DoLabelTopCorrection = false,
                        DoLaneDetection = false,
                        DoAutoMatrix = executeAutoMatrix,
                        SingleRepeat = stripedBitmapRingBufferCopy,
                        Roi = roi,
                        Rotated = ws.RotateLiveImage
                    };

                    result = tsProductionData.Instance.ZoneProcessing.AutoMatrixDetectionCore(arguments);
                    // A null second result counts as "no auto matrix" instead of ending the
                    // method.
                    autoMatrixFound = result?.HasAutoMatrix ?? false;
                }
                else
                    autoMatrixFound = result.HasAutoMatrix;

                // Lane, label-top and web flags carry over from the previous reference when they
                // were not found now, so a success once recorded stays. The auto-matrix flag is
                // this call's result only.
                return (autoMatrixFound,
                        laneDetectionSucceeded || referenceImage.LanesDetected,
                        labelTopCorrectionSucceeded || referenceImage.LabelTopDetected,
                        websReferenceDetected || referenceImage.WebDetected,
                        roi);
            }

            // No step was due: all flags are false and the ROI is default. HandleReference stores
            // these on the new reference, which makes lane and web detection due again on the next
            // reference.
            return (false, false, false, false, default);
        }

        /// <summary>
        /// Copies the snapshot into img through a temporary Bitmap, which is disposed after
        /// FromBitmap. img must already be allocated; ExecuteAutoMatrix sizes it to the snapshot.
        /// </summary>
        public static void FillBuffer(IExclusiveNativeBuffer stripedBitmapRingBufferSnapshot, ExclusiveNativeBuffer img)
        {
            using (var leftBitmap = stripedBitmapRingBufferSnapshot.ToBitmap())
                img.FromBitmap(leftBitmap);
        }

        /// <summary>
        /// Takes the current repeat as the new reference, at the registration and precision the
        /// registration found for it. A failed take leaves the repeat unprocessed and returns an
        /// empty info. The web bounds are logged with the new reference.
        /// </summary>
        private IReferenceRepeatInfo TakeReferenceImage(RepeatSettings repeatSettings, int repeatCounterTotal, long processedLines, ExclusiveNativeSnapshotBuffer snapshot, ref bool processThisRepeat, int webLeft, int webRight)
        {
            // Uses the registration and fine-registration precision that m_RepeatRegistration
            // holds for this repeat. On failure the cleared processThisRepeat keeps the repeat out
            // of min/max generation, averaging and inspection.
            if (!m_ReferenceImageService.TakeNewReferenceImage(repeatSettings, m_RepeatRegistration.Registration, m_RepeatRegistration.CurrentFineRegistrationPrecision, repeatCounterTotal, snapshot))
            {
                processThisRepeat = false;
                return ReferenceRepeatInfo.Empty;
            }

            log.Info("New reference image taken from repeat {0} at line {1} (web {2} to {3}).", repeatCounterTotal, processedLines, webLeft, webRight);
            // The returned info is read back from the service after the take. HandleReference then
            // adds the detection flags to it.
            return m_ReferenceImageService.ReferenceImageInfo;
        }

        /// <summary>
        /// Points the published min/max lanes at the current snapshot inspection lanes and
        /// recomputes their disabled mask. No images are regenerated.
        /// </summary>
        public void ReInitReferenceLanes()
        {
            m_MinMaxImageLanes = m_SnapshotLaneService.SnapshotInspectionLanes;
            m_DisabledLanesMask = m_MinMaxImageLanes.GetDisabledLanesMask();
        }

        /// <summary>
        /// Does nothing while distance monitoring is disabled. Otherwise it rebuilds the zones for
        /// the current live-image rotation and hides defects in the distance monitoring results
        /// window.
        /// </summary>
        public void CreateDistanceMonitoringZones(MeasurementSettings measurement, IWebViewingSettings webViewing)
        {
            if (!DistanceMonitoring.Instance.Enabled)
                return;

            DistanceMonitoring.Instance.CreateZones(measurement, webViewing.RotateLiveImage);
            m_FeatureControl.DistanceMonitoring.ResultsWindow.HideDefects = true;
        }

        /// <summary>
        /// Under the sequence lock, restarts the traversing reference sequence.
        /// TakeNewReferenceImageSequence stays set only in continuous mode, the sequence counters
        /// return to zero, and the saved top lines, LED code and row count are cleared. Clearing
        /// the found flag makes the next sequence wait for a new LED code.
        /// </summary>
        public void DiscardReferenceImageSequence()
        {
            lock (takeNewReferenceImageSequenceLockObject)
            {
                IsLedCodeWithinLinesRecentlyFound = false;
                tsTCProductionData.Instance.TakeNewReferenceImageSequence = tsTCProductionData.Instance.IsContinuousTakeNewReferenceImageSequence;
                tsTCProductionData.Instance.ResetReferenceImageSequenceLength();
                tsTCProductionData.Instance.ResetNumberOfReferenceImagesTakenSinceLastProgramReset();
                
                sequence_StripedBitmapRingBufferSnapshot_TopLine_Repeat = 0;
                sequence_StripedBitmapRingBufferSnapshot_TopLine_LedCode = 0;
                sequence_RowsInUse = 0;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Can only lower processThisRepeat. An excluded repeat stays excluded without the buffers
        /// being checked, and a processed repeat is kept only when the buffers are ready.
        /// </summary>
        private bool MinMaxReady(RepeatSettings repeatSettings, bool processThisRepeat)
        {
            if (processThisRepeat && !MinMaxAndInspectionZonesBuffersReady(repeatSettings))
            {
                return false;
            }

            return processThisRepeat;
        }

        /// <summary>
        /// yDim and xDim are the repeat height and stripe width after subsampling, and integer
        /// division drops remainders. Example: height 2000 with vertical subsampling 2 gives 1000
        /// rows; width 4097 with horizontal subsampling 2 gives 2048 columns.
        /// </summary>
        private bool MinMaxAndInspectionZonesBuffersReady(RepeatSettings repeatSettings)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            var yDim = 
                ((IImageAcquisitionSettings)repeatSettings[SettingsType.ImageAcquisition])
                .CameraRepeatHeightCorrected_lines / inspection.SubsamplingVertical;
            var xDim =
                tsMemory.Instance.StripedBitmapRingBuffer.Width / inspection.SubsamplingHorizontal;

            // Both ready flags of the shared memory must be set in every mode.
            var buffersReady = tsMemory.Instance.InspectionZonesBufferReady && tsMemory.Instance.MinMaxBufferReady
;
            // Without coarse inspection, the zone buffer and the downsampled feature map must also
            // have exactly the subsampled size. A settings change that alters the size keeps
            // repeats unprocessed for as long as the sizes differ. Coarse inspection checks only
            // the ready flags.
            if (!inspection.UseCoarseInspection)
                return buffersReady
                    && tsMemory.Instance.InspectionZones.RowsInUse == yDim
                    && tsMemory.Instance.FeatureMapByteDownsampled.RowsInUse == tsMemory.Instance.InspectionZones.RowsInUse
                    && tsMemory.Instance.InspectionZones.ColumnsInUse == xDim
                    && tsMemory.Instance.FeatureMapByteDownsampled.ColumnsInUse == xDim;
            return buffersReady;
        }

        /// <summary>
        /// Decides whether the averaging creator is reset and whether this repeat joins the
        /// average. It returns the new processThisRepeat, which averaging can clear. Averaging
        /// applies only to a processed repeat while the creator is not Ready, inspection is
        /// enabled, fine inspection is used and averaging is active.
        /// </summary>
        private bool HandleAveraging(RepeatSettings repeatSettings, ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot, bool processThisRepeat, bool newReferenceImageTaken, TubeContracts.Hardware.StripeInfo[] stripeInfos)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            var registration = (IRegistrationSettings)repeatSettings[SettingsType.Registration];
            var averaging = (IAveragingSettings)repeatSettings[SettingsType.Averaging];

            //reset when registration is bad
            var shouldDiscard =
                (averaging.AutoDiscardReferenceRepeat &&
                (m_StatisticsService.AverageMachineSpeed_m_per_sec < 1.0 / 60.0 ||
                !registration.DisableYSynchronisation && registration.EnableRegistrationFineTuning &&
                averaging.RegistrationPrecision > 0.0 && m_RepeatRegistration.CurrentFineRegistrationPrecision <= averaging.RegistrationPrecision)) ||
                stripeInfos.Length > 0;

            // shouldDiscard is true whenever stripe infos are present. With auto-discard on, it is
            // also true when the average speed is below 1/60 (about 0.0167), or when fine tuning
            // is on, Y sync is not disabled, the threshold is positive and the current precision
            // is at or below it. Example: threshold 0.8 and precision 0.75 means discard. The
            // creator resets when the repeat is excluded, when a reference was taken but
            // TakeNewReference is already false, or when shouldDiscard holds.
            if (!processThisRepeat || !m_ReferenceImageService.TakeNewReference && newReferenceImageTaken || shouldDiscard)
            {
                m_AveragingMinMaxCreator.Reset();
            }

            //Averaging
            if (processThisRepeat && !m_AveragingMinMaxCreator.Ready && repeatSettings.InspectionEnabled && inspection.UseFineInspection && averaging.Active)
            {
                //discard repeat if averaging is bad
                if (shouldDiscard)
                {
                    // While averaging is still collecting, a repeat marked for discard is kept out
                    // of processing as well as out of the average.
                    processThisRepeat = false;
                }
                else
                {
                    // AddImage's result becomes processThisRepeat. The repeat is added with the
                    // current horizontal registration as X offset and a Y offset of 0.
                    processThisRepeat = m_AveragingMinMaxCreator.AddImage(repeatSettings, stripedBitmapRingBufferSnapshot, new Point(m_RepeatRegistration.Registration.RegX, 0));
                }
            }

            return processThisRepeat;
        }

        /// <summary>
        /// Regenerates min/max only while coarse or fine inspection is on, the repeat is still
        /// processed and a reference image is present. A moved reference invalidates the images
        /// first. A failed generation calls InvalidateMinMaxImages again, excludes this repeat and
        /// skips the defect-file entry.
        /// </summary>
        private void GenerateMinMaxImages(RepeatSettings repeatSettings, int repeatCounterTotal, ref bool processThisRepeat)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            if ((inspection.UseCoarseInspection || inspection.UseFineInspection) && processThisRepeat && m_ReferenceImageService.ReferenceImagePresent)
            {

                // m_LastCameraRepeatY starts at 0, so a reference with a nonzero CameraRepeatY
                // also counts as moved on the first pass.
                if (m_ReferenceImageService.CameraRepeatY != m_LastCameraRepeatY)
                {
                    CrashDiagnostic.Add("ReferenceImageMoved");
                    m_LastCameraRepeatY = m_ReferenceImageService.CameraRepeatY;
                    m_InspectionService.InvalidateMinMaxImages();
                }

                if (m_InspectionService.HaveMinMaxImagesBeenInvalidated())
                {
                    if (!GenerateMinMaxImages(repeatSettings))
                    {
                        m_InspectionService.InvalidateMinMaxImages();
                        processThisRepeat = false;
                        return;
                    }

                    CrashDiagnostic.Add("MinMaxGenerated", $"RepeatCounter: {repeatCounterTotal}");

                    var repeatInfo = repeatSettings.ReferenceImageInfo;
                    // A reference entry is written to the defect file only for a non-empty
                    // reference. Its line is the reference line number plus CameraRepeatY, for
                    // example 10000 + 165 = 10165, and it also carries the processed lines, repeat
                    // counter, precision and used stripe width.
                    if (!repeatInfo.IsEmpty)
                    {
                        var sm = (IScanModeInspectionSetting)repeatSettings[SettingsType.ScanModeInspection];
                        m_DefectFileService.AddReferenceEntry((ulong)m_StatisticsService.ProcessedLines, (ulong)repeatCounterTotal, repeatInfo.FineRegistrationPrecision, 
                            repeatInfo.CurrentSelection, 
                            (ulong)repeatInfo.LineNumberOfReferenceImage + (ulong)repeatInfo.CameraRepeatY, 
                            (ulong)repeatInfo.RepeatNumber, (uint)sm.StripeWidthTotalNumberOfUsedPixels);
                    }
                }
            }
        }

        /// <summary>
        /// Generate minimum and maximum images for fine inspection
        /// </summary>
        private bool GenerateMinMaxImages(RepeatSettings repeatSettings)
        {
            //There already is a separate *if* for the inspection being disabled before calling this method.
            //It is not even relevant to remember any MinMax or InspectionZone if inspection is not to be done.
            //However, in that case, we should return false!
            if (!repeatSettings.InspectionEnabled)
                return false;

            // If no reference image available, we cannot calculate min/max zones at all!
            if (repeatSettings.ReferenceImageInfo.IsEmpty)
            {
                return true; // But we do not hinder the processing of further repeats
            }

            // MinMaxGenerationStarted and MinMaxGenerationFinished bracket both the success and
            // the failure outcome below. The two early returns above raise neither event.
            MinMaxGenerationStarted();

            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            var webViewing = (IWebViewingSettings)repeatSettings[SettingsType.WebViewing];

            var measurement = m_MeasurementSettings;
            // The current reference selection is cloned at subsampled resolution into
            // mReferenceClone, which both the coarse and the fine generator read as their source.
            ExclusiveNativeBuffer.CloneData(repeatSettings.ReferenceImageInfo.CurrentSelection,
                tsMemory.Instance.mReferenceClone,
                inspection.SubsamplingHorizontal,
                inspection.SubsamplingVertical); // Updates Clone used i.e. colored zone gen for reference viewer
            // Uses the measurement settings captured at construction, not the repeat settings.
            CreateDistanceMonitoringZones(measurement, webViewing);

            //Calculate Min Max images as average of multiple images
            m_AveragingMinMaxCreator.GenerateMinMaxImages(repeatSettings);

            // The current lanes and mask are saved so a failed generation can restore them. The
            // settings then take the snapshot lanes the new images are built with.
            ILane[] oldLanes = repeatSettings.Lanes;
            IWebLane[] oldWebs = repeatSettings.WebLanes;
            uint oldDisabledLanesMask = repeatSettings.DisabledLanesMask;

            repeatSettings.WebLanes = m_SnapshotLaneService.SnapshotWebLanes;
            repeatSettings.Lanes = m_SnapshotLaneService.SnapshotInspectionLanes;
            repeatSettings.DisabledLanesMask = repeatSettings.Lanes.GetDisabledLanesMask();

            // The timer measures only the coarse or fine generation call.
            m_GenerateMinMaxImagesReference.StartMeasure();
            // Coarse generation is chosen when coarse inspection is on, even if fine inspection is
            // on too.
            var generated = inspection.UseCoarseInspection ? CoarseMainGenerateMinMaxImagesAndInspectionZones(repeatSettings) : FineMainGenerateMinMaxImagesAndInspectionZones(repeatSettings);

            m_GenerateMinMaxImagesReference.StopMeasure();
            if (generated)
            {
                var inspectionZonesShadowBuffer = tsMemory.Instance.InspectionZonesShadow;
                // The nothing-to-inspect popup needs a shadow zone buffer with a non-zero size and
                // a CheckIfNothingToInspect result of true.
                if ((inspectionZonesShadowBuffer.ColumnsInUse > 0 && inspectionZonesShadowBuffer.RowsInUse > 0) && CheckIfNothingToInspect(inspectionZonesShadowBuffer))
                {
                    m_StatusMessageService.PopupMessage(UserMessages.NOTHING_TO_INSPECT);
                }

                // Generation wrote into the shadow buffers. The zone buffer is toggled first, a
                // lane bookmark with the enabled state is added for each lane, and then the
                // min/max buffer is toggled.
                tsMemory.Instance.ToggleInspectionZonesBuffer();
                for (int laneIdx = 0; laneIdx < repeatSettings.Lanes.Length; laneIdx++)
                {
                    var lane = repeatSettings.Lanes[laneIdx];
                    m_DefectFileService.AddLaneInspectionBookmark(lane.Index, lane.Enabled);
                }
                tsMemory.Instance.ToggleMinMaxBuffer();

                // The published lanes and mask change only after a successful generation, so they
                // match the buffers just toggled.
                m_MinMaxImageLanes = repeatSettings.Lanes;
                m_MinMaxImageWebLanes = repeatSettings.WebLanes;
                m_DisabledLanesMask = repeatSettings.DisabledLanesMask;

                // Listeners receive the UseShadowBufferMinMax value read after the toggles.
                ShadowChanged(tsMemory.Instance.UseShadowBufferMinMax);
            }
            else
            {
                // On failure the repeat settings get back the lanes, web lanes and mask they had
                // before generation.
                repeatSettings.WebLanes = oldWebs;
                repeatSettings.Lanes = oldLanes;
                repeatSettings.DisabledLanesMask = oldDisabledLanesMask;

                // The failure popup appears once and then waits for confirmation.
                // ConfirmedNoMinMax is its callback and sets the flag again, so later failures are
                // silent until the user confirms.
                if (m_ConfirmedNoMinMax)
                {
                    m_ConfirmedNoMinMax = false;
                    m_StatusMessageService.PopupMessage(UserMessages.MIN_MAX_NOT_CREATED, ConfirmedNoMinMax, null, null, MessageButtons.Ok);
                }
            }

            MinMaxGenerationFinished();

            return generated;
        }

        /// <summary>
        /// True while the min/max failure popup may be shown. It is false from the moment the popup
        /// is shown until the user confirms it.
        /// </summary>
        bool m_ConfirmedNoMinMax = true;

        /// <summary>
        /// Generate min max for coarse inspection
        /// </summary>
        private bool CoarseMainGenerateMinMaxImagesAndInspectionZones(RepeatSettings repeatSettings)
        {
            // Builds per-channel min/max from the reference clone on the defect grid with the
            // light and colour tolerances into temporary buffers. It then erodes the min and
            // dilates the max into the shadow buffers. Any exception is logged and gives false,
            // and the finish message is logged either way.
            log.Info("Started generation of MinMax images and inspection zones for coarse inspection.");

            var defect = (IDefectInspectionSetting)repeatSettings[SettingsType.HRDefectInspection];
            var light = (ILightInspectionSetting)repeatSettings[SettingsType.HRLightInspection];
            var color = (IColorInspectionSetting)repeatSettings[SettingsType.HRColorInspection];
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];

            try
            {
                var minReferenceGrR = tsMemory.Instance.MinRefGrRGBShadow;
                var maxReferenceGrR = tsMemory.Instance.MaxRefGrRGBShadow;
                // The uniform light tolerance scale is always on for the coarse path.
                MinMaxCalculation.CalculateMinMaxOnCurrentBufferChannels(
                    aBuffer: tsMemory.Instance.mReferenceClone,
                    aMinReferenceBuffer: tsMemory.Instance.mMinRefGrRGBTmp,
                    aMaxReferenceBuffer: tsMemory.Instance.mMaxRefGrRGBTmp,
                    aGridSizeX: defect.GridX,
                    aGridSizeY: defect.GridY,
                    aLightToleranceRed: light.LightToleranceRed,
                    aLightToleranceGreen: light.LightToleranceGreen,
                    aLightToleranceBlue: light.LightToleranceBlue,
                    aUniformLightToleranceScale: true,//coarse inspection
                    aColorToleranceRed: color.ColorToleranceRed,
                    aColorToleranceGreen: color.ColorToleranceGreen,
                    aColorToleranceBlue: color.ColorToleranceBlue);

                //Surpress film
                nqMorph.ErodeRawRGBChannels(tsMemory.Instance.mMinRefGrRGBTmp, minReferenceGrR);
                // The erode and dilate steps read the temporary buffers and write the shadow
                // buffers.
                nqMorph.DilateRawRGBChannels(tsMemory.Instance.mMaxRefGrRGBTmp, maxReferenceGrR);

                // Create defect, light and color zones...
                m_RepeatInspection.ZoneInfo = new InspectionZonesInfo(repeatSettings, tsMemory.Instance.InspectionZonesShadow);

                // With debug images on, the min and max channels and the zone map are saved under
                // fixed names in the debug directory, overwriting earlier files.
                if (inspection.GenerateDebugImages)
                {
                    nqUtilities.SaveRGBBuffers(minReferenceGrR, Directories.PathDebug, Files.MinRedFileName, Files.MinGreenFileName, Files.MinBlueFileName);
                    nqUtilities.SaveRGBBuffers(maxReferenceGrR, Directories.PathDebug, Files.MaxRedFileName, Files.MaxGreenFileName, Files.MaxBlueFileName);
                    nqUtilities.SaveBuffer(m_RepeatInspection.ZoneInfo.InspectionZones, Directories.PathDebug, Files.GetInspectionZonesFileName(inspection.UseCoarseInspection, inspection.UseFineInspection));
                }

                return true; // Successfully created Min, Max and Zone images
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error generating MinMax images and inspection zones for coarse inspection.");
                return false;
            }
            finally
            {
                log.Info("Finished generation of MinMax images and inspection zones for coarse inspection.");
            }
        }

        /// <summary>
        /// Returns null when there is no reference. Otherwise it returns a new buffer sized to the
        /// reference selection width and rows, filled from FeatureMapByte. With subsampling on, the
        /// subsampled region is upsampled by the subsampling factors; otherwise the map is copied
        /// as it is. Example: 2048 reference columns at horizontal subsampling 2 read 1024 source
        /// columns.
        /// </summary>
        public ExclusiveNativeBuffer CreateUpsampledFeatureMap()
        {
            // Reads the inspection settings and the reference from the global registry, not from
            // any repeat settings.
            var inspection = (IInspectionSettings)JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Inspection];

            var referenceRepeatInfo = ((IReferenceImageService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.ReferenceImage]).ReferenceImageInfo;
            if (referenceRepeatInfo.IsEmpty)
                return null;

            //Create a buffer of the size of the current reference repeat. But, at the moment we are only interested in the width!
            var upsampledFeatureMap = new ExclusiveNativeBuffer("CreateUpsampledFeatureMap", referenceRepeatInfo.CurrentSelection.Width, referenceRepeatInfo.RowsInUse);
            if (inspection.SubsamplingIsEnabled)
            {
                var featureMapShadow = tsMemory.Instance.FeatureMapByte;
                var upsampler = new Upsampling();
                upsampler.Gray2GrayNN_cpu(featureMapShadow.MemoryPtr,
                                          featureMapShadow.Stride,
                                          new Rectangle(0, 0, (referenceRepeatInfo.ColumnsInUse / inspection.SubsamplingHorizontal), (referenceRepeatInfo.RowsInUse / inspection.SubsamplingVertical)),
                                          upsampledFeatureMap.MemoryPtr,
                                          upsampledFeatureMap.Stride,
                                          new Size(inspection.SubsamplingHorizontal, inspection.SubsamplingVertical));
            }
            else
            {
                upsampledFeatureMap.CopyContent(tsMemory.Instance.FeatureMapByte);
            }
            // The used size is set after filling, to the reference rows and the selection width.
            upsampledFeatureMap.RowsInUse = referenceRepeatInfo.RowsInUse;
            upsampledFeatureMap.ColumnsInUse = referenceRepeatInfo.CurrentSelection.Width;

            return upsampledFeatureMap;
        }

        // Please be advised that the name of this method may be misleading: It's not the minMax image that are generated from the feature map, it's the signed GrG/GrR/GrRB whose sign represents the feature map
        public void GenerateFeatureMapAndMinMaxImages(IEnumerable<nqShape> aSecondaryRegions, IRepeatSettings repeatSettings)
        {
            // Throws when the reference has no current selection. mReferenceClone must already
            // hold the subsampled reference; on the GenerateMinMaxImages path it is cloned before
            // generation starts.
            var referenceImage = repeatSettings.ReferenceImageInfo.CurrentSelection;
            if (referenceImage == null)
                throw new ArgumentNullException(nameof(referenceImage));

            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            var light = (ILightInspectionSetting)repeatSettings[SettingsType.HRLightInspection];
            var color = (IColorInspectionSetting)repeatSettings[SettingsType.HRColorInspection];

            // With subsampling, the Canny edges go into the downsampled byte map, which is then
            // upsampled into the full-size FeatureMapByteShadow below. The dword map is always the
            // full FeatureMapDWordShadow.
            var featureMapByteShadow = inspection.SubsamplingIsEnabled ? tsMemory.Instance.FeatureMapByteShadowDownsampled : tsMemory.Instance.FeatureMapByteShadow;
            var featureMapDwordShadow = tsMemory.Instance.FeatureMapDWordShadow;
            EdgeDetection(tsMemory.Instance.mReferenceClone, featureMapByteShadow, featureMapDwordShadow, inspection.GenerateDebugImages);

            #region Feature Map

            #region Upsampling
            if (inspection.SubsamplingIsEnabled)
            {
                // The full-size copy takes its used columns and rows from the reference selection,
                // not from the upsampled product.
                var featureMapByteShadowOriginalCopy = tsMemory.Instance.FeatureMapByteShadow;
                var upsampler = new Upsampling();
                upsampler.Gray2GrayNN_cpu(featureMapByteShadow.MemoryPtr,
                                          featureMapByteShadow.Stride,
                                          new Rectangle(0, 0, featureMapByteShadow.ColumnsInUse, featureMapByteShadow.RowsInUse),
                                          featureMapByteShadowOriginalCopy.MemoryPtr,
                                          featureMapByteShadowOriginalCopy.Stride,
                                          new Size(inspection.SubsamplingHorizontal, inspection.SubsamplingVertical));
                featureMapByteShadowOriginalCopy.ColumnsInUse = referenceImage.ColumnsInUse;
                featureMapByteShadowOriginalCopy.RowsInUse = referenceImage.RowsInUse;
            }
            #endregion

            // referenceAvgSigned receives the signed channels of the preprocessed reference.
            // referenceTemp (mReferenceCloneCopy) holds that preprocessed reference after blurring
            // or copying.
            var referenceAvgSigned = tsMemory.Instance.AvgRefGrRGBShadow;

            var referenceTemp = tsMemory.Instance.mReferenceCloneCopy;

            #region TextInspection blurring
            var textInspectionControl = TextInspectionControl.Instance;
            // Text and texture controls build their zones from the reference selection and the
            // secondary regions before any blurring.
            textInspectionControl.GenerateInspectionZones(referenceImage, aSecondaryRegions);
            #endregion TextInspection blurring

            #region TextureInspection blurring
            var textureInspectionControl = TextureInspectionControl.Instance;
            textureInspectionControl.GenerateInspectionZones(referenceImage, aSecondaryRegions);
            #endregion TextureInspection blurring

            //All inspections with a blurred reference?
            var antialiasedEdgeLocationAccuracy = inspection.EdgeTolerantMode;

            // With blurring on, EdgeTolerantMode blurs the whole clone; otherwise the AndMap
            // variant also takes the dword feature map. With blurring off, the clone is copied
            // unchanged, so referenceTemp is always filled before the channel split.
            if (inspection.EnableBlurring)
            {
                //Blurring
                if (antialiasedEdgeLocationAccuracy)
                {
                    nqAlgorithms.fastBlur3x3BGRA(tsMemory.Instance.mReferenceClone, referenceTemp);
                }
                else
                {
                    nqAlgorithms.fastBlur3x3BGRAWithAndMap(featureMapDwordShadow, tsMemory.Instance.mReferenceClone, referenceTemp);
                }

                if (textInspectionControl.IsActive)
                {
                    //re-copy text-zones because text-zones are not inspected with blurred reference image
                    if (!textInspectionControl.ApplyBlurring)
                    {
                        foreach (var zone in textInspectionControl.GetZones())
                        {
                            // Text zones are copied between the clone and referenceTemp using each
                            // zone's downsampled text rectangle. This happens only with blurring
                            // on, text inspection active and text blurring off.
                            tsMemory.Instance.mReferenceClone.CopyRectangle(referenceTemp, zone.FeatureDetection.TextZoneDownsampled);
                        }
                    }
                }
            }
            else
            {
                ExclusiveNativeBuffer.CloneData(
                    tsMemory.Instance.mReferenceClone,
                    referenceTemp);
            }

            // Active texture zones write their own preprocessed subsampled reference into
            // referenceTemp, with or without blurring.
            if (textureInspectionControl.IsActive)
            {
                foreach (var zone in textureInspectionControl.GetZones())
                {
                    zone.TextureInspection.CopyToReferencePreprocessedSubsampled(referenceTemp);
                }
            }

            if (antialiasedEdgeLocationAccuracy)
            {
                //get gGreen (Green minus Gray) from full color input reference clone
                nqAlgorithms.fastBGRASplitToGrGSignedByte(referenceTemp, referenceAvgSigned, inspection.RGB_to_Grayscale_WeightForRedChannel, inspection.RGB_to_Grayscale_WeightForGreenChannel, inspection.RGB_to_Grayscale_WeightForBlueChannel);
            }
            else
            {
                //get gRed and gGreen and gBlue for Red, Green and Blue images, respectively
                nqAlgorithms.fastBGRASplitToGrBGRSignedByte(referenceTemp, referenceAvgSigned, inspection.RGB_to_Grayscale_WeightForRedChannel, inspection.RGB_to_Grayscale_WeightForGreenChannel, inspection.RGB_to_Grayscale_WeightForBlueChannel);
            }

            // The general pass, and then the text and texture passes, all write the same min/max
            // shadow buffers with the same temporaries. Their order therefore decides which result
            // remains where they overlap. Only the general pass receives the erosion and dilation
            // radii.
            var erosionDilationSettings = m_InspectionService.CurrentErosionDilationSettings;
            var minReferenceGrRGB = tsMemory.Instance.MinRefGrRGBShadow;
            var maxReferenceGrRGB = tsMemory.Instance.MaxRefGrRGBShadow;
            // The GrG variant, used in EdgeTolerantMode, takes only red and green tolerances. The
            // GrRGB variant takes gray, red, green and blue tolerances.
            if (antialiasedEdgeLocationAccuracy) m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                    repeatSettings,
                    null, // Do not profile time at all
                    referenceTemp,
                    minReferenceGrRGB,
                    maxReferenceGrRGB,
                    tsMemory.Instance.mMinRefGrRGBTmp,
                    tsMemory.Instance.mMaxRefGrRGBTmp,
                    erosionDilationSettings.ReferenceImageErosionRadiusX,
                    erosionDilationSettings.ReferenceImageErosionRadiusY,
                    erosionDilationSettings.ReferenceImageDilationRadiusX,
                    erosionDilationSettings.ReferenceImageDilationRadiusY,
                    light.LightToleranceRed,
                    light.LightToleranceGreen,
                    color.ColorToleranceRed,
                    color.ColorToleranceGreen);
            else m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                    repeatSettings,
                    null, // Do not profile time at all
                    referenceTemp,
                    minReferenceGrRGB,
                    maxReferenceGrRGB,
                    tsMemory.Instance.mMinRefGrRGBTmp,
                    tsMemory.Instance.mMaxRefGrRGBTmp,
                    erosionDilationSettings.ReferenceImageErosionRadiusX,
                    erosionDilationSettings.ReferenceImageErosionRadiusY,
                    erosionDilationSettings.ReferenceImageDilationRadiusX,
                    erosionDilationSettings.ReferenceImageDilationRadiusY,
                    light.LightToleranceGray,
                    light.LightToleranceRed,
                    light.LightToleranceGreen,
                    light.LightToleranceBlue,
                    color.ColorToleranceGray,
                    color.ColorToleranceRed,
                    color.ColorToleranceGreen,
                    color.ColorToleranceBlue);

            //text inspections just want to detect characters as typos, colour spots, spitefuls...
            if (textInspectionControl.IsActive)
            {
                // Text pass: the same signed min/max creation, with the tolerances from the text
                // inspection settings in place of the general ones.
                if (antialiasedEdgeLocationAccuracy)
                {
                    m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                            repeatSettings,
                            null, // Do not profile time at all
                            referenceTemp,
                            minReferenceGrRGB,
                            maxReferenceGrRGB,
                            tsMemory.Instance.mMinRefGrRGBTmp,
                            tsMemory.Instance.mMaxRefGrRGBTmp,
                            textInspectionControl.Settings.LightTolerances.Red,
                            textInspectionControl.Settings.LightTolerances.Green,
                            textInspectionControl.Settings.ColorTolerances.Red,
                            textInspectionControl.Settings.ColorTolerances.Green);
                }
                else
                {
                    m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                        repeatSettings,
                        null, // Do not profile time at all
                        referenceTemp,
                        minReferenceGrRGB,
                        maxReferenceGrRGB,
                        tsMemory.Instance.mMinRefGrRGBTmp,
                        tsMemory.Instance.mMaxRefGrRGBTmp,
                        textInspectionControl.Settings.LightTolerances.Gray,
                        textInspectionControl.Settings.LightTolerances.Red,
                        textInspectionControl.Settings.LightTolerances.Green,
                        textInspectionControl.Settings.LightTolerances.Blue,
                        textInspectionControl.Settings.ColorTolerances.Gray,
                        textInspectionControl.Settings.ColorTolerances.Red,
                        textInspectionControl.Settings.ColorTolerances.Green,
                        textInspectionControl.Settings.ColorTolerances.Blue);
                }
            }

            if (textureInspectionControl.IsActive)
            {
                // Texture pass: like the text pass, but it also passes the texture control
                // instance and uses the texture inspection tolerances.
                if (antialiasedEdgeLocationAccuracy)
                {
                    m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                        repeatSettings,
                        TextureInspectionControl.Instance,
                        null, // Do not profile time at all
                        referenceTemp,
                        minReferenceGrRGB,
                        maxReferenceGrRGB,
                        tsMemory.Instance.mMinRefGrRGBTmp,
                        tsMemory.Instance.mMaxRefGrRGBTmp,
                        textureInspectionControl.Settings.LightTolerances.Red,
                        textureInspectionControl.Settings.LightTolerances.Green,
                        textureInspectionControl.Settings.ColorTolerances.Red,
                        textureInspectionControl.Settings.ColorTolerances.Green);
                }
                else
                {
                    m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                        repeatSettings,
                        TextureInspectionControl.Instance,
                        null, // Do not profile time at all
                        referenceTemp,
                        minReferenceGrRGB,
                        maxReferenceGrRGB,
                        tsMemory.Instance.mMinRefGrRGBTmp,
                        tsMemory.Instance.mMaxRefGrRGBTmp,
                        textureInspectionControl.Settings.LightTolerances.Gray,
                        textureInspectionControl.Settings.LightTolerances.Red,
                        textureInspectionControl.Settings.LightTolerances.Green,
                        textureInspectionControl.Settings.LightTolerances.Blue,
                        textureInspectionControl.Settings.ColorTolerances.Gray,
                        textureInspectionControl.Settings.ColorTolerances.Red,
                        textureInspectionControl.Settings.ColorTolerances.Green,
                        textureInspectionControl.Settings.ColorTolerances.Blue);
                }
            }

            // Additionally create the liveImage minMax images for text inspection if needed
            if (textInspectionControl.IsActive || textureInspectionControl.IsActive)
            {
                // Copy ReferenceMinMax to LiveMinMax
                minReferenceGrRGB.Clone(tsMemory.Instance.mMinLiveGrRGB);
                // The live min/max buffers are cloned after all passes, so they include the text
                // and texture results. This happens only when one of those inspections is active.
                maxReferenceGrRGB.Clone(tsMemory.Instance.mMaxLiveGrRGB);
            }

            if (inspection.GenerateDebugImages)
            {
                // The debug output uses fixed file names in the debug directory and is overwritten
                // on each generation. The multichannel saves take a channel-numbered name pattern.
                nqUtilities.SaveBuffer(tsMemory.Instance.mReferenceClone, Directories.PathDebug, "mReferenceClone.bmp");
                nqUtilities.SaveBuffer(tsMemory.Instance.mReferenceCloneCopy, Directories.PathDebug, "mReferenceCloneCopy.bmp");
                nqUtilities.SaveMultichannelColorBuffers(referenceAvgSigned, Directories.PathDebug, "AvgRef_{0}.bmp");
                nqUtilities.SaveMultichannelColorBuffers(minReferenceGrRGB, Directories.PathDebug, "MinRef_{0}.bmp");
                nqUtilities.SaveMultichannelColorBuffers(maxReferenceGrRGB, Directories.PathDebug, "MaxRef_{0}.bmp");

                featureMapByteShadow.AsGrayscaleToBitmap().Save(Path.Combine(Directories.PathDebug, Files.HRInspectionFeatureMapFileName));
            }
            #endregion
        }

        /// <summary>
        /// Generates MinMax and Zones according to the features of LGI, DGI and CGI
        /// </summary>
        /// <returns>bool representing success</returns>
        public bool GenerateMinMaxImagesAndInspectionZonesMultipleZones(IRepeatSettings repeatSettings)
        {
            // Builds the 32-bit zone map in layers, later layers overwriting or removing earlier
            // ones. The order is lane defaults, secondary shapes, auto-matrix when a zone type is
            // set, matrix shapes, cleared camera seams, primary zones, no-inspection masks,
            // auto-matrix when the zone type is None, and boundary clearing. The map is then
            // compressed into the byte buffer. The method returns true or throws, and
            // FineMainGenerateMinMaxImagesAndInspectionZones turns a throw into false.
            var zones = (ZoneSettings)repeatSettings[SettingsType.Zone];
            var secondaryZones = zones.SecondaryZones;
            var matrixZones = zones.MatrixZones;

            var referenceRepeatInfo = repeatSettings.ReferenceImageInfo;
            var currentSelection = referenceRepeatInfo.CurrentSelection;
            // The exception reports the parameter name referenceImage for a missing current
            // selection.
            if (currentSelection is null)
                throw new ArgumentNullException("referenceImage");

            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            var camera = (IStripeCameraSettings)repeatSettings[SettingsType.StripeCamera];
            var scanMode = (IScanModeInspectionSetting)repeatSettings[SettingsType.ScanModeInspection];
            var autoMatrix = (IZoneProcessingAutoMatrixDetectionSystemSettings)repeatSettings[SettingsType.AutoMatrixDetection];

            // The feature map and the signed min/max come first. The used size of mReferenceClone
            // then sizes the zone buffers and the compression.
            GenerateFeatureMapAndMinMaxImages(secondaryZones, repeatSettings);
            var zoneProcessingControl = tsProductionData.Instance.ZoneProcessing;
            var rowsInUse = tsMemory.Instance.mReferenceClone.RowsInUse;
            var columnsInUse = tsMemory.Instance.mReferenceClone.ColumnsInUse;

            // The primary byte buffer is cleared here; the 32-bit zone buffer is not.
            GetZoneBuffers(out var inspectionZones, out var primaryZonesBufferByte, columnsInUse, rowsInUse);


            #region Set default inspection zones colors and priorities

            m_RepeatInspection.ZoneInfo = new InspectionZonesInfo(repeatSettings, inspectionZones);


            #region Debug output
            // The counter numbers the debug snapshots in step order.
            int debugImageCounter = 0;
            //Start by creating a buffer full of colors to denote the inspection region
            zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_lanes.bmp");

            #endregion


            // Insert secondary zones
            if (secondaryZones != null)
                foreach (var nqShape in secondaryZones)
                {
                    // Each secondary shape is downsampled to the inspection resolution, painted
                    // with the secondary zone colour and inserted into the map. The mask is
                    // disposed after use.
                    using (var mask = nqShape.GetMaskDownsampled(inspection))
                    {
                        mask.Color = nqConst.BitMaskColorInspectionZoneSecondary;

                        mask.Apply(inspectionZones, nqMaskMethod.InsertTo);
                    }
                }

            zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterSecondaryApplied.bmp");

            //Insert auto-matrix zones, if any
            if (autoMatrix.ZoneType != ZoneType.None)
            {

                // With a zone type set, auto-matrix data goes in before the matrix shapes, so
                // matrix shapes can overwrite it. With ZoneType.None it is applied only after the
                // no-inspection masks.
                zoneProcessingControl.AutoMatrixDataToInspectionZones(inspectionZones);

                zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterAutoMatrixAppliedForSecondaryOrMatrix.bmp");

            }
            // Insert matrix zones
            if (matrixZones != null)
                foreach (var nqShape in matrixZones)
                {
                    using (var mask = nqShape.GetMaskDownsampled(inspection))
                    {
                        mask.Color = nqConst.BitMaskColorInspectionZoneMatrix;

                        mask.Apply(inspectionZones, nqMaskMethod.InsertTo);
                    }
                }

            zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterMatrixApplied.bmp");

            // Clears a band around each border between adjacent camera stripes, but not after the
            // last camera. Example: two stripes of 2048 pixels, radius 16 and horizontal
            // subsampling 2 give a border at 2048, x 2032 and width 32. The cleared band then
            // starts at column 1016, is 16 columns wide and covers all rows.
            if (inspection.CameraIntersectionExclusionRegionRadius > 0)
            {
                //Clear lines at camera intersection
                int cameraStripeBorder = 0;
                var cameraSequence = camera.CameraIDSequenceForCopyStripe;
                for (int idx = 0; idx < cameraSequence.Length - 1; idx++)
                {
                    int cameraId = cameraSequence[idx];
                    cameraStripeBorder += scanMode.StripeWidthNumberOfUsedPixels[cameraId];
                    var overLap_x = cameraStripeBorder - inspection.CameraIntersectionExclusionRegionRadius;
                    var overLap_width = 2 * inspection.CameraIntersectionExclusionRegionRadius;
                    var borderRoi = new Rectangle(overLap_x / inspection.SubsamplingHorizontal, 0, overLap_width / inspection.SubsamplingHorizontal, rowsInUse);
                    inspectionZones.Clear(borderRoi);
                }

                zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterCameraIntersection.bmp");
            }

            // Copy primary zones to inspection buffer now using their actual priorities and colors
            zoneProcessingControl.CopyZonesToInspectionBuffer(inspectionZones, referenceRepeatInfo, repeatSettings);

            zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_pixelMapZones.bmp");

            // Insert 'no inspection' zones
            if (zones.NoInspectionZones != null)
                foreach (var nqShape in zones.NoInspectionZones)
                {
                    using (var mask = nqShape.GetMaskDownsampled(inspection))
                    {
                        // No-inspection shapes are applied after the primary zones are copied, so
                        // they remove zone pixels from every earlier layer.
                        nqMaskBuffer.ApplyMask(inspectionZones, nqMaskMethod.RemoveFromZonesProcessing, mask);
                    }
                }

            zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterMaskApplied.bmp");

            if (autoMatrix.ZoneType == ZoneType.None)
            {
                zoneProcessingControl.AutoMatrixDataToInspectionZones(inspectionZones);

                zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterAutoMatrixAppliedForMask.bmp");

            }
            // Pixels outside the leftmost and rightmost bounds recorded in ZoneInfo are cleared
            // last, after every zone layer.
            nqZoneProcessing.ClearOutOfBoundaryPixelsOnInspectionZones(inspectionZones,
                                                                       m_RepeatInspection.ZoneInfo.LeftMost,
                                                                       m_RepeatInspection.ZoneInfo.RightMost,
                                                                       3);

            zoneProcessingControl.DebugSaveImageFromBuffer(inspectionZones, $"GenMinMax_InspectionZones_{++debugImageCounter}_AfterClearOutOfBoundaryPixels.bmp");

            #region Create tri-state buffer (1 byte per pixel)
            // Compression runs last, so the byte buffer reflects every layer at columnsInUse by
            // rowsInUse.
            m_RepeatInspection.FineInspection.ColorToByteCompression(inspectionZones, primaryZonesBufferByte, columnsInUse, rowsInUse, false);
            zoneProcessingControl.DebugSaveImageFromCompressedBuffer(primaryZonesBufferByte, "GenMinMax_iPrimaryInspectionZonesByte.bmp", true);
            #endregion

            if (inspection.GenerateDebugImages)
                nqUtilities.SaveBuffer(inspectionZones, Directories.PathDebug, Files.GetInspectionZonesFileName(inspection.UseCoarseInspection, inspection.UseFineInspection));
            #endregion


            return true;
        }

        /// <summary>
        /// Generate min max for fine inspection
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool FineMainGenerateMinMaxImagesAndInspectionZones(RepeatSettings repeatSettings)
        {
            // Wraps the multi-zone generation. Any exception is logged and reported as false, and
            // the finish message is logged either way. On .NET Framework the attribute lets this
            // catch also receive corrupted-state exceptions such as access violations.
            log.Info("Started generation of MinMax images and inspection zones for fine inspection.");

            try
            {
                return GenerateMinMaxImagesAndInspectionZonesMultipleZones(repeatSettings);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error generating MinMax images and inspection zones for fine inspection.");
                return false;
            }
            finally
            {
                log.Info("Finished generation of MinMax images and inspection zones for fine inspection.");
            }
        }

        #region Get Zone Buffers
        /// <summary>
        /// Makes sure that the buffers are ready for synthetic reference and return them
        /// </summary>
        /// <param name="inspectionZones">32bpp buffer holding the zones. They are not yet compressed or sorted by priority</param>
        /// <param name="primaryZonesBufferByte">8bpp buffer, indirectly indicating the primary zones</param>
        private static void GetZoneBuffers(out ExclusiveNativeBuffer inspectionZones, out ExclusiveNativeBuffer primaryZonesBufferByte, int columnsInUse, int rowsInUse)
        {
            //For the average case, we need the 32bpp version of inspection zones (it gets compressed later on)
            //For 'no feature' gathering, we need the 1~8bpp primary zones buffer (if no 32bpp buffer exists)
            inspectionZones = tsMemory.Instance.InspectionZonesShadow;
            // Both buffers are shadow buffers, written during generation and switched with the
            // active ones only by the toggles in GenerateMinMaxImages.
            primaryZonesBufferByte = tsMemory.Instance.PrimaryInspectionZonesShadowByte;
            primaryZonesBufferByte.Clear();
        }
        #endregion Get Zone Buffers

        /// <summary>
        /// Runs Canny edge detection of the reference into the byte map and the dword map at offset
        /// (0,0). With debug images on, both maps are saved as PNG files in the debug directory,
        /// overwriting earlier ones.
        /// </summary>
        private static void EdgeDetection(ExclusiveNativeBuffer referenceImage, ExclusiveNativeBuffer byteMap, ExclusiveNativeBuffer dwordMap, bool debugImages)
        {
            tsProductionData.Instance.CannyFeatureDetector.DetectCannyEdges(referenceImage, byteMap, dwordMap, new Point());

            if(debugImages)
            {
                using (var byteMapBitmap = new Brilato.Core.ImageProcessing.Image(byteMap.AsGrayscaleToBitmap(), "temp"))
                    byteMapBitmap.Save(Path.Combine(Directories.PathDebug, "featureMapByte.png"));
                using (var dwordMapBitmap = new Brilato.Core.ImageProcessing.Image(dwordMap.ToBitmap(), "temp"))
                    dwordMapBitmap.Save(Path.Combine(Directories.PathDebug, "featureMapDword.png"));
            }
        }

        /// <summary>
        /// Returns false at once when any feature has active zones. Otherwise it reads the buffer
        /// as 32-bit pixels and reports empty only when each pixel has zero low 24 bits. The scan
        /// stops at the first non-zero pixel.
        /// </summary>
        private unsafe bool CheckIfNothingToInspect(ExclusiveNativeBuffer inspectionZonesBuffer)
        {
            bool allZonesEmpty = true;
            if (m_FeatureControl.HasActiveZones())
                return false;

            IntPtr mInspectionZones = inspectionZonesBuffer.MemoryPtr;
            uint* pDstZones = (uint*)mInspectionZones.ToPointer();
            for (int i = 0; allZonesEmpty && (i < inspectionZonesBuffer.Height); i++)
                for (int j = 0; allZonesEmpty && (j < inspectionZonesBuffer.Width); j++)
                {
                    allZonesEmpty &= ((*pDstZones++ & 0x00ffffff) == 0);
                }

            return allZonesEmpty;
        }

        /// <summary>
        /// Callback of the min/max failure popup; it allows the popup to appear again on the next
        /// failure.
        /// </summary>
        private void ConfirmedNoMinMax()
        {
            m_ConfirmedNoMinMax = true;
        }

        /// <summary>
        /// Adds one repeat per call to the traversing-camera reference sequence while a sequence is
        /// requested, no reference was just taken and an LED code is pending. The first image
        /// records the snapshot top line and the LED code. Every image is appended and counted.
        /// When the count reaches the number of labels on the cylinder, the sequence is raised as
        /// complete and the count is reset; otherwise a partial sequence is raised.
        /// </summary>
        private void TakeReferenceImageSequence(ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot,
                                                        IRepeatSettings repeatSettings,
                                                        bool newReferenceImageTaken)
        {
            // The LED search runs before the check below, so a code found on this repeat already
            // lets this repeat join the sequence.
            var sm = (IScanModeInspectionSetting)repeatSettings[SettingsType.ScanModeInspection];
            //SearchForLEDs
            int ledCode = SearchForLEDs(repeatSettings, newReferenceImageTaken);
            {
                //If: (TakeNewReferenceImageSequence & !newReferenceImageTaken & IsLedCodeWithinLines)...
                if ((tsTCProductionData.Instance.TakeNewReferenceImageSequence && !newReferenceImageTaken && IsLedCodeWithinLinesRecentlyFound)
                    && (tsTCProductionData.Instance.TakeNewReferenceImageSequence && !newReferenceImageTaken && IsLedCodeWithinLinesRecentlyFound))
                {
                    var imageAcquistion = (IImageAcquisitionSettings)repeatSettings[SettingsType.ImageAcquisition];
                    var firstImage = tsTCProductionData.Instance.CurrentReferenceImageSequenceLength == 0;
                    // With 4 labels, calls at counts 0, 1 and 2 skip one corrected repeat height.
                    // The call at count 3 is the last and skips the corrected distance between
                    // images; after its increment the count 4 completes the sequence.
                    var lastImage = tsTCProductionData.Instance.CurrentReferenceImageSequenceLength >= imageAcquistion.TraversingCamera_NumberOfLabelsOnCylinder - 1;
                    var skip = lastImage ? imageAcquistion.TraversingCamera_CorrectedDistanceBetweenImages_StripeCameraLines : imageAcquistion.CameraRepeatHeightCorrected_lines;// Ensuring that the last repeat of each sequence has contains a full repeat reference and thus, can be aligned properly
                    if (firstImage)
                    {
                        sequence_StripedBitmapRingBufferSnapshot_TopLine_Repeat = stripedBitmapRingBufferSnapshot.TopLine;
                        sequence_StripedBitmapRingBufferSnapshot_TopLine_LedCode = ledCode;
                    }

                    // The appender updates sequence_RowsInUse through the ref argument, and that
                    // value is passed with every event.
                    nqUtilities.AppendBufferContinuousSkip(firstImage, lastImage, skip, ref sequence_RowsInUse);
                    tsTCProductionData.Instance.IncrementReferenceImageSequenceLength();

                    //If: (currentReferenceImageSequenceLength >= numberOfLabelsOnCylinder)
                    if (tsTCProductionData.Instance.CurrentReferenceImageSequenceLength >= imageAcquistion.TraversingCamera_NumberOfLabelsOnCylinder)
                    {
                        if (!tsTCProductionData.Instance.IsContinuousTakeNewReferenceImageSequence)
                        {
                            // Outside continuous mode the trigger positions are cleared once the
                            // sequence is complete.
                            tsTCProductionData.Instance.TriggerAbsolutePositions_lines.Clear();
                        }

                        // The found flag stays set over all images of one sequence and is cleared
                        // only here or on discard, so the next sequence starts with a new LED
                        // search.
                        IsLedCodeWithinLinesRecentlyFound = false;

                        SystemProvider.Instance.TraversingCamera.RaiseImageSequenceReadyEvent(tsMemory.Instance.mReferenceImageSequence, //Transfer data to secondaryImageSequence
                                                                                                tsTCProductionData.Instance.CurrentReferenceImageSequenceLength,
                                                                                                imageAcquistion.TraversingCamera_NumberOfLabelsOnCylinder,
                                                                                                true,
                                                                                                tsMemory.Instance.StripedBitmapRingBuffer,
                                                                                                (int)sequence_StripedBitmapRingBufferSnapshot_TopLine_Repeat,
                                                                                                sequence_StripedBitmapRingBufferSnapshot_TopLine_LedCode,
                                                                                                sequence_RowsInUse,
                                                                                                sm.StripeWidthTotalNumberOfUsedPixels);
                        if (!tsTCProductionData.Instance.IsContinuousTakeNewReferenceImageSequence)
                        {
                            // Outside continuous mode, a complete sequence also ends the request.
                            // In continuous mode, the next LED code starts a new sequence.
                            tsTCProductionData.Instance.TakeNewReferenceImageSequence = false;
                        }
                        tsTCProductionData.Instance.ResetReferenceImageSequenceLength();
                    }
                    else //currentReferenceImageSequenceLength < numberOfLabelsOnCylinder
                    {
                        SystemProvider.Instance.TraversingCamera.RaiseImageSequenceReadyEvent(tsMemory.Instance.mReferenceImageSequence,
                                                                                                tsTCProductionData.Instance.CurrentReferenceImageSequenceLength,
                                                                                                imageAcquistion.TraversingCamera_NumberOfLabelsOnCylinder,
                                                                                                false,
                                                                                                tsMemory.Instance.StripedBitmapRingBuffer,
                                                                                                (int)sequence_StripedBitmapRingBufferSnapshot_TopLine_Repeat,
                                                                                                sequence_StripedBitmapRingBufferSnapshot_TopLine_LedCode,
                                                                                                sequence_RowsInUse,
                                                                                                sm.StripeWidthTotalNumberOfUsedPixels);
                    }
                }
                //If: (TakeNewReferenceImageSequence & !newReferenceImageTaken && IsLedCodeWithinLines)...
            }
        }

        /// <summary>
        /// Searches only while no LED code is pending, a sequence is requested and no reference was
        /// just taken. It returns -1 when no search runs. The position checked is processed lines
        /// plus CameraRepeatY plus the vertical registration, for example 50000 + 165 + 12 = 50177.
        /// The repeat length is rounded to whole lines.
        /// </summary>
        private int SearchForLEDs(IRepeatSettings repeatSettings, bool newReferenceImageTaken)
        {
            var ledCode = -1;
            if (!IsLedCodeWithinLinesRecentlyFound && tsTCProductionData.Instance.TakeNewReferenceImageSequence && !newReferenceImageTaken)
            {
                var stripeCameraSettings = (IScanModeInspectionSetting)repeatSettings[SettingsType.ScanModeInspection];
                var traversingNow = m_StatisticsService.ProcessedLines + m_ReferenceImageService.CameraRepeatY + m_RepeatRegistration.Registration.RegY;
                IsLedCodeWithinLinesRecentlyFound = nqTraversingCameraCode.Instance.IsLedCodeWithinLines(tsTCProductionData.Instance.TriggerAbsolutePositions_lines,
                                                                                                            traversingNow,
                                                                                                            (int)Math.Round(m_InspectionService.RepeatLines),
                                                                                                            stripeCameraSettings.CameraStripeHeight_lines,
                                                                                                            out ledCode);
            }

            return ledCode;
        }
        #endregion

        //retrieve performance monitoring service
        private static IPerformanceMonitoringService PerfMonService { get { return (IPerformanceMonitoringService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.PerformanceMonitoring]; } }

        #region Members

        /// <summary>
        /// One logger shared by all instances of this class.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Lock used by DiscardReferenceImageSequence around its reset of the sequence state.
        /// </summary>
        private object takeNewReferenceImageSequenceLockObject = new object();

        #region Min Max
        private ILane[] m_MinMaxImageLanes;
        private IWebLane[] m_MinMaxImageWebLanes;
        private UInt32 m_DisabledLanesMask;
        #endregion

        #region Min max events
        /// <summary>
        /// Public delegate fields with no-op defaults, so they can be invoked without a null check.
        /// Assigning a new handler replaces the old one.
        /// </summary>
        public Action MinMaxGenerationStarted = () => { };
        public Action MinMaxGenerationFinished = () => { };
        public Action<bool> ShadowChanged = (bool b) => { };
        #endregion

        #region label detection
        /// <summary>
        /// Set when an LED code is found. It stays set across repeats until a sequence completes or
        /// is discarded.
        /// </summary>
        private bool IsLedCodeWithinLinesRecentlyFound;
        /// <summary>
        /// Snapshot top line and LED code saved from the first image of a sequence, plus the
        /// accumulated row count. All three are passed with every sequence event.
        /// </summary>
        private long sequence_StripedBitmapRingBufferSnapshot_TopLine_Repeat;
        private int sequence_StripedBitmapRingBufferSnapshot_TopLine_LedCode;
        private int sequence_RowsInUse;
        #endregion

        #region CrashDiagnostic
        /// <summary>
        /// Last reference CameraRepeatY seen by min/max generation; it starts at 0.
        /// </summary>
        private int m_LastCameraRepeatY;
        #endregion

        #region Services

        /// <summary>
        /// Each service is looked up from the registry once, when the object is created. A
        /// registration of another type makes its cast throw during construction.
        /// </summary>
        private TubeContracts.Hardware.ICameraInfoService m_cameraInfoService = (TubeContracts.Hardware.ICameraInfoService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.CameraInfo];
        private Brilato.Core.InspectionService m_InspectionService = (Brilato.Core.InspectionService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Inspection];
        private IReferenceImageProvider m_ReferenceImageService = (IReferenceImageProvider)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.ReferenceImage];
        private IStatusMessageService m_StatusMessageService = (IStatusMessageService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.StatusMessage];
        private DefectFileService m_DefectFileService = (DefectFileService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.DefectFile];
        private IRollCounterWriteService m_RollCounter = (IRollCounterWriteService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.RollCounter];
        private IStatisticsService m_StatisticsService = (IStatisticsService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Statistics];
        private SnapshotLaneService m_SnapshotLaneService = (SnapshotLaneService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.SnapshotLane];
        private LaneService m_LaneService = (LaneService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Lane];
        private TubeContracts.IO.IStorageService m_StorageService = (TubeContracts.IO.IStorageService)JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.Storage];
        /// <summary>
        /// Measurement settings are captured once at construction and used for distance monitoring
        /// zones during min/max generation.
        /// </summary>
        private MeasurementSettings m_MeasurementSettings = (MeasurementSettings)JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Measurement];
        #endregion

        #region Performance monitoring
        /// <summary>
        /// Average timer in microseconds (scale 1000000) for the coarse or fine min/max generation
        /// call.
        /// </summary>
        private IMeasure m_GenerateMinMaxImagesReference = PerfMonService.GetMeasure(MeasureType.AverageTimer, "GenerateMinMaxImagesRefernce", "µs", 1000000f, null, "NormalInspectionTask (Stripes Arrived)");
        #endregion

        /// <summary>
        /// Starts false, so an auto-matrix that is already enabled counts as just switched on at
        /// the first detection.
        /// </summary>
        private bool m_AutoMatrixWasEnabled = false;//To detect auto-matrix states transitions;


        //MinMaxCreation Data
        private RepeatRegistration m_RepeatRegistration;                           // Dependent (provides registration info)
        /// <summary>
        /// Receives the zone info from both generators and provides the fine-inspection min/max and
        /// compression routines.
        /// </summary>
        private RepeatInspection m_RepeatInspection;
        /// <summary>
        /// Resets on bad or excluded repeats, collects repeats until Ready, and builds the averaged
        /// min/max at each generation.
        /// </summary>
        private AveragingMinMaxCreator m_AveragingMinMaxCreator;                   // Dependent (Provides Averaging Mode)

        /// <summary>
        /// Supplies the active-zone check for the nothing-to-inspect test and the distance
        /// monitoring results window.
        /// </summary>
        private FeatureControl m_FeatureControl;
        #endregion
    }
}
