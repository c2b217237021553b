/*
 * Handles the main form's button clicks and service requests: opening editors, guarding the
 * settings dialog, changing lanes, editing the repeat length, switching units and resetting the
 * repeat counter when a roll changes. Editor requests share one size and position, chosen by
 * whether the main window may move. Lane changes go through the lane service, whose change event
 * compares lane snapshots and refreshes the reference image. The roll reset pauses normal data
 * processing, adds the roll's counts to the factory totals, closes and reopens roll map data
 * around a new roll ticket, and may queue production stop and start notifications and a PDF
 * report.
 */
using TubeUtilities;
using System;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using CameraLogic;
using Brilato.Core;
using Brilato.Core.Inspection;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using JalbeNix.Barcode;
using JalbeNix.RollMap;
using JalbeNix.ServiceRegistry;
using ImageUI;
using PerformanceMonitoring;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.MVVM;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;
using TubeControls;
using TubeForms;
using TubeHardware;
using TubeInterop;
using TubeLog;
using TubeRecorder;
using TubeResources;
using TubeStorage;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Workflow;
using TubeTraverse;
using TubeUpdate;
using TubeWpfControls.Utilities;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace TubeScan
{
    public partial class TubeScanMain : Form, ITSDebug
    {
        #region PDFCalibration
        /// <summary>
        /// Renders the selected reference repeat, using the columns and rows in use, into a bitmap
        /// and passes it to the distortion UI for calibration validation.
        /// </summary>
        private void UpdatePdfCalibrationBitmap()
        {
            var distortionUI = (IDistortionUIService) ServiceExtensions.Services[ServiceType.DistortionUI];
            TubeContracts.Inspection.ReferenceImage.IReferenceRepeatInfo referenceRepeat =
                 (ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService).
                     ReferenceImageInfo;
            // Runs only when a distortion UI service is registered and the reference repeat holds
            // data.
            if ((distortionUI != null) && (!referenceRepeat.IsEmpty))

            {

                // The bitmap is disposed as soon as ValidateCalibration returns, so it is valid
                // only during that call.
                using (Bitmap b = referenceRepeat.CurrentSelection.ToBitmap(referenceRepeat.ColumnsInUse, 
                    referenceRepeat.RowsInUse, false))
                        distortionUI.ValidateCalibration(b);
            }

        }
        #endregion

        #region QLink
        /// <summary>
        /// Does nothing unless PDF comparison is enabled in the settings.
        /// </summary>
        private void OnPdfComparisonRequested()
        {
            if (PdfComparisonConfigurationExtension.IsEnabled(PdfComparisonSettings))
            {
                // When the reference was already compared against the PDF and only one validation
                // is allowed, the earlier result is shown again instead of running a new
                // comparison.
                if ((m_ReferenceValidationService.ReferenceImageComparedAgainstPDF) && 
                    !(PdfComparisonSettings.MultipleValidationsAllowed))
                    ((IReferenceValidationService) ServiceExtensions.Services[ServiceType.ReferenceValidation]).ReviewValidatedView();
                else
                    CompareReferenceAgainstPdf();
            }
        }
        private void OnOpenDeltaEEditorRequested()
        {
            // Size and position come from the same window mode check, so with a fixed main window
            // every editor opened here covers the primary monitor.
            var desiredSize = GetDesiredSize();
            var desiredLocation = GetWindowPosition();
            ServiceAccess.DeltaEService.OpenEditor(desiredSize, desiredLocation);
        }

        private void OnOpenBarcodeEditorRequested()
        {
            var desiredSize = GetDesiredSize();
            var desiredLocation = GetWindowPosition();
            ServiceAccess.BarcodeService.OpenEditor(desiredSize, desiredLocation);
        }

        private void OpenNumberRecognitionEditorRequested()
        {
            var desiredSize = GetDesiredSize();
            var desiredLocation = GetWindowPosition();
            ServiceAccess.NumberRecognitionService.OpenEditor(desiredSize, desiredLocation);
        }

        /// <summary>
        /// A fixed main window places editors at the primary monitor's top-left corner, and a
        /// movable one places them at the form's current location.
        /// </summary>
        private Point GetWindowPosition()
        {
            if (!m_UISettings.MovableMainWindow)
            {
                return nqConst.PrimaryMonitorRectangle.Location;
            }
            return Location;
        }

        /// <summary>
        /// A movable main window gets a constant 1024 by 768 editor, whatever size the form has.
        /// </summary>
        private Size GetDesiredSize()
        {
            if (!m_UISettings.MovableMainWindow)
            {
                return nqConst.PrimaryMonitorRectangle.Size;
            }
            return new Size(1024, 768);
        }
        #endregion

        #region Button-Handling

        private void butSetup_Click(object sender, EventArgs e)
        {
            // No prompt is needed when no code is configured (null, empty or whitespace) or when
            // the settings window is already visible. && binds tighter than ||, so the visibility
            // test needs a non-null window.
            bool showSettings = string.IsNullOrWhiteSpace(m_UISettings.SettingsDlgCode) ||
                                settingsWindow != null && settingsWindow.Visible;

            // Do we need to ask for code ?
            if (!showSettings)
            {
                // A null result means the keyboard was cancelled; settings stay closed and no
                // message is shown.
                var code = nqTextKeyboard.GetStringFromTextKeyboard(null, "Code");
                if (code != null)
                {
                    // Both strings are upper-cased, so the check ignores case: typing "abc12"
                    // matches a configured "ABC12".
                    string codeReq = m_UISettings.SettingsDlgCode.ToUpper();
                    if (code.ToUpper() == codeReq)
                    {
                        showSettings = true;
                    }
                    else
                    {
                        nqMessageBox.Show(UserMessages.INCORRECT_CODE_ACCESS_DENIED, nqMessageBox.nqMessageBoxButton.OK);
                    }
                }
            }

            // Should/can we open it ??
            if (showSettings)
            {
                ShowSettings();
            }
        }

        /// <summary>
        /// Expects settingsWindow to exist. Other dynamic windows are minimized before
        /// BringToFront, so the settings window ends up on top.
        /// </summary>
        internal void ShowSettings()
        {
            settingsWindow.Show();
            MinimizeDynamicWindows();
            settingsWindow.BringToFront();
        }

        public void GrabNewReferenceImage()
        {
            DiscardReferenceImage(true);
        }

        /// <summary>
        /// The button "set reference" is pressed
        /// </summary>
        private void RequestReferenceImage()
        {
            // The request is set only when the camera initialized; otherwise the flag becomes
            // false, which also clears any earlier pending request.
            m_ReferenceImageService.TakeNewReference = tsProductionData.CameraInitializedOK;
            // A sequence capture also needs either an expected traversing camera or the
            // TcGuiSimulation command-line argument.
            tsTCProductionData.Instance.TakeNewReferenceImageSequence = m_ReferenceImageService.TakeNewReference &&
                                                                        (m_HardwareSettings.TraversingCameraExpected ||
                                                                         CommandLineParser.Arguments.Instance[
                                                                             "TcGuiSimulation"].IsSet);
            // The open traversing camera control window is told to update its sequence image at
            // once.
            if (traversingCameraControlWindow != null)
            {
                traversingCameraControlWindow.ForceSequenceImageUpdate();
            }
        }

        /// <summary>
        /// A right click while fine inspection is used lets the user
        /// change the number of lanes, any other click grabs a new reference image.
        /// </summary>
        private void butReference_MouseUp(object sender, MouseEventArgs e)
        {
            // HasFlag tests the right button bit. A right click without fine inspection falls
            // through to the else branch and grabs a reference like any other click.
            if (e.Button.HasFlag(MouseButtons.Right) && (m_InspectionSettings.UseFineInspection))
            {
                var laneDividerSettings = ServiceExtensions.Settings[SettingsType.LaneDivider] 
                    as ILaneDividerSettings;

                // In enhanced mode the lane button stays disabled while the lane configuration
                // view is shown.
                if (laneDividerSettings.UseEnhancedLaneSettings)
                {
                    butSetNoOfLanes.Enabled = false;
                    m_LaneConfigurationViewModel.Reload(true, false);
                    m_MVVMService.ShowView(m_LaneConfigurationViewModel);
                }
                else
                {
                    // A null result means the entry was cancelled, and the lanes stay unchanged.
                    int? lanes = nqNumKeyboard.GetIntFromNumericalKeyboard();
                    if (lanes != null)
                    {
                        // Inspection is turned off before the lanes are rebuilt, so it never runs
                        // on a half-changed lane layout.
                        DeactivateInspection("Reference right click", false);
                        // A roll reset is requested, but CreateNewLanes performs it only when the
                        // lane count actually changes.
                        CreateNewLanes((int)lanes, true);
                        return;
                    }
                }
            }
            else
            {
                // create new reference image
                GrabNewReferenceImage();
            }
        }

        /// <summary>
        /// Discards the current reference sequence, then requests a new one under the same camera
        /// and traversing conditions as RequestReferenceImage, without touching the single
        /// reference image flag.
        /// </summary>
        public void GrabNewReferenceImageSequence()
        {
            m_RepeatReferenceHandling.DiscardReferenceImageSequence();
            var ok = tsProductionData.CameraInitializedOK;
            tsTCProductionData.Instance.TakeNewReferenceImageSequence =
                ok && (m_HardwareSettings.TraversingCameraExpected ||
                      CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet);
        }

        /// <summary>
        /// Same choice as the right-click path on the reference button, but the view is reloaded
        /// with the other pair of flags.
        /// </summary>
        private void butSetNoOfLanes_Click(object sender, EventArgs e)
        {
            var laneDividerSettings = ServiceExtensions.Settings[SettingsType.LaneDivider] 
                as ILaneDividerSettings;

            if (laneDividerSettings.UseEnhancedLaneSettings)
            {
                butSetNoOfLanes.Enabled = false;
                m_LaneConfigurationViewModel.Reload(false, true);
                m_MVVMService.ShowView(m_LaneConfigurationViewModel);
            }
            else
            {
                int? lanes = nqNumKeyboard.GetIntFromNumericalKeyboard();
                if (lanes != null)
                {
                    DeactivateInspection("Number of lanes changed", false);
                    CreateNewLanes((int)lanes, true);
                }
            }
        }

        private void OnLanesChanged(object sender, bool allChanged)
        {
            // The previous snapshot is read before a new one is taken, because the comparisons
            // below need the state from before the change.
            var oldSnapshot = m_SnapshotLaneService.SnapshotWebLanes;

            if (!IsLaneMoving)
            {
                // Snapshots are taken only while no lane is being moved; a drag in progress
                // refreshes only the dividers.
                m_SnapshotLaneService.TakeLaneSnapshot();

                // With no earlier snapshot, the new one serves as both sides, so the comparison
                // below runs against a real snapshot rather than against null.
                if(oldSnapshot == null)
                    oldSnapshot = m_SnapshotLaneService.SnapshotWebLanes;

                // Reference lanes are rebuilt only while inspection is off.
                if (!m_InspectionService.InspectionEnabled)
                {
                    m_RepeatReferenceHandling.ReInitReferenceLanes();
                }
            }

            // Divider drawing is refreshed on every event, including those raised during a lane
            // move.
            RefreshLaneDividers();

            // Boundary and movement checks and the finalized event happen only once lanes stop
            // moving, so listeners receive one finalize per completed change.
            if (!IsLaneMoving)
            {
                var boundariesChanged = m_SnapshotLaneService.SnapshotWebLanes.InspectionBoundariesChanged(oldSnapshot);
                var anyLaneMoved = m_SnapshotLaneService.SnapshotWebLanes.InspectionMoved(oldSnapshot);
                var movedTogether = m_SnapshotLaneService.SnapshotWebLanes.InspectionMovedTogether(oldSnapshot);

                AfterLaneSeparatorChanged(boundariesChanged, anyLaneMoved, movedTogether);

                m_LaneService.FireLanesChangeFinalized();
            }
        }

        public void AfterLaneSeparatorChanged(bool boundariesChanged = false, 
            bool anyLaneMoved = false, bool movedTogether = false)
        {
            // Both the displayed reference and the min/max images depend on lane layout, so both
            // are renewed, but only when a reference image exists.
            if (m_ReferenceImageService.ReferenceImagePresent)
            {
                RefreshReferenceImageInTubeScanMain();
                m_InspectionService.InvalidateMinMaxImages();
            }
        }

        /// <summary>
        /// the user changed the number of lanes
        /// </summary>
        private void CreateNewLanes(int numberOfLanes, bool resetRoll = true)
        {
            // Clamps the count to 1..MaxNumberOfLanes; with a maximum of 8, an entry of 0 becomes
            // 1 and an entry of 12 becomes 8.
            if (numberOfLanes < 1)
                numberOfLanes = 1;
            if (numberOfLanes > m_LaneDividerSettings.MaxNumberOfLanes)
                numberOfLanes = m_LaneDividerSettings.MaxNumberOfLanes;

            // Compared after clamping: with 4 lanes and an entry of 4, lanes are rebuilt but the
            // roll is not reset.
            resetRoll =  resetRoll && (numberOfLanes != m_LaneService.LaneCount);

            m_LaneService.SetLanes(numberOfLanes);
            ShowNewReference();

            if (resetRoll)
            {
                // The reset runs without a production state change and without asking the user.
                RepeatCountResetEventHandler(false, false);
            }
        }
        #endregion

        #region RepeatSettings

        public void UpdateRepeatInfo()
        {
            // On a cylinder the button shows how many repeats fit on it, and the unit button is
            // hidden because a count has no unit.
            if (m_CylindersSettings.UseCylinder)
            {
                // Math.Round rounds halves to even by default: a 1000 mm cylinder with a 400 mm
                // repeat gives 2.5 and shows 2.
                butSetRepeatLength.Text = Convert.ToString((int)Math.Round(m_CylindersSettings.RealLengthMM / m_RollSettings.PhysicalRepeatHeight_mm));
                lblRepeatLength.Text = UserMessages.REPEATS_ON_CYLINDER;
                butRepeatLengthUnitSelect.Visible = false;
            }
            else
            {
                lblRepeatLength.Text = UserMessages.REPEAT_LENGTH;
                butRepeatLengthUnitSelect.Visible = true;
                // Metric shows millimetres to one decimal; otherwise the height is converted to
                // inches and shown to two decimals.
                if (m_UserIOSettings.Metric)
                {
                    butSetRepeatLength.Text = Convert.ToString(Math.Round(m_RollSettings.PhysicalRepeatHeight_mm, 1));
                }
                else
                {
                    double inch = AuxiliaryFunctions.Convert.Length.From_mm_To_inch(m_RollSettings.PhysicalRepeatHeight_mm);

                    butSetRepeatLength.Text = Convert.ToString(Math.Round(inch, 2));
                }
            }
        }

        private void butSetRepeatLength_Click(object sender, EventArgs e)
        {
            if (!m_CylindersSettings.UseCylinder)
            {
                // Without a cylinder the user enters a length; a cancelled or out-of-range entry
                // leaves the height unchanged.
                ChangeRepeatLengthByEnteringMillimeters();

                // The controller receives the height even if the entry was cancelled, in which
                // case the unchanged value is sent again.
                if (m_HardwareSettings.TraversingCameraExpected)
                {
                    // The height is expressed in encoder steps: 500 mm with a 0.1 mm encoder
                    // resolution gives 5000 subdivisions, sent with the trigger offset reset to
                    // zero.
                    int repeatSubdivisions = (int)Math.Round(m_RollSettings.PhysicalRepeatHeight_mm / m_HardwareSettings.TraversingCamera_EncoderResolution_mm);
                    SendCylinderHeightToController(repeatSubdivisions, ResetTriggerOffsetControl.tocResetToZero);
                }
            }
            else
            {
                ChangeRepeatLengthByEnteringNumberOfRepeats();
            }

            // Forces a full collection, waits for finalizers, then collects again so objects
            // released by those finalizers are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void ChangeRepeatLengthByEnteringMillimeters()
        {
            // The keyboard opens with the current height in user units, and the entry is converted
            // back to millimetres before checking.
            double? setWhat = nqNumKeyboard.GetDoubleFromNumericalKeyboard(m_UserIOConversionService.MMToUser(m_RollSettings.PhysicalRepeatHeight_mm));
            if (!setWhat.HasValue)
                return; // Canceled
            const int MinimumHeight_Lines = 1;
            int maximumHeight_Lines = m_RollSettings.MaxCameraRepeatHeight_lines;
            double lengthMM = m_UserIOConversionService.UserToMM(setWhat.Value);
            // Validation happens in camera lines: 600 mm at 0.1 mm per line is 6000 lines,
            // accepted only if 6000 does not exceed MaxCameraRepeatHeight_lines.
            double lengthLines = lengthMM / m_HardwareSettings.StripeCameraResolutionMM;
            // Values outside the range are dropped silently, with no message.
            if (lengthLines < MinimumHeight_Lines || lengthLines > maximumHeight_Lines)
                return;

            SetNewRepeatHeight_mm(lengthMM);
        }

        private void ChangeRepeatLengthByEnteringNumberOfRepeats()
        {
            // The keyboard is prefilled with the current repeat count, rounded the same way as the
            // button text.
            int numberOfRepeats = (int)Math.Round(m_CylindersSettings.RealLengthMM / m_RollSettings.PhysicalRepeatHeight_mm);
            int? repeats = nqNumKeyboard.GetIntFromNumericalKeyboard(numberOfRepeats + "");
            if (!repeats.HasValue)
                return;
            const int MinimumHeight_Lines = 1;
            // The upper limit is the number of whole stripes on the cylinder; the int cast
            // truncates, so 1200 mm with 50 mm stripes allows at most 24.
            int maximumHeight_Lines = (int)(m_CylindersSettings.RealLengthMM / m_ScanModeInspectionSettings.PhysicalStripeHeight_mm);
            int repeatCount = repeats.Value;
            // The lower limit of 1 also keeps a zero count out of the division below.
            if (repeatCount < MinimumHeight_Lines || repeatCount > maximumHeight_Lines)
                return;

            // The height is the cylinder length shared evenly: 1200 mm and 4 repeats set 300 mm.
            SetNewRepeatHeight_mm((m_CylindersSettings.RealLengthMM) / repeatCount);
        }

        private void SetNewRepeatHeight_mm(double newHeight)
        {
            // Only writes the setting; this method does not refresh the button text.
            m_RollSettings.PhysicalRepeatHeight_mm = newHeight;
        }

        /// <summary>
        /// Sets the unit button and speed label for the current unit system, then rewrites the
        /// repeat value so the number matches the new unit.
        /// </summary>
        private void Update_LengthUnit_butSetRepeatLength_Text()
        {
            if (m_UserIOSettings.Metric)
            {
                butRepeatLengthUnitSelect.Text = "mm";
                lblSpeedText.Text = UserMessages.SPEED_M_MIN;
            }
            else
            {
                butRepeatLengthUnitSelect.Text = "Inch";
                lblSpeedText.Text = UserMessages.SPEED_FT_MIN;
            }
            UpdateRepeatInfo();
        }

        /// <summary>
        /// Button for Change between mm and inch System
        /// </summary>
        private void butRepeatLengthUnitSelect_Click(object sender, EventArgs e)
        {
            // Toggles the unit system and redraws everything that depends on it.
            m_UserIOSettings.Metric = !m_UserIOSettings.Metric;
            Update_LengthUnit_butSetRepeatLength_Text();
        }

        #endregion

        #region RepeatCounter

        private void button_TotalRepeats_Click(object sender, EventArgs e)
        {
            ShowTotalCountWindow();
        }

        private void ShowRepeatOverflowWindow()
        {
            // Invoke is synchronous, so callers on other threads return only after the window is
            // handled on the UI thread.
            if (InvokeRequired)
            {
                Invoke((Action) (() => ShowRepeatOverflowWindow()));
                return;
            }

            // Inspection cannot be switched on while the overflow window is up; the roll reset
            // re-enables the button.
            EnableInspectionButton(false);

            // A window that already exists is neither recreated nor shown again, so repeated
            // overflow calls keep a single window.
            if (repeatOverflowWindow == null)
            {
                repeatOverflowWindow = new nqRepeatOverflowWindow( 
                m_RollSettings.MaximumNumberOfRepeatsOverflowAutoresetSecondes);
                repeatOverflowWindow.ResetEvent += new nqRepeatOverflowWindow.ResetEventDelegate(RepeatCountResetEventHandler);
                repeatOverflowWindow.CreateAndShowPdfReportEvent += new Action(totalCountWindow_CreateAndShowPdfReportEventHandler);
                repeatOverflowWindow.FormClosed += new FormClosedEventHandler(repeatOverflowWindow_FormClosed);

                // The before-dialog event is raised ahead of Show, and the main form becomes the
                // window's owner.
                SystemProvider.Instance.RaiseBeforeDialogShownEvent();

                repeatOverflowWindow.Show(this);
            }
        }

        private void ShowTotalCountWindow()
        {
            // The window is recreated after being disposed; the constructor is told whether a roll
            // map window currently exists.
            if ((totalCountWindow == null) || (totalCountWindow.IsDisposed))
            {
                totalCountWindow = new nqTotalCountWindow(dynamicRollMapWindow != null);
                totalCountWindow.ResetEvent += new nqTotalCountWindow.ResetEventDelegate(RepeatCountResetEventHandler);
                totalCountWindow.CreateAndShowPdfReportEvent += new Action(totalCountWindow_CreateAndShowPdfReportEventHandler);
                totalCountWindow.FormClosed += new FormClosedEventHandler(totalCountWindow_FormClosed);
            }
            // Shows and raises the window on every call, whether or not it was just created.
            totalCountWindow.Show();
            totalCountWindow.BringToFront();
        }

        /// <summary>
        /// The position argument is ignored; returning true marks the request as handled.
        /// </summary>
        private bool ShowTotalCountWindow(long aPos)
        {
            _inv_ShowTotalCountWindow();
            return true; //handled
        }

        /// <summary>
        /// Repeat reset request.
        /// </summary>
        /// <param name="isStateChangeRequested">True if QLink is stating whether or not the roll changes is o be allowed</param>
        /// <param name="askForConfirmation">True if message box is to be displayed before executing the reset</param>
        /// <returns>True if the CreateAndShowPdfReport was requested because the pdf is not automatically produced at this reset</returns>
        internal bool RepeatCountResetEventHandler(bool isStateChangeRequested = false, bool askForConfirmation = false)
        {
            // Invoke blocks until the UI-thread call finishes, so shouldCreatePdf holds the inner
            // result before it is returned.
            if (InvokeRequired)
            {
                var shouldCreatePdf = false;
                Invoke((Action)(() => {shouldCreatePdf = RepeatCountResetEventHandler(isStateChangeRequested, askForConfirmation);}));
                return shouldCreatePdf;
            }

            var rollTicket = m_OrderService.CurrentRollTicket;
            string rollUniqueID = rollTicket.RollID;
            // A RollID of "-" is replaced by the roll number in the confirmation text.
            if (rollUniqueID == "-")
            {
                rollUniqueID = rollTicket.RollNumber.ToString();
            }
            // Confirmation is asked only when requested and in production; answering No returns
            // false with nothing reset.
            if (askForConfirmation)
                if (m_QLinkProductionService.IsInProduction)
                    if (nqMessageBox.Show(String.Format(JalbeNix.QLink.Resources.Translations.WARNING_ROLL_RESET_CONFIRMATION, rollUniqueID), nqMessageBox.nqMessageBoxButton.YesNo) == DialogResult.No)
                        return false;

            bool shouldCreatePdfAtThePend = false;

            // Returns false without resetting when data processing is not running.
            if (!DataProcessing.IsAlive)
                return false;

            // Pause handshake: set the pause flag, queue a BreakTask, then pump UI messages until
            // processing reports it is paused, so counters are not changed while lines are
            // processed.
            tsProductionData.Instance.PauseNormalDataProcessing = true;
            SequentialTasks.ConcurrentTasks.Add(new BreakTask());
            while (!tsProductionData.Instance.NormalDataProcessingPaused)
                Application.DoEvents();


            // The finished roll's counts are added to the factory totals before the roll counter
            // is swapped, and the reset counter grows by one.
            m_FactoryService[FactoryData.RepeatCount] += m_RollCounter.RepeatCount;
            m_FactoryService[FactoryData.DefectiveRepeatCount] += m_RollCounter.DefectiveRepeatCount;
            m_FactoryService[FactoryData.NotInspectedRepeatCount] += m_RollCounter.NotInspectedRepeats;
            m_FactoryService[FactoryData.RollResets] += 1;

            // The repeat index is captured before the swap; it reverts the traversing camera's
            // sequence counter and later decides whether a report is made and what is logged.
            var repeatCounterToRevert = m_RollCounter.RepeatIndex;
            tsTCProductionData.Instance.RevertRepeatCounterRelativeOfSequenceStart(repeatCounterToRevert);

            // Clearing these flags lets the defect and final stop triggers fire again on the new
            // roll.
            m_RepeatCounterForDefectAlreadyTrigged = false;
            m_RepeatCounterForFinalStopAlreadyTrigged = false;

            // Roll map data is closed while the old roll ticket is still current, so the reader is
            // unregistered from the old roll.
            CloseDynamicRollMapWindowAndData();

            m_DefectQueueService.Reset();
            if (m_QLinkProductionService.IsInProduction)
            {
                if (s_licenseService.IsRunningWorkflow())
                {
                    // Roll counters are updated only when the order has some; the roll is finished
                    // in workflow production either way.
                    if (m_OrderService.Current.RollCounters.ToArray().Length != 0)
                    {
                        m_OrderService.Current.UpdateRollCounters(rollTicket, m_RollCounterSettings.CountNotInspectedAsDefect);
                        SetWorkflowCounterText(false /*Counter Update*/);
                    }
                    m_OrderService.FinishRoll();
                    if (isStateChangeRequested)
                    {
                        var notification = new ConnectNotification(ConnectNotificationType.ProductionStop, rollTicket, m_OrderService.Current);
                        var ansync = ServiceExtensions.Services[ServiceType.AsyncEventQueue] as IAsyncEventQueueService;
                        // The notification is queued on the async event queue rather than raised
                        // here. A missing queue or a refused Enqueue only logs, and the ?. skips
                        // raising when no QLinkConnect service is registered.
                        bool queuedSuccessfully = ansync != null && ansync.Enqueue(() => { (ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectNotificationService)?.RaiseInspectionEvent(notification); });
                        if (!queuedSuccessfully)
                            log.Info("Couldn't enqueue ProductionStop Event.");
                    }
                }
            }
            m_RollCounter.Swap(false);

            // A report is considered only with the PDFReport license and at least one repeat on
            // the roll.
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.PDFReport) && repeatCounterToRevert > 0)
            {
                // && binds tighter than ||, so this holds with no Workflow license, on a QLink
                // rewinder, in workflow production, or when CreateInMakeReady is set.
                if (!s_licenseService.IsLicenseFeatureEnabled(Licenses.Workflow) || s_licenseService.IsQLinkRewinder() ||
                    (s_licenseService.IsLicenseFeatureEnabled(Licenses.Workflow) && !s_licenseService.IsQLinkRewinder() && m_QLinkProductionService.IsInProduction || m_PdfReportSettings.CreateInMakeReady))
                {
                    // Automatic creation uses the old roll ticket; otherwise, if asking is
                    // enabled, the method returns true to report that the PDF was not made
                    // automatically.
                    if (m_PdfReportSettings.AutomaticallyCreateReportOnRollReset)
                    {
                        CreateReport(rollTicket.RollID, ((IRollTicketInfo) rollTicket).RollNumber, false,
                            ((IRollTicketInfo) rollTicket).IsInProduction);
                    }
                    else if (m_PdfReportSettings.AskToCreateAfterReset)
                    {
                        shouldCreatePdfAtThePend = true;
                        AskToCreateAndShowPdfReport(totalCountWindow, false);  
                    }
                }
            }

            // The production state change is based on the old roll ticket, and rewinders skip it.
            if (isStateChangeRequested && !s_licenseService.IsQLinkRewinder())
            {
                ChangeProductionState(rollTicket);
            }
            // From here rollTicket refers to the new roll, which the ProductionStart notification
            // carries.
            m_OrderService.GenerateNewRollTicket();
            rollTicket = m_OrderService.CurrentRollTicket;
            if (s_licenseService.IsRunningWorkflow())
            {
                // IsInProduction is read after the state change above, so it reflects the new
                // state: a start is announced in production, otherwise the job is cleared.
                if (m_QLinkProductionService.IsInProduction)
                {
                    if (isStateChangeRequested)
                    {
                        var notification = new ConnectNotification(ConnectNotificationType.ProductionStart, rollTicket, m_OrderService.Current);
                        var ansync = ServiceExtensions.Services[ServiceType.AsyncEventQueue] as IAsyncEventQueueService;
                        bool queuedSuccessfully = ansync != null && ansync.Enqueue(() => { (ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectNotificationService)?.RaiseInspectionEvent(notification); });
                        if (!queuedSuccessfully)
                            log.Info("Couldn't enqueue ProductionStart Event.");
                    }
                }
                else if (isStateChangeRequested)
                {
                    ResetToNoJob();
                }
            }

            // Roll map data is reopened for the new roll before processing is unpaused, so new
            // lines go into the new roll's data.
            CreateDynamicRollMapWindowAndData();
            tsProductionData.Instance.PauseNormalDataProcessing = false;

            m_featureControl.OnNewRoll();

            // Undoes the overflow state: the flag is cleared and the inspection button returns to
            // the current inspection status.
            repeatOverflowReached = false;
            EnableInspectionButton(CurrentInspectionEnabledStatus);

            log.Info("Reset repeat counter at repeat {0}", repeatCounterToRevert);

            UnfreezeResultWindows();

            return shouldCreatePdfAtThePend;
        }

        /// <summary>
        /// Clears the order, turns inspection off, clears the job name and sets the workflow label
        /// to 0.
        /// </summary>
        private void ResetToNoJob()
        {
            m_OrderService.Reset();
            m_InspectionService.DeactivateInspection("ResetToNoJob");
            m_StorageService.CurrentJobName = null;
            button_WorkflowLabels.Text = @"0";
        }

        /// <summary>
        /// Returns the production service's result for the state change from the given roll ticket.
        /// </summary>
        private bool ChangeProductionState(IRollTicket prev)
        {

            return m_QLinkProductionService.ChangeState(prev);
        }

        /// <summary>
        /// Stops the roll map and snapshot threads, closes the defect file and resets line
        /// counters; in production it also unregisters the roll map reader from the current roll,
        /// logging a warning on failure.
        /// </summary>
        private void CloseDynamicRollMapWindowAndData()
        {
            StopDynamicRollMapProcessingThread();

            m_DefectFileService.Close();
            StopSnapshotRecordingThread();

            if (m_StatisticsService != null)
            {
                m_StatisticsService.ResetCurrentLastProcessedLinesCounters();
            }

            if (m_QLinkProductionService.IsInProduction)
            {
                if(!new RollUserList(this.m_OrderService.CurrentRollTicket).Unregister(DYNAMIC_ROLLMAP_READER))
                    log.Warn("Couldn't unregister {0} for roll {1}", DYNAMIC_ROLLMAP_READER, this.m_OrderService.CurrentRollTicket.RollUniqueID);
            }
        }

        private void CreateDynamicRollMapWindowAndData()
        {
            if (m_QLinkProductionService.IsInProduction)
            {
                // In production the roll map reader registers on the current roll ticket; a
                // failure is logged as an error and does not stop the rest.
                RollUserList rollUserList = new RollUserList(this.m_OrderService.CurrentRollTicket);
                if (!rollUserList.RegisterReader(DYNAMIC_ROLLMAP_READER))
                    log.Error("Unable to register inspection roll map reader {0} for roll {1}", DYNAMIC_ROLLMAP_READER, rollUserList.RollUniqueID);
            }
            if (tsProductionData.Instance.RunDynamicRollMap)
            {
                // The processing thread is started only when no defect file is open, while the
                // window is always created when dynamic roll map is enabled.
                if (!m_DefectFileService.IsFileOpen)
                {
                    CreateAndStartDynamicRollMapProcessingThread();
                }
                CreateDynamicRollMapWindow();
            }
            else
            {
                // With dynamic roll map off, an existing window is destroyed.
                DestroyDynamicRollMapWindow();
            }
            if (tsProductionData.Instance.RunSnapshotRecording)
            {
                CreateAndStartSnapshotRecordingThread();
            }
        }

        private void OnProductionStateChangeRequest(bool confirmationRequired)
        {
            // A full order directory is checked once more; if it is still full the request ends
            // silently.
            if(m_OrderDirectoryFull)
            {
                CheckNASSpace();
                if(m_OrderDirectoryFull)
                    return;
            }
            var toContinue = true;

            var prev = m_QLinkProductionService.CurrentState;

            // Nothing changes while the order service is not ready.
            if (!m_OrderService.IsReady)
            {
                nqMessageBox.Show(JalbeNix.QLink.Resources.Translations.QLINK_NOT_READY, nqMessageBox.nqMessageBoxButton.OK);
                return;
            }

            // Without a workflow, production is refused unless production without QLink is
            // configured.
            if (prev == JalbeNix.QLink.Services.ProductionState.ProductionStates.NoWorkflow && !m_QLinkConfig.UseProductionWithoutQLink)
            {
                log.Warn("Current TubeScan session is not licensend for QLink Press/Archiver");
                nqMessageBox.Show(JalbeNix.QLink.Resources.Translations.WARNING_NO_QLINK_LICENSE, nqMessageBox.nqMessageBoxButton.OK);
                return;
            }

            // Entering production needs dynamic roll map, a reference image and an order that can
            // change.
            if (prev.Next == JalbeNix.QLink.Services.ProductionState.ProductionStates.InProduction)
            {
                if (!m_RollMapSettings.UseDynamicRollMap)
                {
                    // The callback turns roll map on and calls this method again with the same
                    // confirmation flag, so the checks are repeated; the current call returns
                    // after the dialog.
                    Action activateDynamicRollMapCallback = () =>
                    {
                        m_RollMapSettings.UseDynamicRollMap = true;
                        OnProductionStateChangeRequest(confirmationRequired);
                    };
                    new InteractionWindow(
                        "Dynamic RollMap is not activated though necessary for using QLink Workflow. Do you wish to activate RollMap and start production?",
                        activateDynamicRollMapCallback).ShowDialog();
                    return;
                }
                if (!m_ReferenceImageService.ReferenceImagePresent)
                {
                    nqMessageBox.Show(UserMessages.NO_REFERENCE_IMAGE, nqMessageBox.nqMessageBoxButton.OK);
                    toContinue = false;
                }
                else if (!m_OrderService.CanChangeOrder())
                {
                    nqMessageBox.Show(JalbeNix.QLink.Resources.Translations.NO_ORDER_NO_PRODUCTION, nqMessageBox.nqMessageBoxButton.OK);
                    // Without a usable order the user is sent straight to roll info entry, and
                    // production does not start.
                    ShowQLinkRollInfoInputWindow();
                    toContinue = false;
                }
            }
            if (prev.Next == JalbeNix.QLink.Services.ProductionState.ProductionStates.InProduction && !m_OrderService.IsReady)
            {
                nqMessageBox.Show(JalbeNix.QLink.Resources.Translations.QLINK_OFFLINE_PRODUCTION_ON, nqMessageBox.nqMessageBoxButton.OK);
                toContinue = false;
            }
            else if (prev.Next == JalbeNix.QLink.Services.ProductionState.ProductionStates.MakeReady)
            {
                // Going to make-ready asks the user only when confirmation is required; No cancels
                // the change.
                if (confirmationRequired)
                    if (nqMessageBox.Show(JalbeNix.QLink.Resources.Translations.WARNING_PRODUCTION_STATE_OFF, nqMessageBox.nqMessageBoxButton.YesNo) == DialogResult.No)
                        toContinue = false;
            }

            // toContinue is always true inside this branch, so the reset runs as a state change,
            // without its own confirmation.
            if (toContinue)
                RepeatCountResetEventHandler(toContinue, false);
        }
        #endregion

        #region RollMap

        private void CreateDynamicRollMapWindow()
        {
            if (tsProductionData.Instance.RunDynamicRollMap)
            {
                // The window and its event handlers are set up once; later calls reuse it, and the
                // window also becomes the defect presenter.
                if (dynamicRollMapWindow == null)
                {
                    dynamicRollMapWindow = new DispatcherWindowThread<nqWPFRollMapWindow>("RollMapWindow");
                    dynamicRollMapWindow.Window.Closing += dynamicRollMapWindow_CollapsingOrClosing;
                    dynamicRollMapWindow.Window.DefectTeach += DynamicRollMapWindow_DefectTeach;
                    dynamicRollMapWindow.Window.DefectSelected += dynamicRollMap_DefectSelected;
                    dynamicRollMapWindow.Window.EventSelected += dynamicRollMapWindow_EventSelected;
                    dynamicRollMapWindow.Window.FreezeClicked += dynamicRollMap_FreezeClicked;
                    dynamicRollMapWindow.Window.FreezeChanged += DynamicRollMapWindow_FreezeChanged;
                    dynamicRollMapWindow.Window.Released += dynamicRollMap_EvtRelease;
                    // The window's reset button calls the roll reset handler directly, with
                    // default arguments.
                    dynamicRollMapWindow.Window.NullResetClicked += RepeatCountResetEventHandler;

                    TubeScanServer.DefectPresentersRegistrarInstance.Presenter = dynamicRollMapWindow.Window;
                }

                // Applies to both new and existing windows: with inspection off and iconize
                // enabled, the window is minimized unless the NoAutoHide argument is set.
                if (!m_InspectionService.InspectionEnabled && m_RollMapSettings.IconizeOnInspectionOff && !CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
                {
                    MinimizeDynamicRollMapWindow();
                }
            }
        }

        private void DynamicRollMapWindow_DefectTeach(SelectedDefect selected)
        {
            // Ignored when nothing is selected or no roll map processing object exists.
            if (selected == null || dynamicRollMapProcessingClassObject == null ) return;

            // Teaches the selection together with the waste mask at its defect position, and
            // remembers its defect and event storage indexes.
            dynamicRollMapProcessingClassObject.Teach(selected, m_DefectFileService.GetWasteMask(selected.DefectPosition));
            lastDefectSelectedDefectStorageIndex = selected.DefectStorageIndex;
            lastDefectSelectedEventStorageIndex = selected.EventStorageIndex;
        }

        private void DynamicRollMapWindow_FreezeChanged(bool isFrozen)
        {
            // Runs asynchronously on m_Dispatcher; the traversing camera live window is hidden
            // while the roll map is frozen.
            m_Dispatcher.InvokeAsync(() =>
            {
                if (traversingCameraControlWindow != null) 
                    traversingCameraControlWindow.InternalHideTCLiveWindow = isFrozen;
            });
        }
        #endregion
    }
}
