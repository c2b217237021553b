/*
 * Connects the main form to the camera thread, the controller board, live view, snapshot and
 * dynamic roll map recording, defect teaching, PDF reference validation, QLink button visibility
 * and debug hotkeys. Camera startup runs in a fixed order: InitializeCameras allocates memory and
 * opens the cameras, StartCameraThreadClassObject registers the thread, hooks the controller
 * notifications and starts it, and StopCameraThread undoes this and clears mEyeThreadClassObject.
 * The live view button toggles between StartLiveView and StopLiveView, using the shared
 * butLiveViewIsStartButton flag to know which one applies. Handlers raised off the UI thread are
 * moved onto it, either synchronously with Invoke or by queueing on m_Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.IO;
using Microsoft.Win32;

using AuxiliaryFunctions;

using TubeSystem;
using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;

using System.Windows.Threading;

using Apitron.PDF.Rasterizer;
using Rectangle = System.Drawing.Rectangle;
using JalbeNix;
using CoarseInspection;
using Brilato.Core;
using TubeHardware;
using TubeForms;
using TubeWpfControls;
using TubeStorage;
using JalbeNix.QLink.Services;
using JalbeNix.ServiceRegistry;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using TubeUpdate;
using System.Windows.Controls;
using Brilato.Licensing;
using TubeContracts.IO;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;
using TubeResources;
using CsvHelper.Configuration;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;


namespace TubeScan
{
    public partial class TubeScanMain : Form
    {
        #region debug functions

        /// <summary>
        /// Works out which QLink controls are visible from three license checks and the QLink
        /// configuration. It is called again from OnQLinkSettingsChanged, so the visibility is
        /// recomputed whenever the archiver option changes.
        /// </summary>
        private void DeActivateQLinkControls()
        {
            var qlinkTubscanVisable = s_licenseService.IsLicenseFeatureEnabled(Licenses.QLinkTubeScan);
            var qlinkRewinder = s_licenseService.IsQLinkRewinder();
            // The rewinder license excludes this flag, so qlinkSrewinder and qlinkRewinder are
            // never both true.
            var qlinkSrewinder = s_licenseService.IsLicenseFeatureEnabled(Licenses.QLink) && !qlinkRewinder;
            bool qLinkAware = qlinkSrewinder || qlinkRewinder || qlinkTubscanVisable;

            // Example: with only the QLinkTubeScan feature licensed, the first term is false, so
            // the workflow button shows only if ShowQLinkButtonAlsoForArchiver is set. With only
            // the QLink feature licensed, the button always shows.
            button_Workflow.Visible = (qLinkAware && !qlinkTubscanVisable) || (qlinkTubscanVisable && m_QLinkConfig.ShowQLinkButtonAlsoForArchiver);
            label_WorkflowLabels.Visible = qlinkSrewinder;
            button_WorkflowLabels.Visible = qlinkSrewinder;

            // Production handling is also entered without any QLink license when
            // UseProductionWithoutQLink is set.
            if (qlinkSrewinder || qlinkTubscanVisable || m_QLinkConfig.UseProductionWithoutQLink)
            {
                // The state change, the jobs button update and the settings subscription only
                // happen while the production service is still in the NoWorkflow state.
                if (m_QLinkProductionService.CurrentState == JalbeNix.QLink.Services.ProductionState.ProductionStates.NoWorkflow)
                {
                    m_QLinkProductionService.ChangeState(null);
                    button_Jobs.Visible = m_QLinkConfig.UseJobManagement;
                    m_QLinkConfig.PropertyChanged += OnQLinkSettingsChanged;
                }
            }
        }

        /// <summary>
        /// Matches property names as literal strings, so renaming either configuration property
        /// would silently stop these updates. Other property changes are ignored.
        /// </summary>
        void OnQLinkSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UseJobManagement":
                    button_Jobs.Visible = m_QLinkConfig.UseJobManagement;
                    break;

                case "ShowQLinkButtonAlsoForArchiver":
                    DeActivateQLinkControls();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// When raised from a non-UI thread, it calls itself again through Invoke and returns. The
        /// caller stays blocked until the UI thread has run UpdateInfos.
        /// </summary>
        void SystemProvider_UpdateInfosEvent()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    SystemProvider_UpdateInfosEvent();
                }));
                return;
            }

            UpdateInfos();
        }

        /// <summary>
        /// Uses the same self-reinvoking pattern as SystemProvider_UpdateInfosEvent, so
        /// UpdateRepeatInfo only ever runs on the UI thread.
        /// </summary>
        void TraversingCamera_CylinderSettingsChangedEvent()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    TraversingCamera_CylinderSettingsChangedEvent();
                }));
                return;
            }

            UpdateRepeatInfo();
        }

        /// <summary>
        /// Sends the configured traversing camera image distance. This needs mEyeThreadClassObject
        /// to be set, which holds from StartCameraThreadClassObject until StopCameraThread clears
        /// it.
        /// </summary>
        void SendCylinderHeightToController(ResetTriggerOffsetControl resetTriggerOffsetControl)
        {
            mEyeThreadClassObject.Controller.SendDistanceBetweenImages_FullEncoderPulses(this.m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses, resetTriggerOffsetControl);
        }

        /// <summary>
        /// Overload that sends an explicit pulse count instead of the configured distance.
        /// </summary>
        void SendCylinderHeightToController(int pulses, ResetTriggerOffsetControl resetTriggerOffsetControl)
        {
            mEyeThreadClassObject.Controller.SendDistanceBetweenImages_FullEncoderPulses(pulses, resetTriggerOffsetControl);
        }

        /// <summary>
        /// Sets the trigger offset to an absolute millimetre value. ChangeTriggerOffsetInMm below
        /// shifts it by a delta instead.
        /// </summary>
        void TraversingCamera_SetTriggerOffsetInMm(double aTriggerOffset_mm, double aDistanceBetweenImages_mm, double aEncoderResolution_mm, double aCorrectionFactor)
        {
            mEyeThreadClassObject.SetTriggerOffset_mm(aTriggerOffset_mm, aDistanceBetweenImages_mm, aEncoderResolution_mm, aCorrectionFactor);
        }

        void TraversingCamera_ChangeTriggerOffsetInMm(double aDelta_mm, double aDistanceBetweenImages_mm, double aEncoderResolution_mm)
        {
            mEyeThreadClassObject.ChangeTriggerOffset_mm(aDelta_mm, aDistanceBetweenImages_mm, aEncoderResolution_mm);
        }

        /// <summary>
        /// When keepZoneMask is true, the zone definitions and their pixel map survive. Measurement
        /// zones, feature control zones and the min/max images are cleared in both cases.
        /// </summary>
        private void ClearAllZoneData(bool keepZoneMask)
        {
            if (!keepZoneMask)
            {
                m_ZoneSettings.ClearZones();

                // allow re-generation of pixel-map for zone mask
                tsProductionData.Instance.ZoneProcessing.ClearPixelMapMemoryData();
            }

            // The null-conditional call lets a settings object without a measurement zone list
            // pass through without error.
            m_MeasurementSettings.MeasurementZones?.Clear();

            m_featureControl.ClearAllZones();
            m_InspectionService.InvalidateMinMaxImages();
        }

        /// <summary>
        /// Compares the whole integer value of keyData, modifier bits included, so a combination
        /// only matches if its modifiers match exactly. Unmatched values do nothing.
        /// </summary>
        private void CheckKey(Keys keyData)
        {
            int numericKeyCode = (int)keyData;
            if (numericKeyCode == 196676)
            {
                // The letter passed here is only used as text in the debug output line written by
                // OpenSettingsAndShowTab.
                OpenSettingsAndShowTab(nqSettingsWindow.PreSelectableTab.DEBUGGING, "D");
            }
            else if (numericKeyCode == 196692)
            {
                OpenSettingsAndShowTab(nqSettingsWindow.PreSelectableTab.TIMING, "T");
            }
            else if (numericKeyCode == 196675)
            {
                OpenSettingsAndShowTab(nqSettingsWindow.PreSelectableTab.CAMERA, "C");
            }
            else if (numericKeyCode == 196673) // CTRL + SHIFT + A
            {
                DebugOutput.tbxBestMatch.AppendText(string.Format("Pressed CTRL+SHIFT+A\r\n"));

                ((ITSDebug)this).SaveDebugImages(1);
            }
            else if (numericKeyCode == 196679) // CTRL + SHIFT + G
            {
                DebugOutput.tbxBestMatch.AppendText(string.Format("Pressed CTRL+SHIFT+G\r\n"));

                ((ITSDebug)this).GenerateDebugDefects(1);
            }
            else if (numericKeyCode == 196691) // CTRL + SHIFT + S
            {
                DebugOutput.tbxBestMatch.AppendText(string.Format("Pressed CTRL+SHIFT+S\r\n"));

                ((ITSDebug)this).SaveDebugImages(10);
            }
            else if (numericKeyCode == 196677) // CTRL + SHIFT + E
            {
                // Flips the flag on each press, so pressing twice restores the previous state.
                mUpdateDefectImage = !mUpdateDefectImage;
                DebugOutput.tbxBestMatch.AppendText(string.Format("Pressed CTRL+SHIFT+E\r\n"));
            }
            else if (numericKeyCode == 196696) // CTRL + SHIFT + X
            {
                ExtendedSettingsWindow.ShowWindow(null);
                DebugOutput.tbxBestMatch.AppendText(string.Format("Pressed CTRL+SHIFT+X\r\n"));
            }
        }

        /// <summary>
        /// The tab is only selected when the settings window is hidden. If it is already open, it
        /// keeps its current tab. The debug output is brought to the front either way.
        /// </summary>
        private void OpenSettingsAndShowTab(nqSettingsWindow.PreSelectableTab tab, String controlCharacter)
        {
            if (!this.settingsWindow.Visible)
            {
                this.settingsWindow.SelectTab(tab);
                this.settingsWindow.Show();
            }
            DebugOutput.BringToFront();
            DebugOutput.tbxBestMatch.AppendText(string.Format("Pressed CTRL+SHIFT+{0}\r\n", controlCharacter));
        }

        /// <summary>
        /// InvokeAsync queues the work on the dispatcher and returns at once, so the raiser does
        /// not wait for the clearing. The queues are cleared before the feature control is stopped.
        /// </summary>
        private void OnClearDefectAndRewinderControlQueuesEvent()
        {
            m_Dispatcher.InvokeAsync(() =>
            {
                ClearDefectAndRewinderControlQueuesAndInformI2C(true, true);
                //Clear the queues for the Rewinder-Controlfeature
                m_featureControl.StopOffline();
            });
        }

        /// <summary>
        /// Only reacts to the IsModified property. The label update is queued on the dispatcher so
        /// it runs on the UI thread whichever thread changed the settings.
        /// </summary>
        private void OnSettingsModified(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModified")
            {
                m_Dispatcher.InvokeAsync(() =>
                {
                    var name = m_StorageService.CurrentReportJobName;
                    // With any QLink license, the order description replaces the plain job name
                    // and the code returns before the asterisk step, because
                    // SetOrderDescriptionText adds its own modified marker. During production the
                    // label is left unchanged.
                    if (s_licenseService.IsQLinkRewinder() || s_licenseService.IsLicenseFeatureEnabled(Licenses.QLink) || s_licenseService.IsLicenseFeatureEnabled(Licenses.QLinkTubeScan))
                    {
                        if (!m_QLinkProductionService.IsInProduction)
                        {
                            SetOrderDescriptionText(m_OrderService.Current);
                        }
                        return;
                    }

                    // handle asterisk
                    if (ServiceExtensions.Settings.IsModified)
                    {
                        // Example: report job name "JobA" with unsaved changes becomes "JobA*".
                        name += "*";
                    }
                    label_CurrentlyLoadedJobName.Text = name;
                });
            }
        }

        /// <summary>
        /// Invalidates the job-level settings, which marks them as modified and so triggers the
        /// asterisk handling in OnSettingsModified.
        /// </summary>
        private void Production_CurrentlyLoadedJobNameChangedEvent(IStorage old, IStorage @new)
        {
            // the user can manually change the job name / report file name by entering a new one which results in an asterisk (*) besides the name.
            ServiceExtensions.Settings.Invalidate(StoreIn.Job);
        }

        private void OnOrderManagement_OrderChange(IOrder order)
        {
            this.SetOrderDescriptionText(order);
        }

        /// <summary>
        /// Builds the label as OrderID, an optional article, and then the template or job name plus
        /// the modified marker in brackets. Example: OrderID "O1", ArticleID "A7", TemplateName
        /// "T1", ParseArticleID on and unsaved changes gives "O1 | A7 (T1*)". A null order leaves
        /// the label unchanged.
        /// </summary>
        private void SetOrderDescriptionText(IOrder order)
        {
            if (order == null)
            {
                return;
            }

            string orderDescription = order.OrderID;

            string positionItemDescription="";
            var position = order.CurrentPosition;
            if (position != null && !string.IsNullOrWhiteSpace(position.ArticleID))
            {
                positionItemDescription = position.TemplateName;
                // The article is only appended when it differs from the template name, so the same
                // text is not shown twice.
                if (m_QLinkSettings.ParseArticleID && positionItemDescription != order.CurrentPosition.ArticleID)
                {
                    orderDescription +=  " | " + order.CurrentPosition.ArticleID;
                }
                // A blank template name falls back to the default job text. A position with no
                // article takes the else branch and shows the report job name instead.
                if(string.IsNullOrWhiteSpace(positionItemDescription))
                {
                    positionItemDescription = UserMessages.DEFAULT_JOB;
                } 
            }
            else
            {
                positionItemDescription=m_StorageService.CurrentReportJobName; 
            }

            string modifiedIndicator = ServiceExtensions.Settings.IsModified ? "*" : string.Empty;

            orderDescription = orderDescription + " (" + positionItemDescription + modifiedIndicator + ")";
            label_CurrentlyLoadedJobName.Text = orderDescription;
        }

        /// <summary>
        /// Passes the stripe skip setting straight on to the camera thread object, which must exist
        /// at this point.
        /// </summary>
        private void Production_EvtSetSkipStripe(int[] aNumberOfStripes)
        {
            mEyeThreadClassObject.SetSkipStripes(aNumberOfStripes);
        }

        private void Production_EvtSetSimulationXOffset(int aSimulationXOffset)
        {
            mEyeThreadClassObject.SetSimulationXOffset(aSimulationXOffset);
        }

        private void Production_EvtSetMissedTriggerAsEmergencyError(int aNumberOfMissedTriggerAsEmergencyError)
        {
            mEyeThreadClassObject.SetMissedTriggerAsEmergencyError(aNumberOfMissedTriggerAsEmergencyError);
        }

        /// <summary>
        /// Inspection state bookmarks are only written while the dynamic roll map is active.
        /// </summary>
        private void Production_InspectionHasRunOnLastRepeatChanged(bool inspectionHasRunOnLastRepeat, ulong repeatNumber)
        {
            if (IsDynamicRollMap)
            {
                m_DefectFileService.AddNewInspectionBookmark(repeatNumber, inspectionHasRunOnLastRepeat);
            }
        }

        #endregion debug functions

        #region ShowModuleSpeedStrobe

        #region Private Member

        /// <summary>
        /// The speed strobe monitoring option has no effect when a traversing camera is expected.
        /// </summary>
        private bool ReallyMonitorSpeedStrobeOption => monitorSpeedStrobeOption && !m_HardwareSettings.TraversingCameraExpected;

        /// <summary>
        /// Zeroes the interval accumulator, the last snapshot tick and both threshold counters
        /// together, so a new statistic starts from scratch.
        /// </summary>
        private void ResetSpeedStrobeStatistic()
        {
            accumulatedSpeedMesurementIntervalInTicks = 0L;
            lastLongSpeedMesurementSnapshotTicks = 0L;
            measurementsBelowSpeedStrobeThreshold = 0L;
            measurementsAboveSpeedStrobeThreshold = 0L;
        }

        /// <summary>
        /// The static flag stays set for the whole time the modal message box is open and is reset
        /// once Show returns. Inspection is deactivated before the box appears.
        /// </summary>
        private void ShowSpeedStrobeRequired()
        {
            TubeScanMain.isInShowShowSpeedStrobeRequired = true;
            DeactivateInspection("Speed strobe license is missing.", false);
            Brilato.Core.nqMessageBox.Show("Licensing of Speed Strobe option is required!", Brilato.Core.nqMessageBox.nqMessageBoxButton.OK, true);
            TubeScanMain.isInShowShowSpeedStrobeRequired = false;
        }

        #endregion ShowModuleSpeedStrobe

        #region ShowModuleSystemProvider

        private void UpdateInfos()
        {
            ShowCameraStatusTextAndSetbutLiveViewEnabledProperty();

            settingsWindow.UpdateInfos();
        }

        /// <summary>
        /// The live view button is only enabled while the cameras report a successful
        /// initialization, so acquisition cannot be started without them.
        /// </summary>
        private void ShowCameraStatusTextAndSetbutLiveViewEnabledProperty()
        {
            lblCameraStatus.Text = tsProductionData.CameraInitializedOK ?
                        UserMessages.CAMERA_READY : UserMessages.CAMERA_NOT_INITIALIZED_SHORT;

            butLiveView.Enabled = tsProductionData.CameraInitializedOK;
        }

        #endregion ShowModuleSystemProvider

        #region Eventhandler

        /// <summary>
        /// Toggles the live average image. It is only switched on when at most one repeat is shown
        /// in live view. Otherwise the user gets a popup and the setting stays off.
        /// </summary>
        private void settingsWindow_EventLiveAverageImage()
        {
            if (!m_DefectViewSettings.ShowLiveAverageImage)
            {
                liveAverageWindowWPF.Show();
                if (m_DefectViewSettings.NumberOfRepeatsToShowInLiveView > 1) // Live Average Image can only be displayed in live Mode 
                {
                    m_StatusMessageService.PopupMessage("Please set number of repeats to show in live view to 1 first.");
                    return;
                }

                // get live average image 
                m_DefectViewSettings.ShowLiveAverageImage = true;
                this.settingsWindow.butLiveAverageImage.Text = "Hide Average Image";
            }
            else
            {
                liveAverageWindowWPF.Hide();
                m_DefectViewSettings.ShowLiveAverageImage = false;
                this.settingsWindow.butLiveAverageImage.Text = "Show Average Image";
            }
        }

        /// <summary>
        /// Sets the flag on both the repeat inspection and its coarse inspection, so both capture
        /// the next live average image.
        /// </summary>
        private void settingsWindow_EventCatchLiveAverageImage()
        {
            m_RepeatInspection.CatchNextLiveAverageImage = true;
            m_RepeatInspection.m_CoarseInspection.CatchNextLiveAverageImage = true;
        }

        /// <summary>
        /// Length display takes precedence over image display, and repeats are the fallback.
        /// CountGood then chooses between the good and the defective text for each mode.
        /// </summary>
        private void UpdateCountersTexts()
        {
            if (m_RollCounterSettings.ShowLength)
            {
                label_TotalRepeats.Text = UserMessages.TOTAL_LENGTH;
                label_DefectiveRepeats.Text = m_RollCounterSettings.CountGood ? UserMessages.GOOD_LENGTH : UserMessages.DEFECTIVE_LENGTH;
                label_WorkflowLabels.Text = JalbeNix.QLink.Resources.Translations.LENGTH_NET;
            }
            else if (m_RollCounterSettings.ShowImages)
            {
                label_TotalRepeats.Text = UserMessages.TOTAL_LABELS;
                label_DefectiveRepeats.Text = m_RollCounterSettings.CountGood ? UserMessages.GOOD_LABELS : UserMessages.DEFECTIVE_LABELS;
                label_WorkflowLabels.Text = JalbeNix.QLink.Resources.Translations.QLINK_LABELS_NET;
            }
            else
            {
                label_TotalRepeats.Text = UserMessages.TOTAL_REPEATS;
                label_DefectiveRepeats.Text = m_RollCounterSettings.CountGood ? UserMessages.GOOD_REPEATS : UserMessages.DEFECTIVE_REPEATS;
                label_WorkflowLabels.Text = JalbeNix.QLink.Resources.Translations.REPEATS_NET;
            }
        }

        #endregion Eventhandler

        internal void exitWindow_CloseProgram()
        {
            // CSV results are cleaned up before Close, so this happens before the form starts
            // closing.
            m_featureControl.CleanUpCsvResults();
            Close();
        }
        #endregion ShowModuleSpeedStrobe


        #region Show module snapshot & dynamic rollmap
        /// <summary>
        /// Starts ExitWatchdog
        /// </summary>
        private void StartExitWatchdog()
        {
            // The watchdog runs as a highest-priority background thread, so it never keeps the
            // process alive on its own.
            log.Info("Starting ExitWatchdog.");
            Thread tExitWatchdog = new Thread(new ThreadStart(ExitWatchdog));
            tExitWatchdog.Priority = ThreadPriority.Highest;
            tExitWatchdog.IsBackground = true;
            tExitWatchdog.Name = "ExitWatchdog";
            tExitWatchdog.Start();
        }

        /// <summary>
        /// Stops the DynamicRollMapProcessingThread
        /// </summary>
        private void StopDynamicRollMapProcessingThread()
        {
            // Only disposes when a processing object exists, so calling this twice or before any
            // start does nothing.
            if (dynamicRollMapProcessingClassObject != null)
            {
                Termination.SafeDispose(ref dynamicRollMapProcessingClassObject);
            }
        }


        /// <summary>
        /// starts the DynamicRollMapProcessingThread
        /// </summary>
        private void CreateAndStartDynamicRollMapProcessingThread()
        {
            // The defect file is opened for writing and exposed to the server before the
            // processing object is created, because that object takes the file and its data as
            // arguments.
            m_DefectFileService.OpenDefectStorageFileWrite(tsProductionData.Instance.DefectFilm);

            //Dispose previously opened file stream only in next step, because the stream is kept open without copying
            //the file stream to the TubeScanSystemProvider causes access and dispose validation problems
            TubeScanServer.ExposeDefectFileToService(m_DefectFileService.DefectFile);

            // A second start without a prior StopDynamicRollMapProcessingThread throws. Note that
            // the defect file has already been opened by then.
            if (dynamicRollMapProcessingClassObject == null)
            {
                dynamicRollMapProcessingClassObject = new nqDynamicRollMapProcessingClass(new DefectImageBuffers(tsMemory.Instance.mRollMapDefectMaskBuffer,
                    tsMemory.Instance.mRollMapDefectImageBuffer, tsMemory.Instance.mRollMapDefectReferenceBuffer)
                , m_OrderService.CurrentRollTicket.RepeatConfig, m_DefectFileService.DefectFile, m_DefectFileService.DefectsData);

                dynamicRollMapProcessingClassObject.OnTeach += OnTeachDefectEntry;

            }
            else
            {
                throw new InvalidOperationException("Dynamic Roll Map UI handling thread is already running (dynamicRollMapProcessingClassObject != null).");
            }

            if (!m_DefectFileService.HasReferenceImage)
            {
                var refRepInfo = m_ReferenceImageService.ReferenceImageInfo;
                if (!refRepInfo.IsEmpty)
                {
                    m_DefectFileService.AddReferenceEntry(
                        (ulong)m_StatisticsService.ProcessedLines,
                        0,     // ProcessedRepeats
                        refRepInfo.FineRegistrationPrecision,
                        refRepInfo.CurrentSelection,
                        (ulong)refRepInfo.LineNumberOfReferenceImage + (ulong)refRepInfo.CameraRepeatY,
                        (ulong)refRepInfo.RepeatNumber,
                        (uint)refRepInfo.ColumnsInUse);
                }
            }

            // When inspection is already running, a starting inspection bookmark is written at
            // repeat 0.
            if (m_InspectionService.InspectionEnabled)
            {
                m_DefectFileService.AddNewInspectionBookmark(0, true);
            }
        }

        /// <summary>
        /// Teaches defect into ref.image 
        /// </summary>
        private void OnTeachDefectEntry(DefectFileEntryData entry)
        {
            // Does nothing without a reference image. Otherwise it bookmarks the repeat, teaches
            // the entry, and then updates the reference view and invalidates the job settings
            // through a synchronous Invoke on the UI thread, so a worker thread caller waits for
            // that update.
            if (!m_ReferenceImageService.ReferenceImageInfo.IsEmpty)
            {
                m_DefectFileService.AddBookmark(TubeSystem.Objects.Bookmarks.CustomizableBookmarkFactory.Create(TubeSystem.Objects.Bookmarks.CustomizableBookmarkType.Teached, (int)entry.CurrentRepeatNumber));
                DefectTeaching.Teach(entry);
                this.Invoke(new Action(() =>
                {
                    UpdateReferenceImage(m_ReferenceImageService.ReferenceImageInfo);
                    ServiceExtensions.Settings.Invalidate(StoreIn.Job);
                }));
            }
        }

        /// <summary>
        /// Teaches defect into ref.image 
        /// </summary>
        private void OnTeachDefectEntry(IEnumerable<(Point Location, nqDefectBlobFlags Specification)> defects, int repeatIndex)
        {
            // Same sequence as the single-entry overload, but teaches a set of defect locations
            // for one repeat index.
            if (!m_ReferenceImageService.ReferenceImageInfo.IsEmpty)
            {
                m_DefectFileService.AddBookmark(TubeSystem.Objects.Bookmarks.CustomizableBookmarkFactory.Create(TubeSystem.Objects.Bookmarks.CustomizableBookmarkType.Teached, repeatIndex));
                DefectTeaching.Teach(defects, repeatIndex);
                this.Invoke(new Action(() =>
                {
                    UpdateReferenceImage(m_ReferenceImageService.ReferenceImageInfo);
                    ServiceExtensions.Settings.Invalidate(StoreIn.Job);
                }));
            }
        }

        /// <summary>
        /// Stops the SnapshotRecordingThread
        /// </summary>
        private void StopSnapshotRecordingThread()
        {
            // Recording is only advertised as off when a recorder actually existed and was
            // disposed.
            if (snapshotRecordingClassObject != null)
            {
                Termination.SafeDispose(ref snapshotRecordingClassObject);
                this.AdvertisementSnapshotRecordingOff();
            }
        }

        /// <summary>
        /// starts the SnapshotRecordingThread only, if it was not started already
        /// </summary>
        private void CreateAndStartSnapshotRecordingThread()
        {
            // Unlike the dynamic roll map start, a second call only logs a warning and keeps the
            // running recorder.
            if (snapshotRecordingClassObject == null)
            {
                snapshotRecordingClassObject = new nqSnapshotRecordingClass(tsMemory.Instance.mSnapshot, m_StorageService.CurrentJobName);
                snapshotRecordingClassObject.ThreadStop += new TubeSystem.nqThreadStop(snapshotRecordingClassObject_ThreadStop);
                this.AdvertisementSnapshotRecordingOn();
            }
            else
            {
                log.Warn("Snapshot Recording thread is already running (snapshotRecordingClassObject != null)");
            }
        }

        /// <summary>
        /// Will be called if snapshotRecordingClassObject thread terminates (terminatin is done, if recording time is hit)
        /// Do postprocessing for termination of snapshotRecordingClassObject
        /// </summary>
        /// <param name="aThreadID">threadID of the thread which notifies his death</param>
        private void snapshotRecordingClassObject_ThreadStop(int aThreadID)
        {
            // for wpf ui updates the syncrhonisation context must be set
            System.Threading.SynchronizationContext.Current.Post(
                            (s) => { this.AdvertisementSnapshotRecordingOff(); },
                            null);
        }

        #endregion Show module snapshot & dynamic rollmap

        #region Show module Control





        /// <summary>
        /// Creates an instance of the uEyeThreadClass class
        /// </summary>
        /// <returns>the class instance</returns>
        private uEyeThreadClass CreateCameraThreadClassObject()
        {
            // The `as` gives null when the setting is not an IStepperMotor, and the cast then
            // passes that null on. An IStepperMotor that is not an IStepperMotorConfiguration
            // makes the cast throw.
            var motorOptions = (IStepperMotorConfiguration)(ServiceExtensions.Settings[SettingsType.EagleViewStepperMotor] as TubeContracts.Configuration.EagleView.IStepperMotor);
            return new uEyeScanThreadClass(motorOptions);
        }

        /// <summary>
        /// Allocates the main memory for a repeat of the widest and longest size the settings allow
        /// and for the traversing camera images, opens the cameras (simulated ones under /usesim)
        /// with the hardware, camera and stripe settings and creates the controller; this must
        /// precede StartCameraThreadClassObject.
        /// </summary>
        private void InitializeCameras(uEyeThreadClass aEyeThreadClassObject)
        {
            int numberOfCameras = m_HardwareSettings.NumberOfStripeCamerasExpected;
            int stripeHeight = m_ScanModeInspectionSettings.CameraStripeHeight_lines;
            // Replaces the shared tsMemory instance. Buffers are sized from the aligned stripe
            // width and the largest allowed repeat height, not from the current repeat.
            tsMemory.Instance = new tsMemory(m_ScanModeInspectionSettings.AlignedStripeWidthTotalNumberOfUsedPixels, m_RollSettings.MaxCameraRepeatHeight_lines,
                numberOfCameras, m_StripeCameraSettings.StripeCameraSensorWidthPX, m_StripeCameraSettings.StripeCameraSensorHeightPX,
                m_ImageAcquisitionSettings.TraversingCamera_MaxDistanceBetweenImages_StripeCameraLines, m_EagleViewCameraImageSettings.NumberOfTubeScanImageBuffers,
                m_EagleViewCameraImageSettings.ImageWidth, m_EagleViewCameraImageSettings.ImageHeight);
            // A blank strobe mode setting falls back to the default. Any other text goes through
            // the explicit conversion to nqStrobeMode.
            var strobeMode = string.IsNullOrWhiteSpace(m_StrobeIlluminationSettings.StrobeMode) ? nqStrobeMode.Default : (nqStrobeMode)m_StrobeIlluminationSettings.StrobeMode;
            // The per-camera arrays are created with the number of expected stripe cameras and are
            // left at their zero and false defaults. The out value is discarded.
            aEyeThreadClassObject.InitCameras(new Dictionary<byte, SerialPortType>(),
                m_StripeCameraSettings.ReconnectTimeout_ms,
                m_CameraSettings,
                m_HardwareSettings,
                m_ScanModeInspectionSettings.StripeCamera_EncoderStripeOffset_pulses,
                m_ScanModeInspectionSettings.StripeCamera_EncoderStripeHeight_pulses,
                strobeMode.ShutterMode,
                nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3,
                nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3,
                uint.MaxValue,
                m_StripeCameraSettings.NumberOfStripeBuffers,
                m_WebViewingSetting.MirrorLeftRight,
                m_WebViewingSetting.MirrorUpDown,
                stripeHeight,
                m_ScanModeInspectionSettings.GlobalStripeOffset,
                m_ScanModeInspectionSettings.StripeOffsetsToProcess,
                m_StripeCameraSettings.HiddenCameraAoiExtensionBottom,
                stripeHeight,
                out uint _,
                CommandLineParser.Arguments.Instance["ForceUseRealTraversingCameraDuringSimulation"].IsSet,
                CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet,
                new int[numberOfCameras],
                new bool[numberOfCameras],
                m_EagleViewCameraImageSettings.NumberOfDriverImageBuffers,
                m_StripeCameraSettings.ColorSaturationU,
                m_StripeCameraSettings.ColorSaturationV,
                false,
                m_WebViewingSetting.TraversingCameraMirrorLeftRight,
                m_WebViewingSetting.TraversingCameraMirrorUpDown,
                m_EagleViewCameraImageSettings.MasterGainFactor,
                m_StripeCameraSettings.CameraHShift,
                m_StripeCameraSettings.CameraVShift,
                m_StripeCameraSettings.AoiStartOffset,
                m_StripeCameraSettings.AoiExpansionSize);
        }

        /// <summary>
        ///  starts the camera thread and informs the controller board about the threadclass object, if it is no I-CX Cam
        /// </summary>
        /// <param name="aEyeThreadClassObject">an instance of the uEyeThreadClass class</param>
        private void StartCameraThreadClassObject(uEyeThreadClass aEyeThreadClassObject)
        {
            // A null object skips all setup and throws ArgumentNullException from the else branch.
            if (aEyeThreadClassObject != null)
            {
                log.Info("TubeScanMain.StartCameraThreadClassObject: Initializing controller board. (Sending initial I2C instructions.)");
                Brilato.Core.Vision.SetThreadClassObject(aEyeThreadClassObject);
                // The encoder direction sent to the controller is the negation of the
                // InvertEncoderDirection setting.
                m_IOControlService.SetEncoderDirection(!m_WebViewingSetting.InvertEncoderDirection);

                // The three controller notifications are subscribed before any instruction is sent
                // to the controller. StopCameraThread removes the same three.
                aEyeThreadClassObject.Controller.NotifyUpdateSpecialModes += new TubeHardware.NotifyUpdateSpecialModesHandler(NotifyUpdateSpecialModes);
                aEyeThreadClassObject.Controller.NotifyUpdateDistanceBetweenImages += new TubeHardware.NotifyUpdateDistanceBetweenImagesHandler(NotifyUpdateDistanceBetweenImages);
                aEyeThreadClassObject.Controller.NotifyUpdateTriggerOffset += new TubeHardware.NotifyUpdateTriggerOffsetHandler(NotifyUpdateTriggerOffset);

                // The image distance is only sent, with the trigger offset reset to zero, when a
                // traversing camera is expected or the TcGuiSimulation argument is set.
                if (m_HardwareSettings.TraversingCameraExpected || CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet)
                {
                    //Uebertragen der Strippenhoehe an die I2C-Karte
                    aEyeThreadClassObject.Controller.SendDistanceBetweenImages_FullEncoderPulses(this.m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses, ResetTriggerOffsetControl.tocResetToZero);
                }
                log.Info("TubeScanMain.StartCameraThreadClassObject: Controller board initialized.");
                SystemProvider.Instance.RaiseUpdateInfosEvent();

                // The camera thread is started only after the controller board has been
                // initialized. The windows attach to traversing camera images only after the
                // start.
                aEyeThreadClassObject.StartCameraThread();

                if (m_HardwareSettings.TraversingCameraExpected || CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet)
                {
                    if (this.traversingCameraWindowWPF != null)
                    {
                        this.traversingCameraWindowWPF.AttachToTraversingCameraImageEvent();
                    }

                    if (traversingCameraControlWindow != null)
                    {
                        traversingCameraControlWindow.AttachToTraversingCameraImageEvent();
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("aEyeThreadClassObject", "aEyeThreadClassObject can't be null value");
            }
        }

        //! the handling for updating Trigger Offset notification by the controller
        private void NotifyUpdateTriggerOffset(bool fullResolution, int encoderPulses)
        {
            // only if TraversingCamera exist :
            Brilato.Core.SystemProvider.Instance.TraversingCamera.RaiseNotifyUpdateTriggerOffsetEvent(fullResolution, encoderPulses);
        }

        //!the handling for updating space notification by the controller
        private void NotifyUpdateDistanceBetweenImages(bool fullResolution, int encoderPulses, ResetTriggerOffsetControl resetTriggerOffsetControl)
        {
            // only if TraversingCamera exist :
            Brilato.Core.SystemProvider.Instance.TraversingCamera.RaiseNotifyUpdateDistanceBetweenImagesEvent(fullResolution, encoderPulses, resetTriggerOffsetControl);
        }

        //!the handling for updating speed notification by the controller
        private void NotifyUpdateSpecialModes(bool fullResolution, ushort currentDistanceBetweenImages_EncoderPulses)
        {
            // only if TraversingCamera exist :
            Brilato.Core.SystemProvider.Instance.TraversingCamera.RaiseNotifyUpdateSpecialModesEvent(fullResolution, currentDistanceBetweenImages_EncoderPulses);
        }

        /// <summary>
        /// camera thread will be stopped only, if it is already running (mEyeThreadClassObject != null)
        /// </summary>
        /// <param name="aResetAllActiveSingnals">flag to reset all defect signals in hardware/I2C-card, that belongs to this physical camera</param>
        private void StopCameraThread(bool aResetAllActiveSingnals)
        {
            // Works on a local copy of the field, so clearing the field later does not affect the
            // object being stopped.
            uEyeThreadClass actualUeyeThreadClassObject = this.mEyeThreadClassObject;
            if (actualUeyeThreadClassObject != null)
            {
                // StopLiveView uses mEyeThreadClassObject to pause the stripe camera, so it must
                // run before the field is cleared below.
                this.StopLiveView();
                bool wasMasterStripeCamera, traverseCameraWasRunning;
                actualUeyeThreadClassObject.StopCameraThread(out wasMasterStripeCamera, out traverseCameraWasRunning, aResetAllActiveSingnals);

                // Removal with new delegate instances works because delegate equality compares
                // target and method.
                actualUeyeThreadClassObject.Controller.NotifyUpdateSpecialModes -= new NotifyUpdateSpecialModesHandler(NotifyUpdateSpecialModes);
                actualUeyeThreadClassObject.Controller.NotifyUpdateDistanceBetweenImages -= new NotifyUpdateDistanceBetweenImagesHandler(NotifyUpdateDistanceBetweenImages);
                actualUeyeThreadClassObject.Controller.NotifyUpdateTriggerOffset -= new NotifyUpdateTriggerOffsetHandler(NotifyUpdateTriggerOffset);


                this.mEyeThreadClassObject = null;
                if (traverseCameraWasRunning)
                {
                    // The reference image is discarded only when the traversing camera was running
                    // at the time of the stop.
                    DiscardReferenceImage(false);
                }

                if (wasMasterStripeCamera)
                {
                    if (this.traversingCameraWindowWPF != null)
                    {
                        this.traversingCameraWindowWPF.DetachFromTraversingCameraImageEvent();
                    }

                    if (traversingCameraControlWindow != null)
                    {
                        traversingCameraControlWindow.DetachFromTraversingCameraImageEvent();
                    }
                }
            }
        }

        #region live view

        /// <summary>
        /// The button blinks until ToggleCameraAcquisition sees a pending manual defect
        /// confirmation and stops the timer.
        /// </summary>
        private void OnManualDefectConfirmationRequested()
        {
            butLiveViewBlinkingTimer.Start();
        }

        private void butLiveView_Click(Object sender, EventArgs e)
        {
            ToggleCameraAcquisition();
        }

        /// <summary>
        /// While a manual defect confirmation is pending, a click only stops blinking and offline
        /// mode and shows the Stop image. Otherwise butLiveViewIsStartButton decides whether the
        /// click starts or stops.
        /// </summary>
        private void ToggleCameraAcquisition()
        {
            if (m_GlowManager.WaitForManualDefectConfirmation)
            {
                butLiveViewBlinkingTimer.Stop();
                StopOffline();

                this.butLiveView.Image = global::TubeScan.Properties.Resources.button_Stop;
                this.butLiveView.Refresh();
            }
            else
            {
                if (this.butLiveViewIsStartButton)
                {
                    StartLiveView();
                }
                else
                {
                    // The defect queue is shown again when acquisition stops. StartLiveView hides
                    // it.
                    this._inv_ShowDefectQueue(this.m_InspectionService.InspectionEnabled);
                    StopLiveView();
                }
            }
        }

        /// <summary>
        /// Runs a full collection before acquisition starts. With paused set, it skips waiting for
        /// the camera thread and the resume, but still opens the result windows.
        /// </summary>
        internal void StartLiveView(bool paused = false)
        {
            log.Info("Starting Camera");  //5226

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _inv_HideDefectQueue();

            if (!paused)
            {
                // Polls every 10 ms with no timeout, blocking the calling thread until the camera
                // thread reports ready.
                while (!Brilato.Core.Vision.Instance.CameraThreadReady)
                {
                    log.Info("Waiting for camera thread...");
                    Thread.Sleep(10);
                }
                ResumeAcquisitionAndActualiseStartButton();
            }

            // The strobe window needs both the strobe license and multi-monitor support.
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.Strobe) && s_licenseService.IsMultiMonitorSupportEnabled())
            {
                m_StrobeWindowUpdater.ShowStrobe();
            }

            CreateDynamicRollMapWindowAndData();

            UnfreezeResultWindows();

            if (m_DefectQueueService is not null)
            {
                m_DefectQueueService.Show(Brilato.Core.tsProductionData.Instance.MachineStopped, false);
            }
        }

        /// <summary>
        /// sets tsProductionData.Instance.CameraAcquisitionEnabled = true, do an asynch start of the camera thread ,butLiveViewIsStartButton = true and sets Button Image to STOP
        /// </summary>
        private void ResumeAcquisitionAndActualiseStartButton()
        {
            // Setting butLiveViewIsStartButton to false means the button now offers Stop, matching
            // the Stop image.
            tsProductionData.Instance.CameraAcquisitionEnabled = true;
            this.butLiveViewIsStartButton = false;
            this.butLiveView.Image = global::TubeScan.Properties.Resources.button_Stop;
            this.butLiveView.Refresh();

            // The front light illumination is updated and applied before the stripe camera is
            // switched to STARTED.
            MyVision.Controller.UpdateFrontLightIlluminationForStripeCameras();
            MyVision.ApplyUpdatedIlluminationData();
            mEyeThreadClassObject.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
        }

        /// <summary>
        /// Re-invokes itself on the UI thread when needed and passes aFromOtherThread on to the
        /// camera state change.
        /// </summary>
        private void StopLiveView(bool aFromOtherThread = false)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    this.StopLiveView(aFromOtherThread);
                }));
                return;
            }
            log.Info("Stopping Camera");  //5227

            // Acquisition is disabled and the button reset to Start before the camera is paused.
            tsProductionData.Instance.CameraAcquisitionEnabled = false;
            this.butLiveViewIsStartButton = true;
            this.butLiveViewBlinkingTimer.Stop();
            StopOffline();
            this.butLiveView.Image = global::TubeScan.Properties.Resources.button_Start;
            this.butLiveView.Refresh();

            // The stripe camera is only paused when its thread is running, so stopping without a
            // camera thread only resets the UI.
            if (tsThreadWatchDog.IsStripeCameraThreadRunning)
            {
                mEyeThreadClassObject.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED, aFromOtherThread);
            }
        }

        #endregion live view



        private void butTurnOff_Click(Object sender, EventArgs e)
        {
            // TopMost keeps the exit window above the other windows.
            exitWindow.TopMost = true;
            exitWindow.Show();
        }


        #endregion Show module Control

        #region Show module Inspection


        private void button_PdfCompareSettings_Click(object sender, EventArgs e)
        {
            // The comparison only runs when the inspection window returns true.
            bool validation = Brilato.Core.SystemSettings.PdfComparisonConfigurationExtension.ShowInspectionWindow(this.PdfComparisonSettings);

            if (validation)
            {
                CompareReferenceAgainstPdf();
            }
        }

        /// <summary>
        /// Toggles inspection. Enabling it is refused when both fine and coarse inspection are
        /// switched off.
        /// </summary>
        private void button_Inspection_Click(object sender, EventArgs e)
        {
            if (m_InspectionService.InspectionEnabled)
            {
                DeactivateInspection("Inspection manually disabled", false);
            }
            else
            {
                if (!m_InspectionSettings.UseFineInspection && !m_InspectionSettings.UseCoarseInspection)
                {
                    Brilato.Core.nqMessageBox.Show(UserMessages.BOTH_FINE_COARSE_DISABLED, Brilato.Core.nqMessageBox.nqMessageBoxButton.OK, true);
                    return;
                }

                bool validation = Brilato.Core.SystemSettings.PdfComparisonConfigurationExtension.ShowInspectionWindow(this.PdfComparisonSettings);
                if (validation)
                {
                    CompareReferenceAgainstPdf();
                }

                // Activation depends on IsInspectionAllowed, not on the window's result. The
                // validate-first message appears only when inspection is not allowed and the
                // window did not validate.
                if (Brilato.Core.SystemSettings.PdfComparisonConfigurationExtension.IsInspectionAllowed(this.PdfComparisonSettings))
                {
                    ActivateInspection();
                }
                else if (!validation)
                {
                    Brilato.Core.nqMessageBox.Show(JalbeNix.PdfValidation.Resources.Translations.VALIDATE_FIRST, Brilato.Core.nqMessageBox.nqMessageBoxButton.OK, true);
                }
            }
        }

        /// <summary>
        /// Does nothing without a reference image. Otherwise it updates the die cut and PDF list,
        /// then validates the current reference selection against the PDFs.
        /// </summary>
        private void CompareReferenceAgainstPdf()
        {
            TubeContracts.Inspection.ReferenceImage.IReferenceRepeatInfo refInfo = m_ReferenceImageService.ReferenceImageInfo;
            if (!refInfo.IsEmpty)
            {
                this.m_ReferenceValidationService.DieCut = this.m_OrderService.Current?.CurrentPosition?.DieCut;

                // pdf paths
                var newPdfReferencePaths = m_OrderService.Current?.CurrentPosition?.PdfReference;

                // With no existing PDF list, the new paths are taken as they are, without clearing
                // earlier results.
                if (m_ReferenceValidationService.PdfFiles is null || m_ReferenceValidationService.PdfFiles.Length == 0)
                {
                    // only new ones
                    if (newPdfReferencePaths is not null)
                    {
                        m_ReferenceValidationService.PdfFiles = newPdfReferencePaths;
                    }
                }
                else if (newPdfReferencePaths is not null)
                {
                    // The sorted set removes duplicates. Example: existing {a,b} with new {b,c}
                    // gives a union of 3, which differs from 2, so results are cleared and the
                    // list replaced. New {a} gives a union of 2, which matches, so nothing
                    // changes.
                    var unionOfNewAndExistingPdfs = new SortedSet<string>();
                    unionOfNewAndExistingPdfs.UnionWith(newPdfReferencePaths);
                    unionOfNewAndExistingPdfs.UnionWith(m_ReferenceValidationService.PdfFiles);

                    //check if any PDF has changed
                    if (unionOfNewAndExistingPdfs.Count != m_ReferenceValidationService.PdfFiles.Length)
                    {
                        // on changes clear comaparison results, amtching and pdf rendering
                        m_ReferenceValidationService.Clear();
                        //new pdfs
                        m_ReferenceValidationService.PdfFiles = unionOfNewAndExistingPdfs.ToArray();
                    }
                }

                //no else necessary
                using (Bitmap referenceImageSelection = refInfo.CurrentSelection.ToBitmap(refInfo.ColumnsInUse, refInfo.RowsInUse))
                {
                    // The selection bitmap is only needed for this call and is disposed by the
                    // using block afterwards.
                    m_ReferenceValidationService.ValidateImage(referenceImageSelection, m_RollSettings.PhysicalRepeatHeight_mm);
                }
            }
        }

        void OnOpenPdfCalibration()
        {
            // The guard flag stops a nested call from restarting live view or the bitmap update
            // while one is already running.
            if (m_IsPDFCalibrationValidation)
            {
                return;
            }

            m_IsPDFCalibrationValidation = true;

            // Live view is only started when a distortion UI service is registered and acquisition
            // is currently stopped.
            if ((IDistortionUIService)ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.DistortionUI] != null && butLiveViewIsStartButton)
            {
                StartLiveView();
            }

            UpdatePdfCalibrationBitmap();

            m_IsPDFCalibrationValidation = false;//calibration is finished
        }
        #endregion Show module Inspection
    }
}
