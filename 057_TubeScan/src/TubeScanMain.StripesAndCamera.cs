/*
 * Partial class members that subscribe the main form to settings, service and camera events, and
 * react to those events by pausing and reconfiguring the stripe and traversing cameras. They also
 * apply simulation metadata taken from the command line. processNewStripes consumes captured
 * stripe lines one repeat at a time, updates the counters and raises repeat-counter signals or a
 * repeat-overflow stop. LicenseConfigurations shows or hides form controls by license feature.
 * Camera changes follow a pause, reconfigure, resume pattern: tf_PauseSystem returns whether
 * acquisition was running, and tf_ResumeSystem restarts it only in that case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;

using JalbeNix.Utils;
using JalbeNix.Vision.Contracts;
using JalbeNix.Signaling;
using JalbeNix.Signaling.Interface;
using JalbeNix.ServiceRegistry;

using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using TubeContracts.Hardware;
using TubeContracts.Enums;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeContracts.Inspection.ReferenceImage;
using Brilato.Licensing;
using Brilato.Core;
using static Brilato.Core.SequentialTasks;

using TubeHardware;
using TubeTraverse;
using TubeSystem.Workflow.NetCounters;
using Native;

using TubeSpeedAlgorithms;
using TubeContracts.IO;
using TubeContracts.Infrastructure;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace TubeScan
{
    public partial class TubeScanMain
    {
        /// <summary>
        /// Reacts to only one inspection setting, passing the new parallel feed count to the
        /// algorithm object; every other property change is ignored here.
        /// </summary>
        private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumberOfParallelFeedsInAlgorithms")
                nqAlgorithms.NumberOfFeeds = m_InspectionSettings.NumberOfParallelFeedsInAlgorithms;
        }
        /// <summary>
        /// Forwards the request to the feature control unchanged, so the refresh logic lives there.
        /// </summary>
        private void OnRefreshVDPDebugImageSaverState()
        {
            m_featureControl.OnRefreshVDPDebugImageSaver();
        }
        /// <summary>
        /// A histogram position request is handled by recalculating the repeat zone.
        /// </summary>
        private void OnRefreshHistogramPositionRequested()
        {
            RefreshRepeatZone();
        }

        /// <summary>
        /// Subscribes every handler this form needs to system events, settings, services and order
        /// changes. Each call adds another subscription, so calling this more than once would run
        /// the handlers more than once per event.
        /// </summary>
        private void AttachToEvents()
        {
            // Reference image grab, sequence grab and sequence discard requests all arrive through
            // the SystemProvider singleton and are routed to the handlers in the event handling
            // region.
            SystemProvider.Instance.GrabNewReferenceImageEvent += SystemProvider_GrabNewReferenceImageEvent;
            SystemProvider.Instance.GrabNewReferenceImageSequenceEvent += SystemProvider_GrabNewReferenceImageSequenceEvent;
            SystemProvider.Instance.DiscardReferenceImageSequenceEvent += SystemProvider_DiscardReferenceImageSequenceEvent;
            (ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings).PropertyChanged += PlacementSettingsChanged;
            m_WebViewingSetting.PropertyChanged += OnChangedWebViewingSetting;
            SystemProvider.Instance.UpdateInfosEvent += SystemProvider_UpdateInfosEvent;
            SystemProvider.Instance.TraversingCamera.CylinderSettingsChangedEvent += TraversingCamera_CylinderSettingsChangedEvent;
            // The regular and the debug distance events share one handler, so both paths send the
            // cylinder height to the controller the same way.
            SystemProvider.Instance.TraversingCamera.SendDistanceBetweenImages += SendCylinderHeightToController;
            SystemProvider.Instance.TraversingCamera.DebugSendDistanceBetweenImages += SendCylinderHeightToController;
            SystemProvider.Instance.TraversingCamera.SetTriggerOffsetInMm += TraversingCamera_SetTriggerOffsetInMm;
            SystemProvider.Instance.TraversingCamera.ChangeTriggerOffsetInMm += TraversingCamera_ChangeTriggerOffsetInMm;
            m_StorageService.JobNameChanged += Production_CurrentlyLoadedJobNameChangedEvent;
            tsProductionData.EvtSetSkipStripe += Production_EvtSetSkipStripe;
            tsProductionData.EvtSetSimulationXOffset += Production_EvtSetSimulationXOffset;
            tsProductionData.EvtSetMissedTriggerAsEmergencyError += Production_EvtSetMissedTriggerAsEmergencyError;
            tsProductionData.InspectionHasRunOnLastRepeatChanged += Production_InspectionHasRunOnLastRepeatChanged;
            tsProductionData.MachineStoppedStateChanged += Production_MachineStoppedStateChanged;
            SystemProvider.Instance.RequestProductionStateChangeEvent += OnProductionStateChangeRequest;
            m_QLinkProductionService.StateChanged += ProductionStateManager_StateChanged;
            // A machine stop reported by the camera info service marks the machine as stopped and
            // schedules a timeout task.
            m_cameraInfoService.MachineStopped += NotifyMachineZeroSpeed;
            (ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader).CameraError += OnCameraError;
            (ServiceExtensions.Services[ServiceType.MeasureLane] as IMeasuredLanesService).ReferenceImageRequested += LaneService_ReferenceImageRequested;
            (ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService).AutoMatrixChanged += OnAutoMatrixChanged;
            m_DefectQueueService.Released += OnDefectQueueServiceReleased;
            m_PdfReportCreationViewModel.Confirmation += OnCreateReport;
            m_PdfReportService.ReportGeneratedAsync += OnPdfReportGeneratedAsync;
            m_DeltaEService.ZonesAccepted += OnVDPZonesAccepted;
            m_BarcodeService.ZonesAccepted += OnVDPZonesAccepted;
            m_NumberRecognitionService.ZonesAccepted += OnVDPZonesAccepted;
            // Only zone settings objects that implement INotifyPropertyChanged get the handler;
            // any other settings type in this list is skipped without an error.
            foreach (var featureZones in new[] { SettingsType.DeltaEZones, SettingsType.BarcodeZones, SettingsType.NumberRecognitionZones })
            {
                if (ServiceExtensions.Settings[featureZones] is INotifyPropertyChanged zoneSettings)
                    zoneSettings.PropertyChanged += OnFeatureZoneSettingsChanged;
            }
            ((INotifyPropertyChanged)ServiceExtensions.Settings).PropertyChanged += OnSettingsModified;
            m_ZoneSettings.PropertyChanged += OnZoneSettingsChanged;
            m_RegistrationSettings.PropertyChanged += OnRegistrationChanged;
            m_RollSettings.PropertyChanged += OnRollSettingsChanged;
            m_RollCounterSettings.PropertyChanged += GD_Settings_CountModeChanged;
            m_RollMapSettings.PropertyChanged += OnRollMapSettingsPropertyChanged;
            m_DefectQueueSettings.PropertyChanged += OnDefectQueueSettingsPropertyChanged;
            m_InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;
            m_ClearLabelInspectionSettings.PropertyChanged += OnClearLabelInspectionSettingsPropertyChanged;
            m_DefectViewEnhancementSettings.PropertyChanged += OnDefectViewEnhancementSettingsChanged;
            m_WebViewingSetting.PropertyChanged += OnWebViewingSettingsChanged;
            m_ImageAcquisitionSettings.PropertyChanged += OnImageAcquisitionSettingsChanged;
            m_ScanModeInspectionSettings.PropertyChanged += OnScanModeInspectionSettingsChanged;
            m_HardwareSettings.PropertyChanged += OnHardwareSettingsChanged;
            m_UISettings.PropertyChanged += OnUISettingsChanged;
            m_ReferenceImageService.ReferenceImagePresentChanged += OnReferenceImagePresentChanged;
            // Adds a machine-stopped handler that resets the min/max averaging.
            SubscribeForAveragingReset();
            // Order changes and position changes go to the same handler, so both refresh the order
            // state the same way. The delegate is cast through Invoker<IOrder> before it is
            // subscribed.
            m_OrderService.OrderChanged += (Action<IOrder>)(Invoker<IOrder>)new Action<IOrder>(OnOrderManagement_OrderChange);
            Order.PositionChanged += (Action<IOrder>)(Invoker<IOrder>)new Action<IOrder>(OnOrderManagement_OrderChange);
        }
        /// <summary>
        /// Runs before the cameras are initialised, so the encoder stripe offset and the expected
        /// camera count are already set when the devices are created.
        /// </summary>
        private void ApplySimulationMetaDataBeforeCameraInit()
        {
            // Acts only when the usesim switch is present on the command line; the pattern takes a
            // file name followed by two optional numbers.
            if (CommandLineParser.Arguments.Instance["usesim *(\\S+) *(\\d*) *(\\d*)"].IsSet)
            {
                if (CommandLineParser.UseSimArg.UseSimulation)
                {
                    (ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting).StripeCamera_EncoderStripeOffset_pulses = 0;
                    // With simulation active, a traversing camera is expected only when the
                    // TcGuiSimulation switch is also set. The expected count is then 2 cameras
                    // (stripe plus traversing) or 1.
                    m_HardwareSettings.TraversingCameraExpected = CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet;
                    m_HardwareSettings.ExpectedCameraCount = m_HardwareSettings.TraversingCameraExpected ? 2 : 1;
                }
            }
        }
        /// <summary>
        /// Copies repeat geometry from the simulation file metadata into the roll, hardware,
        /// scan-mode and viewing settings, then saves storage. It runs at most once per metadata
        /// set because MetaDataNotApplied gates it.
        /// </summary>
        private void ApplySimulationMetaData()
        {
            if (CommandLineParser.Arguments.Instance["usesim *(\\S+) *(\\d*) *(\\d*)"].IsSet)
            {
                SimulationSettings simulationSettings = ServiceExtensions.Settings[SettingsType.Simulation] as SimulationSettings;
                IStorageService storageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

                // The simulation file name is stored whenever the usesim switch is present, even
                // when simulation itself is not active.
                simulationSettings.FileName = CommandLineParser.UseSimArg.FileName;
                // If simulation is off, or the metadata has already been applied, the else branch
                // clears LastFileWithMetaData instead.
                if (CommandLineParser.UseSimArg.UseSimulation && simulationSettings.MetaDataNotApplied)
                {
                    AuxiliaryFunctions.Simulation.MetaData metaData = CommandLineParser.UseSimArg.SimulationMetaData;
                    // A repeat length of zero or less means the metadata carries no usable
                    // geometry. No settings are changed then, but the file is still recorded as
                    // the last one with metadata.
                    if (metaData.RepeatLength > 0)
                    {
                        IRollSettings rollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
                        IStripeCameraSettings stripeCameraSettings = ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
                        IScanModeInspectionSetting scanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
                        IWebViewingSettings webViewingSettings = ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;

                        rollSettings.PhysicalRepeatHeight_mm = metaData.RepeatLength;
                        m_HardwareSettings.StripeCameraResolutionMM = metaData.CameraResolution;
                        scanModeInspectionSettings.HeightCompensationFactor = metaData.HeightCompensation;
                        // Padding of zero on both sides with the used pixel count as width, so the
                        // processed width equals the pixel count stored with the recording.
                        scanModeInspectionSettings.SetPadding(0, 0, metaData.NumberOfUsedPixel); // Set appropriate Width
                        stripeCameraSettings.UseWhiteBalance = false;
                        webViewingSettings.MirrorLeftRight = false;
                        webViewingSettings.MirrorUpDown = false;
                        webViewingSettings.RotateLiveImage = false;
                        IDeviceLoader devLoader = ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader;
                        // The main window becomes movable only when the device loader reports no
                        // attached devices, that is, when the simulation runs without hardware.
                        m_UISettings.MovableMainWindow = !devLoader.GetAttachedDevices(true).Any();
                        m_StripeCameraSettings.UseDirectDebayering = false;
                        UpdateRepeatInfo();
                    }
                    // Recording the file name keeps MetaDataNotApplied from reapplying the same
                    // metadata on later starts.
                    simulationSettings.LastFileWithMetaData = CommandLineParser.UseSimArg.FileName;
                }
                else
                {
                    simulationSettings.LastFileWithMetaData = string.Empty;
                }
                // Storage is saved whenever the usesim switch is present, so the file name and any
                // applied metadata persist.
                storageService.Save();
            }
        }
        /// <summary>
        /// Any web viewing setting change pauses acquisition, deactivates inspection, reapplies
        /// mirroring, the AOI, color correction and encoder direction to the stripe cameras, and
        /// then decides whether the reference image can be kept.
        /// </summary>
        private void OnChangedWebViewingSetting(object sender, PropertyChangedEventArgs e)
        {
            // Remembers whether the stripe camera was running, so tf_ResumeSystem restarts it only
            // in that case.
            bool resumeAcquisition = tf_PauseSystem();
            m_InspectionService.DeactivateInspection("WebViewingSettingsChanged");

            m_WebViewingSetting.MirrorLeftRight = m_WebViewingSetting.MirrorLeftRight;
            m_WebViewingSetting.MirrorUpDown = m_WebViewingSetting.MirrorUpDown;
            m_WebViewingSetting.RotateLiveImage = m_WebViewingSetting.RotateLiveImage;
            m_WebViewingSetting.InvertEncoderDirection = m_WebViewingSetting.InvertEncoderDirection;

            // The order matters: the mirror flags are set first, because the AOI and the color
            // correction both read the mirror settings.
            tf_uEyeSetLeftRightMirrorForStripeCameras();
            tf_uEyeSetUpDownMirrorForStripeCameras();
            tf_uEyeInitStripeAOI();
            tf_uEyeCalculateColorCorr();
            // The service takes a forward-direction flag, so an inverted encoder setting of true
            // is passed as false.
            m_IOControlService.SetEncoderDirection(!m_WebViewingSetting.InvertEncoderDirection);

            IReferenceRepeatInfo info = m_ReferenceImageService.ReferenceImageInfo;

            // Only a rotation change can keep the reference image: the measurement settings are
            // rotated to the reference rows and current width, and the monitoring zones,
            // measurement data, reference image and repeat zone are rebuilt. Without a reference
            // image there is nothing to rotate, so it is discarded.
            if (e.PropertyName == "RotateLiveImage")
            {
                if (!info.IsEmpty)
                {
                    m_MeasurementSettings.Rotate(info.RowsInUse, tsMemory.Instance.CurrentWidth);
                    m_RepeatReferenceHandling.CreateDistanceMonitoringZones(m_MeasurementSettings, m_WebViewingSetting);
                    RefreshMeasurementData();
                    UpdateReferenceImage(info);
                    AdjustRepeatZone();
                }
                else
                {
                    m_ReferenceImageService.DiscardReferenceImage();
                }
            }
            else
            {
                // Any other viewing change makes the current reference image unusable, so it is
                // discarded.
                m_ReferenceImageService.DiscardReferenceImage();
            }
            // The stripe camera is resumed before the traversing camera is updated, because that
            // method pauses and resumes the traversing camera by itself.
            tf_ResumeSystem(resumeAcquisition);

            // The traversing camera has separate mirror settings, which are applied after the
            // stripe camera settings.
            UpdateWebViewingSettingsForTraversingCamera();

            if (traversingCameraControlWindow != null)
            {
                traversingCameraControlWindow.ImportCalibrationSettings();
            }
        }
        /// <summary>
        /// Only a change to the alarm signal duration deactivates inspection; other placement
        /// changes pass without action.
        /// </summary>
        private void PlacementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AlarmSignalDuration_s")
            {
                DeactivateInspection("Placement settings changed", false);
            }
        }

        /// <summary>
        /// The handler resets the averaging min/max creator only on a transition to stopped, and
        /// does nothing when it has not been created.
        /// </summary>
        private void SubscribeForAveragingReset()
        {
            tsProductionData.MachineStoppedStateChanged += (stopped) =>
            {
                if (stopped)
                {
                    mAveragingMinMaxCreator?.Reset(false);
                }
            };
        }

        #region static
        /// <summary>
        /// Points the PDF comparison junction at the orders directory when the PdfComparison
        /// license is enabled, and at the default order directory otherwise.
        /// </summary>
        private static void CreatePdfComparisonJunction()
        {
            string targetPath = (s_licenseService.IsLicenseFeatureEnabled(Licenses.PdfComparison)) ? Directories.PathOrders : Directories.PathDefaultOrder;
            // A junction that points at the wrong target is deleted. The directory check below
            // then finds no path and recreates the junction with the correct target.
            if (JunctionPoint.Exists(Directories.PathPdfComparison))
            {
                if (JunctionPoint.GetTarget(Directories.PathPdfComparison) != targetPath) // compare target path
                {
                    JunctionPoint.Delete(Directories.PathPdfComparison);
                }
            }
            // This also runs when the path never existed. The target directory is created first so
            // the junction has an existing folder to point to.
            if (!System.IO.Directory.Exists(Directories.PathPdfComparison))
            {
                System.IO.Directory.CreateDirectory(targetPath);
                JunctionPoint.Create(Directories.PathPdfComparison, targetPath, true);
            }
        }
        #endregion
        #region Cleanup
        /// <summary>
        /// Stops GUI updates first so no refresh reads the state while the threads stop. A new roll
        /// ticket is created before the counters are reset.
        /// </summary>
        internal void ResetSystem()
        {
            GuiUpdateTimer.Stop();

            TerminateSystemThreads();

            m_OrderService.GenerateNewRollTicket();
            ResetSystemProperties();
        }
        /// <summary>
        /// Clears the pending line count and the read position in the ring buffer, then raises the
        /// discard-sequence event, which AttachToEvents routes to DiscardReferenceImageSequence.
        /// </summary>
        private void ResetSystemProperties()
        {
            m_StatisticsService.LinesWaitingForBeeingProcessed = 0;
            nextUsedLine = 0;
            SystemProvider.Instance.RaiseDiscardReferenceImageSequenceEvent();
        }
        /// <summary>
        /// Marks the machine as stopped and adds a TimeOutTask to the concurrent task list.
        /// </summary>
        private void NotifyMachineZeroSpeed(object sender, CameraStripeEventArgs args)
        {
            tsProductionData.Instance.MachineStopped = true;
            Double RepeatsToSkip = Math.Floor((double)m_StatisticsService.LineLag / m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines);
            ConcurrentTasks.Add(new TimeOutTask());
        }
        #endregion

        /// <summary>
        /// Inspection is possible only while the repeat overflow has not been reached, a reference
        /// image is present, and either the basic or the advanced inspection license is enabled.
        /// </summary>
        private Boolean CurrentInspectionEnabledStatus
        {
            get
            {
                return (
                    repeatOverflowReached == false &&
                    m_ReferenceImageService.ReferenceImagePresent &&
                    (s_licenseService.IsLicenseFeatureEnabled(Licenses.Inspection_BASIC) || s_licenseService.IsLicenseFeatureEnabled(Licenses.Inspection_ADVANCE))
                );
            }
        }

        /// <summary>
        /// Consumes newly captured lines one repeat at a time. Each pass of the loop processes one
        /// repeat from the ring buffer and advances nextUsedLine by the length of that repeat. It
        /// then updates counters and traversing camera positions, raises repeat-counter signals and
        /// checks the per-roll repeat limit.
        /// </summary>
        internal void processNewStripes(CamLineCounters info, nqBlobFilter aBlobFilters)
        {
            // The repeat number is read once, so every repeat processed in this call is logged and
            // signalled with the same number.
            Int32 repeatNumber = m_RollCounter.RepeatCount;
            // Stripes with missed triggers are kept until their lines are processed; they are
            // removed again after each repeat.
            if (info.HasMissedTriggers)
            {
                m_RepeatRegistration.MissedTriggerList.Add(info);
            }
            // Adds the new stripe length to the pending and total counters before the loop decides
            // whether there is enough data for a repeat.
            Int64 RowsToProcess = info.Length;
            m_StatisticsService.LinesWaitingForBeeingProcessed += RowsToProcess;
            totalAccumulatedLines += RowsToProcess;

            int numberOfProc = 0;

            // Processes only while more lines are pending than the reference repeats need plus the
            // repeat offset plus a margin of 25. For example, 2 reference repeats of 1000 lines
            // and a CameraRepeatY of 50 need more than 2075 pending lines. The loop also stops
            // when normal processing is paused.
            while (!tsProductionData.Instance.NormalDataProcessingPaused &&
                    m_StatisticsService.LinesWaitingForBeeingProcessed >
                        m_InspectionSettings.RepeatsInReferenceImage * m_ImageAcquisitionSettings.LiveSnapshotHeight +
                        m_ReferenceImageService.CameraRepeatY + 25)
            {
                m_RepeatProcessing.StartMeasure();
                log.Trace("TubeScanMain.processNewStripes: Processing repeat {0}.", repeatNumber);
                long currentEventTime_ticks = Stopwatch.GetTimestamp();
                double EventTimeSpan_ms = AuxiliaryFunctions.Convert.Time.FromTicksToMilliseconds(lastEventTime_ticks, currentEventTime_ticks);
                try
                {
                    DebugOutput.DebugEventTimeSpan((int)EventTimeSpan_ms);
                }
                catch (Exception ex)
                {
                    log.Info(ex, "Ignoring DebugEventTimeSpan exception");
                }
                lastEventTime_ticks = currentEventTime_ticks;
                numberOfProc++;

                DebugOutput.DebugInspPerEvent(numberOfProc);

                // image from stripe ring buffer is processed inside here:
                ExclusiveNativeSnapshotBuffer aBuffer = ProcessStripedBitmapRingBufferSnapshot(repeatNumber, m_StatisticsService.ProcessedLines, nextUsedLine, aBlobFilters);

                // QLink clients move their roll map once per processed repeat.
                if (IsQLinkClient == true)
                {
                    m_QLinkRewinder.MoveRollMap();
                }
                // Snapshot recording receives the same buffer that was just processed, tagged with
                // the current repeat number.
                if (IsSnapshotRecording)
                {
                    snapshotRecordingClassObject.AcceptSnapshot(m_StatisticsService.CurrentLastProcessedLines, aBuffer, repeatNumber);
                }

                // The old position is kept so the length of this repeat can be measured as the
                // circular distance between the two positions.
                lastNextUsedLine = nextUsedLine;
                // The next repeat starts RowsInUse minus CameraRepeatY minus twice the extra
                // visible lines after the top line. With 1200 rows, an offset of 50 and 20 extra
                // lines, the read position moves forward 1110 lines and wraps around in the ring
                // buffer.
                nextUsedLine = aBuffer.ApplyOffset(aBuffer.TopLine, aBuffer.RowsInUse - m_ReferenceImageService.CameraRepeatY - 2 * m_InspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat);
                // Without live LED location the collected trigger positions are dropped, so they
                // cannot grow without limit.
                if (MyVision.Controller.LocateLedsLive == false)
                {
                    tsTCProductionData.Instance.TriggerAbsolutePositions_lines.Clear();
                }
                else
                {
                    long traversingCameraTopLine;
                    int traversingCameraRepeatCaptureHeight = m_ImageAcquisitionSettings.TraversingCamera_CorrectedLabelRepeatHeight_Lines;
                    int traversingCameraImageHeightOffset = nqTraversingCameraCode.Instance.LocateTraversingCameraSequence_lines(traversingCameraRepeatCaptureHeight,
                                                                            tsTCProductionData.Instance.TriggerAbsolutePositions_lines,
                                                                            m_StatisticsService.ProcessedLines,
                                                                            m_RepeatRegistration.Registration.RegY,
                                                                            out traversingCameraTopLine);
                    // Int32.MaxValue means no traversing camera sequence was located, and the
                    // previous trigger positions stay unchanged.
                    if (traversingCameraImageHeightOffset != Int32.MaxValue)
                    {
                        tsTCProductionData.Instance.CurrentTriggerAbsolutePosition_lines = traversingCameraTopLine;
                        tsTCProductionData.Instance.TriggerPosition_lines = traversingCameraImageHeightOffset;
                    }
                }
                // Publishes whether the last repeat was inspected; subscribers are notified
                // through InspectionHasRunOnLastRepeatChanged.
                tsProductionData.Instance.InspectionHasRunOnLastRepeat = m_RollCounter.LastRepeatInspected;

                // The circular difference gives the lines this repeat consumed, even when
                // nextUsedLine wrapped past the end of the buffer; it is subtracted from the
                // pending count that drives the loop.
                long RepeatLines = aBuffer.GetCircularLinesDiff(nextUsedLine, lastNextUsedLine);
                m_StatisticsService.LinesWaitingForBeeingProcessed -= RepeatLines;
                totalProcessedLines += RepeatLines;
                totalRegistrationY += m_RepeatRegistration.Registration.RegY;
                // Missed-trigger entries for the lines now processed are removed from the
                // registration list.
                m_RepeatRegistration.MissedTriggerList.Remove(m_StatisticsService.ProcessedLines);

                m_StatisticsService.RepeatProcessed((int)RepeatLines);

                // The total stays 0 when neither stop mode is enabled. If both are enabled, the
                // good count wins, because it is assigned second.
                long total = 0;
                var countFilter = m_RollCounterSettings.TubeScanCounterFilter;
                // Counts images or repeats, depending on whether the counters show images.
                if (m_RollCounterSettings.TotalRepeatCountStopEnabled) // Stops after reaching total count
                {
                    total = m_RollCounterSettings.ShowImages ? m_RollCounter.ImageCount : m_RollCounter.RepeatIndex;
                }
                if (m_RollCounterSettings.GoodCountStopEnabled) // Stops after reaching good count
                {
                    total = m_RollCounterSettings.ShowImages ?
                        m_RollCounter.GetGoodImageCount(m_RollCounterSettings.CountNotInspectedAsDefect, countFilter, repeatNumber) :
                        m_RollCounter.GetGoodRepeatCount(m_RollCounterSettings.CountNotInspectedAsDefect, countFilter, repeatNumber);
                }
                // triggers defect
                if (m_IOControlSettings.DefectControlForCurrentModeEnabled &&
                    total >= m_RollCounterSettings.TotalRepeatCountStop &&
                    m_RollCounterSettings.TotalRepeatCountStop > 0 &&
                    m_RepeatCounterForDefectAlreadyTrigged == false)
                {
                    // The flag makes this defect signal fire only once, while the flag stays set.
                    // The signal targets all lanes through LaneType.MaxValue.
                    m_RepeatCounterForDefectAlreadyTrigged = true;
                    ISignal emergencySignal = m_SignalQueue.CreateSignal(repeatNumber, m_RollSettings.ImagesPerLane, SignalTypes.RepeatCounter);
                    emergencySignal.LaneMask = LaneType.MaxValue;
                    m_SignalQueue.Add(emergencySignal);

                    // Without rewinder control the operator is asked to stop the machine by hand
                    // in a window.
                    if (!m_IOControlSettings.RewinderControlForCurrentModeEnabled) // This function shows the window asking to stop machine
                    {
                        _inv_ShowTotalCountWindow();
                    }
                }

                // Measures how many repeats lie between the camera and the target, so a stop can
                // be raised early enough for repeats that are already past the camera.
                double repeatLength = m_InspectionService.RepeatLines; // The repeat length is declared as double since the machine speed and the capture sizes may not be the same
                // Math.Round rounds to even by default, then the count is lowered by one if the
                // rounded value overshoots the distance. With a target of 2300 lines and a repeat
                // of 1000 lines: round gives 2, 2000 < 2300, so 1. With 2700 lines: round gives 3,
                // 3000 >= 2700, so 3.
                long repeats = (long)Math.Round((m_PlacementSettings.CameraToTarget_lines / repeatLength));
                if ((repeats * repeatLength) < m_PlacementSettings.CameraToTarget_lines)
                {
                    repeats--;
                }
                // When images are counted, the repeats in flight are converted to images with the
                // images-per-lane factor, so they add to the total in the same unit.
                long totalRepeatFinal = m_RollCounterSettings.ShowImages ? (repeats * m_RollSettings.ImagesPerLane) : repeats;

                // triggers stop of machine when reaching the "Total count stop" count including the repeats still being processed, and when this condition has not been triggered already
                if (total + totalRepeatFinal >= m_RollCounterSettings.TotalRepeatCountStop &&
                    m_RollCounterSettings.TotalRepeatCountStop > 0 &&
                    m_RepeatCounterForFinalStopAlreadyTrigged == false)
                {
                    // This stop fires when the counted total plus the repeats still in flight
                    // reaches the limit, which can be before the defect signal above fires. Unlike
                    // that signal, it does not depend on defect control being enabled.
                    m_RepeatCounterForFinalStopAlreadyTrigged = true;
                    ISignal emergencySignal = m_SignalQueue.CreateSignal(repeatNumber, m_RollSettings.ImagesPerLane, SignalTypes.RepeatCounter);
                    emergencySignal.LaneMask = LaneType.MaxValue;
                    m_SignalQueue.Add(emergencySignal);
                }

                // On the first overflow the flag is set, normal processing is paused, the overflow
                // window is shown and the method returns. Later calls that still exceed the limit
                // leave the loop without showing the window again.
                if (m_RollCounter.RepeatCount >= m_RollSettings.MaxRepeatsPerRoll)
                {
                    if (repeatOverflowReached)
                    {
                        break;
                    } 
                    else // if it was the first time reaching the overflow
                    {
                        repeatOverflowReached = true;
                        tsProductionData.Instance.PauseNormalDataProcessing = true;
                        ShowRepeatOverflowWindow();
                        return; // resuming is powered by the user decision.
                    }
                }

                // The live position in the defect file advances only while the dynamic roll map
                // window is open.
                if (dynamicRollMapWindow != null)
                {
                    m_DefectFileService.LivePositionIncrementToMaximum();
                }

                // Debug output of the buffer top line and the line lag is written only when a
                // buffer was returned.
                if (aBuffer != null)
                {
                    DebugOutput.DebugLineDiff(aBuffer.TopLine, tsMemory.Instance.StripedBitmapRingBuffer.Height);
                    DebugOutput.DebugAPDiff(m_StatisticsService.LineLag);
                }
                log.Trace("TubeScanMain.processNewStripes: Processing repeat {0} done.", repeatNumber);
                m_RepeatProcessing.StopMeasure();
            }
        }
        internal void StopOffline()
        {
            m_StrobeWindowUpdater.StopOffline();
        }
        #region control
        /// <summary>
        /// Counter texts are refreshed only for the display and counting modes listed here.
        /// </summary>
        private void GD_Settings_CountModeChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CountNotInspectedAsDefect":
                case "CountGood":
                case "ShowLength":
                case "ShowImages":
                    UpdateCountersTexts();
                    SetWorkflowCounterText(false);
                    break;
                // The counter filter needs no refresh here; processNewStripes reads it again for
                // each repeat.
                case "TubeScanCounterFilter":
                    break;
                default: break;
            }
        }

        #endregion
        #region event handling
        private void SystemProvider_GrabNewReferenceImageSequenceEvent()
        {
            GrabNewReferenceImageSequence();
        }
        private void SystemProvider_GrabNewReferenceImageEvent()
        {
            GrabNewReferenceImage();
        }

        private void SystemProvider_DiscardReferenceImageSequenceEvent()
        {
            m_RepeatReferenceHandling.DiscardReferenceImageSequence();
        }
        #endregion

        #region uEye
        /// <summary>
        /// Returns true only if vision is initialised and the stripe camera is running, after
        /// requesting a pause. The caller passes this value to tf_ResumeSystem.
        /// </summary>
        internal Boolean tf_PauseSystem()
        {
            // Both conditions are checked because MyVision cannot be used before vision exists.
            bool resumeNeeded = Vision.Instance != null && MyVision.IsSCRunning; // Vision.Instance is null before vision is initialized
            if (resumeNeeded)
            {
                tf_uEyeRequestPause();
            }
            return resumeNeeded;
        }
        /// <summary>
        /// IO control is refreshed on every call, even when no acquisition has to be resumed.
        /// </summary>
        internal void tf_ResumeSystem(Boolean resumeAcquisition)
        {
            m_IOControlService.Refresh(true);
            if (resumeAcquisition)
            {
                tf_uEyeRequestResume();
            }
        }
        #endregion
        #region uEye services
        /// <summary>
        /// The state change is synchronous, so the camera has started when this returns. Before
        /// vision is initialised nothing happens.
        /// </summary>
        private void tf_uEyeRequestResume()
        {
            if (Vision.Instance != null)
            {
                MyVision.ChangeStripeCameraStateSync(uEyeThreadState.STARTED, false);
            }
        }
        private void tf_uEyeRequestPause()
        {
            if (Vision.Instance != null)
            {
                MyVision.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED, false);
            }
        }
        /// <summary>
        /// The stripe AOI is built from the mirror flags, sensor size, stripe height, offsets and
        /// AOI expansion. The number of lines skipped when copying a stripe is recalculated
        /// afterwards, because it depends on the new AOI.
        /// </summary>
        private void tf_uEyeInitStripeAOI()
        {
            if (Vision.Instance != null)
            {
                MyVision.InitStripeAOIs(m_WebViewingSetting.MirrorLeftRight, m_WebViewingSetting.MirrorUpDown, m_StripeCameraSettings.StripeCameraSensorHeightPX, m_StripeCameraSettings.StripeCameraSensorWidthPX, m_ScanModeInspectionSettings.CameraStripeHeight_lines, m_ScanModeInspectionSettings.GlobalStripeOffset, m_ScanModeInspectionSettings.StripeOffsetsToProcess, m_StripeCameraSettings.AoiStartOffset, m_StripeCameraSettings.AoiExpansionSize);
                // This runs again after an up-down mirror change, because vertical mirroring
                // shifts which lines are skipped from the top.
                tsProductionData.Instance.UpdateNumberOfLinesToSkipFromTopDuringCopyStripe();
            }
        }
        private void tf_uEyeSetLeftRightMirrorForStripeCameras()
        {
            if (Vision.Instance != null)
            {
                MyVision.SetLeftRightMirrorForStripeCameras(m_WebViewingSetting.MirrorLeftRight);
            }
        }
        private void tf_uEyeSetUpDownMirrorForStripeCameras()
        {
            if (Vision.Instance != null)
            {
                MyVision.SetUpDownMirrorForStripeCameras(m_WebViewingSetting.MirrorUpDown);
                tsProductionData.Instance.UpdateNumberOfLinesToSkipFromTopDuringCopyStripe();
            }
        }
        /// <summary>
        /// Color correction uses the white balance buffer or its shadow, the per-channel averages
        /// and both mirror flags. It must therefore run after the mirror settings change, as
        /// OnChangedWebViewingSetting does.
        /// </summary>
        private void tf_uEyeCalculateColorCorr()
        {
            if (Vision.Instance != null)
            {
                MyVision.CalculateColorCorrForStripeCameras(tsProductionData.Instance.UseWhiteBalanceShadowBuffer, tsMemory.Instance.WhiteBalanceBuffer, tsMemory.Instance.WhiteBalanceShadowBuffer, m_StripeCameraSettings.WhiteBalBlueAverage, m_StripeCameraSettings.WhiteBalGreenAverage, m_StripeCameraSettings.WhiteBalRedAverage, m_WebViewingSetting.MirrorUpDown, m_WebViewingSetting.MirrorLeftRight, m_ScanModeInspectionSettings.BackingBarIsAngled, m_InspectionSettings.GenerateDebugImages);
            }
        }
        #endregion
        #region TraversingCamera_Start_&_Pause
        /// <summary>
        /// Mirrors tf_PauseSystem for the traversing camera: it returns true only if that camera
        /// was running and has been paused, so the caller knows whether to restart it.
        /// </summary>
        private bool PauseTraversingCamera()
        {
            bool resumeNeeded = Vision.Instance != null && MyVision.IsTCRunning; ; // Vision.Instance is null before vision is initialized
            if (resumeNeeded)
            {
                if (Vision.Instance != null)
                {
                    MyVision.ChangeTraversingCameraStateSync(uEyeThreadState.PAUSED);
                }
            }
            return resumeNeeded;
        }
        #endregion
        private void UpdateWebViewingSettingsForTraversingCamera()
        {
            // Pauses first, so the mirror settings are never changed on a running traversing
            // camera.
            bool resumeNeeded = PauseTraversingCamera();
            // This returns before vision is initialised; nothing was paused then. A missing
            // traversing camera is checked by the mirror setters themselves.
            if (Vision.Instance == null)
            {
                return;
            }
            // The traversing camera uses its own mirror flags, separate from the stripe camera
            // flags.
            MyVision.SetLeftRightMirrorForTraversingCameras(m_WebViewingSetting.TraversingCameraMirrorLeftRight);
            MyVision.SetUpDownMirrorForTraversingCameras(m_WebViewingSetting.TraversingCameraMirrorUpDown);
            // The camera is restarted only if it was running before, so a camera that was stopped
            // stays stopped.
            if (resumeNeeded)
            {
                MyVision.ChangeTraversingCameraStateSync(uEyeThreadState.STARTED);
            }
            if (traversingCameraControlWindow != null)
            {
                traversingCameraControlWindow.ApplyWebViewingSettings();
            }
        }

        #region control

        /// <summary>
        /// Shows or hides form controls, and adjusts some IO and placement settings, according to
        /// the enabled license features; it only changes controls for the features listed here.
        /// </summary>
        private void LicenseConfigurations()
        {
            // Control
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.Control))
            {
                lblRepeatLength.Visible = true;
                butSetRepeatLength.Visible = true;
                label_TotalRepeats.Visible = true;
                button_TotalRepeats.Visible = true;
                butLiveView.Visible = true;
                butReference.Visible = true;
                button_VisualSettings.Visible = true;
                button_InspectionSettings.Visible = true;
                // The traversing camera button appears only with the Control license and when that
                // camera is expected or its GUI simulation switch is set.
                button_TraversingCamera.Visible = m_HardwareSettings.TraversingCameraExpected || CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet;
            }

            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.Inspection_BASIC))
            {
                lblControl.Left = 600;
            }

            // Rewinder control
            if (!s_licenseService.IsLicenseFeatureEnabled(Licenses.Rewinder_control))
            {
                // Without the rewinder license, defect control and rewinder control are turned
                // off, so processNewStripes never raises its defect-triggered counter signal, and
                // the camera-to-defect distance is fixed at 1000.
                m_IOControlSettings.DefectControlForCurrentModeEnabled = false;
                m_IOControlSettings.RewinderControlForCurrentModeEnabled = false;
                m_PlacementSettings.CameraToDefect = 1000;
            }

            // Order management moves the control label to the same position as the basic
            // inspection license and shows the jobs button.
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.OrderManagement))
            {
                lblControl.Left = 600;
                button_Jobs.Visible = true;
            }

            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.Reports))
            {
                // Reports take the jobs button position when jobs are hidden, and the control
                // label then follows the reports button.
                if (!button_Jobs.Visible)
                {
                    button_Reports.Left = button_Jobs.Left;
                }
                button_Reports.Visible = true;
                lblControl.Left = button_Reports.Left;
            }

            // With either inspection license the lane, defect and inspection controls are shown.
            // Without one, the lanes are cleared and the first lane button and label are hidden.
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.Inspection_ADVANCE) ||
                 s_licenseService.IsLicenseFeatureEnabled(Licenses.Inspection_BASIC))
            {
                lblImagesPerLane.Visible = true;
                butImagesPerLane.Visible = true;
                lblSetNoOfLanes.Visible = true;
                butSetNoOfLanes.Visible = true;
                lblDefectsInQueue.Visible = true;
                button_Inspection.Visible = true;
                label_DefectiveRepeats.Visible = true;
                button_DefectiveRepeats.Visible = true;
                panel_LaneButtons.Visible = true;
                panel_LaneButtonsExtended.Visible = true;
            }
            else
            {
                m_LaneService.ClearLanes();
                defectCountButtons[0].Visible = false;
                laneLabels[0].Visible = false;
            }

            // QLink controls are deactivated after the license-dependent controls are set.
            DeActivateQLinkControls();

            // The settings window is shown once and then closed with ExternalClose.
            settingsWindow.Show();
            settingsWindow.ExternalClose();

            // The inspection settings window is shown once and hidden again, so it stays available
            // without being visible.
            inspectionSettingsWindow.Show();
            inspectionSettingsWindow.Hide();
        }

        #endregion
    }
}
