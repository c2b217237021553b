/*
 * Builds and drives the main inspection window's lane controls and status readouts.
 * GenerateLaneSizeButtons and GenerateDefectCountButtons must run first, because every later
 * method indexes the divider, counter and label arrays they fill. Lane geometry flows from the
 * lane service through RefreshLaneDividers to RefreshLaneCounters, then to RedrawLaneDividers and
 * RefreshRepeatZone. GuiUpdateTimer_Tick runs each timer tick on the UI thread and pulls counters,
 * speed, camera errors, ring-buffer lag, CPU load, temperatures and overload level into labels.
 * The speed-strobe fields keep their statistic across ticks, and DefectCountButton_Click flips the
 * enabled state of web lanes, which the counters later show in red.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using AuxiliaryFunctions;
using TubeForms;
using TubeRecorder;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.MVVM;
using TubeContracts.QLink;
using TubeControls;
using TubeHardware;
using TubeScan.Inspection;
using TubeScan.Zooming;
using TubeSystem.Workflow.NetCounters;
using Brilato.Licensing;
using Brilato.Core;
using JalbeNix.CameraLogic.CameraControl;
using JalbeNix.Lanes;
using JalbeNix.QLink;
using JalbeNix.QLink.UI;
using JalbeNix.QLink.UI.NetCounter;
using JalbeNix.RollMap;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using JalbeNix.Vision.Contracts;
using Color = System.Drawing.Color;
using FlatButton = TubeControls.FlatButton;
using Int16 = System.Int16;
using Size = System.Drawing.Size;
namespace TubeScan
{
    public partial class TubeScanMain : Form, ITSDebug
    {
        #region Instance Fields

        private bool workflowHasLaneInformations;
        /// <summary>
        /// Last inspection state seen by the timer tick; a mismatch with the inspection service
        /// triggers one settings-window update per transition.
        /// </summary>
        private bool inspectionActive;
        /// <summary>
        /// Incremented only on ticks where the factory service is running, so every tenth such tick
        /// (starting with the first) saves temperatures and missed frames.
        /// </summary>
        private long factoryTempRefreshCounter;

        private int machineStopRepeat;
        private bool repeatContainsMachineStop;
        private bool m_suppressDataOverrunHandling;

        internal RepeatRegistration m_RepeatRegistration;
        internal RepeatInspection m_RepeatInspection;
        internal RepeatReferenceHandling m_RepeatReferenceHandling;

        private bool m_suppressRefreshReference;

        private DispatcherWindowThread<nqWPFRollMapWindow> dynamicRollMapWindow;

        internal nqSettingsWindow settingsWindow;
        private TraversingCameraControlWindow traversingCameraControlWindow;
        private TraversingCameraWindowWPF traversingCameraWindowWPF;
        private nqTotalCountWindow totalCountWindow;
        private nqRepeatOverflowWindow repeatOverflowWindow;
        /// <summary>
        /// Draggable inner divider buttons; element i sits on view divider i + 1, so the outer
        /// boundaries have their own buttons.
        /// </summary>
        private Button[] laneButtons;
        private nqDefectCountWindow defectCountWindow;

        private nqVisualSettingsWindow visualSettingsWindow;
        private nqInspectionSettingsWindow inspectionSettingsWindow;
        private nqReportManagementWindow reportManagementWindow;
        private nqJobManagementWindow jobManagementWindow;

        private QLinkRewinder m_QLinkRewinder;
        private OrderNetCountersWindow m_QLinkNetCounterWindow;

        public bool ShouldShutdownSystem;
        public bool PowerLineDown;
        private uEyeThreadClass mEyeThreadClassObject;
        private Brilato.Core.nqDynamicRollMapProcessingClass dynamicRollMapProcessingClassObject;
        private Brilato.Core.nqSnapshotRecordingClass snapshotRecordingClassObject;
        const int BarMaxHeight = 240;
        const int BarBottom = 738;

        /// <summary>
        /// One counter button per lane, indexed by the lane's own Index, with laneLabels at the
        /// same index showing the 1-based lane number.
        /// </summary>
        private nqIntButton[] defectCountButtons;
        private Label[] laneLabels;
        private PerformanceCounter performanceCounterCpuUsage;

        private DateTime lastTimeOfLaneButtonClick;
        private bool ReInitLaneDividersMoveMode;
        private long nextUsedLine;
        private long lastNextUsedLine;

        private long totalAccumulatedLines;
        private long totalProcessedLines;

        private long totalRegistrationY;

        private long lastEventTime_ticks;

        private bool mouseDown;
        private int mouseDownPositionX;
        private int mouseDownPositionY;
        private int laneMoveOffset;
        private bool moveWeb;
        private Control laneMouseDownOwner;

        private const int HWND_BROADCAST = 0xFFFF;

        private Brilato.Core.Extensions.ExtensionManager extensionManager;
        private TubeScan.Zooming.RegistrationZoneZoomTool registrationZoneZoomTool;
        private TubeScan.Zooming.LaneZoomTool laneZoomTool;
        private bool prohibitRegistrationZoneZoomWindow;

        private TubeScan.Inspection.FeatureControl m_featureControl;
        private bool shouldOnlyClose;

        
        private bool repeatOverflowReached;

        private int emergencyErrorCount;

        #region MachineSpeedStrobeReminder

        /// <summary>
        /// Compared against the averaged speed in m/min; ticks above this value count toward the
        /// share that can raise the strobe reminder.
        /// </summary>
        private const double speedBelowSpeedStrobeThreshold = 291.5;
        /// <summary>
        /// Ticks at or below this speed in m/min are not counted and restart the timing of the
        /// measurement interval.
        /// </summary>
        private const double speedAboveZeroSpeedThreshold = 10.0;

        /// <summary>
        /// The reminder is raised only when strictly more than this share of counted ticks in one
        /// interval lies above the strobe threshold.
        /// </summary>
        private const double fractionMeasurementsAboveSpeedStrobeThreshold = 0.1; 

        private bool monitorSpeedStrobeOption;

        
        
        /// <summary>
        /// Sum of Stopwatch ticks between consecutive counted measurements; once it passes the long
        /// interval the statistic is evaluated and reset.
        /// </summary>
        private long accumulatedSpeedMesurementIntervalInTicks;
        /// <summary>
        /// Stopwatch timestamp of the previous counted tick; zero means no previous measurement, so
        /// the next fast tick only records a timestamp.
        /// </summary>
        private long lastLongSpeedMesurementSnapshotTicks;
        private long measurementsBelowSpeedStrobeThreshold;
        private long measurementsAboveSpeedStrobeThreshold;
        /// <summary>
        /// Checked before posting the reminder so that a second reminder is not queued while one is
        /// already showing.
        /// </summary>
        private static bool isInShowShowSpeedStrobeRequired;

        #endregion

        private bool m_IsPDFCalibrationValidation;

        private const string DYNAMIC_ROLLMAP_READER = "DynamicRollmapReader";
        private nqCameraErrorsForm traversingCameraErrors;
        private nqCameraErrorsForm stripeCameraErrors;

        private bool m_RepeatCounterForDefectAlreadyTrigged;
        private bool m_RepeatCounterForFinalStopAlreadyTrigged;

        private LaneConfigurationViewModel m_LaneConfigurationViewModel;

        private AveragingMinMaxCreator mAveragingMinMaxCreator;
        private AuxiliaryFunctions.ExternalApplication m_TableRewinderController;
        private nqNumKeyboard m_TableRewinderKeyboard;
        private Point m_TableRewinderKeyboardLocation;
        private bool m_OrderDirectoryFull;
        private int m_QueueCounterRight;


        private bool m_Shown;

        private System.ComponentModel.IContainer components;
        private Panel pnlMainControl;
        internal Button butSetup;
        internal Button butTurnOff;
        internal Button button_InspectionSettings;
        internal Button butLiveView;
        private Button butLeftLaneBoundary;
        private Button butRightLaneBoundary;
        internal Button butRepeatLengthUnitSelect;
        internal Button butSetRepeatLength;
        internal Label lblRepeatLength;
        internal Button button_TotalRepeats;
        internal Button butSetNoOfLanes;
        internal Label lblSetNoOfLanes;
        internal Button button_DefectiveRepeats;
        internal Button button_WorkflowLabels;
        internal Label label_DefectiveRepeats;
        internal Label label_WorkflowLabels;
        internal Label lblControl;
        internal Label label_TotalRepeats;
        internal Label lblCopyright;
        public PictureBox pictureBox_ReferenceImage;
        internal Button butReference;
        private Label lblCameraStatus;
        internal Button butImagesPerLane;
        internal Label lblImagesPerLane;
        private ListBox lbxImagesPerLane;
        private Label lblDefectsInQueue;
        private Label lblMachineStatus;
        private PictureBox pbxSyncLED;
        private Label lblSpeedValue;
        private Label lblSpeedText;
        internal Button button_VisualSettings;
        private System.Windows.Forms.Timer GuiUpdateTimer;
        private Panel panel_LaneButtons;
        private Panel panel_LaneButtonsExtended;
        private Label label_AllStripeBuffersLocked;
        internal Button button_Jobs;
        private Panel panel_RepeatZone;
        private Panel panel_RegistrationSampleZone;
        private Panel panel_HistogramZone;
        private Label label_CurrentlyLoadedJobName;
        private TubeForms.nqShapeManager nqShapeManager1;
        internal Button button_Reports;
        private PictureBox pictureBox_ReferenceImageOverlay;
        private Button button_TraversingCamera;
        private System.Windows.Forms.Timer butLiveViewBlinkingTimer;
        internal Label label_CpuUsage;
        private Label label_Version;
        private Button button_Inspection;
        private Label label_StripeCamerasErrors;
        private Label label_TraversingCameraErrors;
        private Label label_TriggersSinceLastMachineStopCounter;
        private Label label_SnapshotRecording;
        private Label label_AllTraversingBuffersLocked;
        private TubeControls.nqGradientFillLevel gfl_StripedRingBuffer;
        private Panel panel_Control;
        internal Button button_Workflow;
        private Label label_TemperatureCameraSensor;
        private Label label_TemperatureCameraBoard;
        private TubeControls.nqGradientFillLevel gfl_OverloadState;
        private Label labelActivityStatus;
        private Panel panelCameraErrorsVision;
        private PictureBox pictureBoxStripeCameraErrorsVision;
        private Label labelStripeCameraErrorsVision;
        private Panel panelCameraErrorsIDS;
        private Button btnTableRewinderControl;

        public const double REGISTRATION_SAMPLE_ZONE_MIN_VISIBLE_Y_PART = 0.3333333333333333;
        private const double REGISTRATION_SAMPLE_ZONE_MAX_INVISIBLE_Y_PART = 0.6666666666666667;

        #endregion

        #region Instance Properties

        /// <summary>
        /// Reads the UseVision flag of the camera settings on every access rather than caching it.
        /// </summary>
        public bool VISION
        {
            get
            {
                return m_CameraSettings.UseVision;
            }
        }

        #endregion

        /// <summary>
        /// Creates 63 hidden 44x44 inner divider buttons, which together with the two boundary
        /// buttons cover 64 lanes; Tag holds the 1-based divider number and the mouse handlers
        /// implement dragging.
        /// </summary>
        private void GenerateLaneSizeButtons()
        {
            this.laneButtons = new System.Windows.Forms.Button[63];
            int i;
            for (i = 0; i < this.laneButtons.Length; i++)
            {
                this.laneButtons[i] = new System.Windows.Forms.Button();
                this.laneButtons[i].Image = TubeScan.Properties.Resources.butLaneBoundary;
                this.laneButtons[i].FlatAppearance.BorderSize = 0;
                this.laneButtons[i].FlatAppearance.BorderColor = this.frmBackColor;
                this.laneButtons[i].FlatStyle = FlatStyle.Flat;
                this.laneButtons[i].Size = new Size(44, 44);
                this.laneButtons[i].MouseDown += new MouseEventHandler(this.LaneButton_MouseDown);
                this.laneButtons[i].MouseMove += new MouseEventHandler(this.LaneButton_MouseMove);
                this.laneButtons[i].MouseUp += new MouseEventHandler(this.LaneButton_MouseUp);
                this.laneButtons[i].Tag = (i + 1);
                this.laneButtons[i].Visible = false;
            }

            // Added to panel_LaneButtons, so their locations are in that panel's coordinates,
            // which RefreshLaneDividers and DrawLanesOnGraphics rely on.
            this.panel_LaneButtons.Controls.AddRange(this.laneButtons);
        }

        /// <summary>
        /// Creates 64 hidden counter buttons and 64 hidden lane-number labels, both placed on the
        /// form itself; Tag holds the 0-based lane index used by DefectCountButton_Click.
        /// </summary>
        private void GenerateDefectCountButtons()
        {
            this.defectCountButtons = new TubeControls.nqIntButton[64];
            int i;
            for (i = 0; i < this.defectCountButtons.Length; i++)
            {
                this.defectCountButtons[i] = new TubeControls.nqIntButton();
                this.defectCountButtons[i].Image = TubeScan.Properties.Resources.button_50x30;
                this.defectCountButtons[i].FlatAppearance.BorderSize = 0;
                this.defectCountButtons[i].FlatStyle = FlatStyle.Flat;
                this.defectCountButtons[i].Size = new Size(50, 30);
                this.defectCountButtons[i].Click += new EventHandler(this.DefectCountButton_Click);
                this.defectCountButtons[i].Tag = i;
                this.defectCountButtons[i].Text = "0";
                this.defectCountButtons[i].Font = new Font(this.defectCountButtons[i].Font.FontFamily, 11f);
                this.defectCountButtons[i].Visible = false;
            }

            this.Controls.AddRange(this.defectCountButtons);
            this.laneLabels = new System.Windows.Forms.Label[64];
            for (i = 0; i < this.laneLabels.Length; i++)
            {
                this.laneLabels[i] = new System.Windows.Forms.Label();
                this.laneLabels[i].FlatStyle = FlatStyle.Flat;
                this.laneLabels[i].AutoSize = true;
                this.laneLabels[i].Tag = i;
                // Labels show lane numbers starting at 1, while their Tag and array index start at
                // 0.
                this.laneLabels[i].Text = (i + 1).ToString();
                this.laneLabels[i].Font = new Font(this.laneLabels[i].Font.FontFamily, 11f);
                this.laneLabels[i].ForeColor = System.Drawing.Color.Turquoise;
                this.laneLabels[i].Visible = false;
            }

            this.Controls.AddRange(this.laneLabels);
        }


        /// <summary>
        /// Toggles the clicked lane between enabled and disabled, but refuses to disable the last
        /// enabled lane so at least one web lane stays active.
        /// </summary>
        private void DefectCountButton_Click(object sender, EventArgs e)
        {
            ILane[] webLanes = m_LaneService.GetWebLanes();
            // The button's Tag is the 0-based lane index set in GenerateDefectCountButtons and is
            // used directly into the web lane array.
            int laneIndex = (int)((Button)sender).Tag;
            DefectCountButtonClickAction defectCountButtonClickAction = DefectCountButtonClickAction.Nothing;
            if (webLanes[laneIndex].Enabled)
            {
                defectCountButtonClickAction = DefectCountButtonClickAction.Deactivate;
            }
            else
            {
                defectCountButtonClickAction = DefectCountButtonClickAction.Activate;
            }

            if (defectCountButtonClickAction == DefectCountButtonClickAction.Deactivate)
            {
                // Counts enabled lanes among the first LaneCount web lanes; for example with three
                // lanes of which only the clicked one is enabled the count is 1 and the click does
                // nothing.
                int enabledLaneCount = 0;
                int laneCount = m_LaneService.LaneCount;
                for (int i = 0; i < laneCount; i++)
                {
                    if (webLanes[i].Enabled)
                    {
                        enabledLaneCount++;
                    }
                }

                if (enabledLaneCount <= 1)
                {
                    defectCountButtonClickAction = DefectCountButtonClickAction.Nothing;
                }
            }

            switch (defectCountButtonClickAction)
            {
                case DefectCountButtonClickAction.Deactivate:
                    webLanes[laneIndex].Enabled = false;
                    break;
                case DefectCountButtonClickAction.Activate:
                    webLanes[laneIndex].Enabled = true;
                    break;
            }

            // The image is set from the lane's state after the switch, so a refused deactivation
            // keeps the normal image and a disabled lane shows the red one.
            defectCountButtons[laneIndex].Image = (webLanes[laneIndex].Enabled ? TubeScan.Properties.Resources.button_50x30 : TubeScan.Properties.Resources.button_50x30red);
        }

        /// <summary>
        /// Opens the images-per-lane list box preset to the current roll setting; the chosen value
        /// is written back by lbxImagesPerLane_SelectedIndexChanged.
        /// </summary>
        private void butImagesPerLane_Click(object sender, EventArgs e)
        {
            this.lbxImagesPerLane.Text = m_RollSettings.ImagesPerLane.ToString();
            this.lbxImagesPerLane.Visible = true;
        }

        private void lbxImagesPerLane_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Convert.ToInt32 parses the selected list item, so every list entry has to be
            // convertible to an integer.
            m_RollSettings.ImagesPerLane = System.Convert.ToInt32(this.lbxImagesPerLane.SelectedItem);
        }

        /// <summary>
        /// Repositions all lane controls from the lane service's view dividers, then updates
        /// counters and repaints; call it after lane count or divider positions change.
        /// </summary>
        private void RefreshLaneDividers()
        {
            this.butSetNoOfLanes.Text = System.Convert.ToString(m_LaneService.LaneCount);
            // Centres the 44 pixel high divider buttons vertically in the panel.
            int y = (this.panel_LaneButtons.Height - 44) / 2;
            this.butLeftLaneBoundary.Location = new Point(this.m_LaneService.GetViewLaneDivider(0).Screen, y);
            for (int i = 1; i < this.m_LaneService.LaneDividerCount - 1; i++)
            {
                // Subtracting 22, half the button width, centres the button on the divider's
                // screen x; inner divider i uses button i - 1.
                this.laneButtons[i - 1].Location = new Point(this.m_LaneService.GetViewLaneDivider(i).Screen - 22, y);
                this.laneButtons[i - 1].Visible = true;
            }

            // The right boundary button is right-aligned to the last divider, while the left one
            // starts at divider 0.
            this.butRightLaneBoundary.Location = new Point(this.m_LaneService.GetViewLaneDivider(this.m_LaneService.LaneDividerCount - 1).Screen - this.butRightLaneBoundary.Width, y);
            // Hides the buttons past the used dividers; for example four lanes give five dividers,
            // buttons 0 to 2 are shown above, and this loop hides buttons 3 to 62.
            for (int i = this.m_LaneService.LaneDividerCount - 1; i > 0 && i < 64; i++)
            {
                this.laneButtons[i - 1].Visible = false;
            }
            RefreshLaneCounters();
            RedrawLaneDividers();
        }

        /// <summary>
        /// Forces an immediate repaint of visible divider and counter controls and of both boundary
        /// buttons, then refreshes the repeat zone so its lane lines match.
        /// </summary>
        private void RedrawLaneDividers()
        {
            for (int i = 0; i < this.laneButtons.Length; i++)
            {
                if (this.laneButtons[i].Visible)
                {
                    this.laneButtons[i].Refresh();
                }
            }

            this.butRightLaneBoundary.Refresh();
            this.butLeftLaneBoundary.Refresh();
            for (int i = 0; i < this.defectCountButtons.Length; i++)
            {
                if (this.defectCountButtons[i].Visible)
                {
                    this.defectCountButtons[i].Refresh();
                    this.laneLabels[i].Refresh();
                }
            }
            RefreshRepeatZone();
        }

        /// <summary>
        /// Places each view lane's counter button and number label centred over that lane near the
        /// top of the form and colours it by enabled state.
        /// </summary>
        private void RefreshLaneCounters()
        {
            int labelTop = 0;
            ILane[] viewLanes = this.m_LaneService.GetViewLanes();
            int xOffset = 0;
            for (int i = 0; i < viewLanes.Length; i++)
            {
                int index = viewLanes[i].Index;
                // Button width is capped at 50 pixels; narrower lanes get a button as wide as the
                // lane itself.
                if (viewLanes[i].WidthScreen > 50)
                {
                    this.defectCountButtons[index].Width = 50;
                }
                else
                {
                    this.defectCountButtons[index].Width = viewLanes[i].WidthScreen;
                }

                // Centres the button in the lane; for a lane at x 200 that is 120 pixels wide, the
                // 50 pixel button lands at 200 + 35 = 235.
                this.defectCountButtons[index].Location = new Point(xOffset + viewLanes[i].LeftScreen + (viewLanes[i].WidthScreen - this.defectCountButtons[index].Width) / 2, 20);
                this.defectCountButtons[index].Visible = true;
                this.defectCountButtons[index].Image = (viewLanes[i].Enabled ? TubeScan.Properties.Resources.button_50x30 : TubeScan.Properties.Resources.button_50x30red);
                this.laneLabels[index].Location = new Point(xOffset + viewLanes[i].LeftScreen + (viewLanes[i].WidthScreen - this.laneLabels[index].Width) / 2, labelTop);
                this.laneLabels[index].Visible = true;
            }

            // Hides counters and labels for every index from LaneCount up to 63, so controls from
            // a previous larger lane count disappear.
            for (int i = this.m_LaneService.LaneCount; i < 64; i++)
            {
                this.defectCountButtons[i].Visible = false;
                this.laneLabels[i].Visible = false;
            }
        }

        #region Instance Methods

        #region GUI

        /// <summary>
        /// Runs on each GUI timer tick and refreshes the whole status area from the services; it
        /// also feeds the speed-strobe statistic, so its timing defines how often speed is sampled.
        /// </summary>
        private void GuiUpdateTimer_Tick(object sender, EventArgs e)
        {
            TubeContracts.QLink.IRollTicket ticket = m_OrderService.CurrentRollTicket;
            bool countGood = m_RollCounterSettings.CountGood;

            LaneDefectSize filter = m_RollCounterSettings.TubeScanCounterFilter;
            int repeatCountTotal = this.m_RollCounter.RepeatCount;
            bool countNotInspectedAsDefect = this.m_RollCounterSettings.CountNotInspectedAsDefect;
            int laneCount = this.m_LaneService.LaneCount;

            // The main control panel is usable only while the exit window is hidden and the
            // current control-enabled state allows it.
            this.pnlMainControl.Enabled = !exitWindow.Visible && m_CurrentControlEnabledState;
            // Notifies the settings window only when the inspection state has changed since the
            // previous tick, then remembers the new state.
            if (this.m_InspectionService.InspectionEnabled != this.inspectionActive)
            {
                this.settingsWindow.ChangeControlsAfterInspectionStateChanged();
                this.inspectionActive = this.m_InspectionService.InspectionEnabled;
            }

            this.lblDefectsInQueue.Text = this.m_SignalQueue.Count.ToString();
            this.UpdateSyncLed();

            // Bit mask walked across the lanes: lane 0 tests bit 1, lane 1 bit 2, lane 2 bit 4,
            // against the workflow's active-lanes state.
            uint laneBit = 1u;

            
            WebNetCountersSupport communicationInstance = WebNetCountersSupport.CommunicationInstance;
            this.currentActiveLanesState = communicationInstance.ActiveLanesState;
            workflowHasLaneInformations = communicationInstance.HasLaneInformations;

            for (int i = 0; i < laneCount; i++)
            {
                bool laneActive;
                if (workflowHasLaneInformations)
                {
                    // Without lane information from the workflow every lane counts as active.
                    laneActive = ((this.currentActiveLanesState & laneBit) != 0u);
                }
                else
                {
                    laneActive = true;
                }

                int val;
                m_RollCounter.GetImageCountOfLane(-1);
                // Depending on CountGood each lane button shows either good or defective images
                // for that lane, filtered by the configured defect size.
                if (countGood)
                {
                    val = m_RollCounter.GetGoodImageCountOfLane(i, countNotInspectedAsDefect, filter, -1);
                }
                else
                {
                    val = m_RollCounter.GetDefectiveImageCountOfLane(i, countNotInspectedAsDefect, filter, -1);
                }
                this.defectCountButtons[i].Value = val;
                laneBit <<= 1;
            }

            this.lastActiveLanesState = this.currentActiveLanesState;
            // With the QLink order licence, outside rewinder mode and during production, the
            // totals come from the workflow order counters; otherwise the local roll counter fills
            // them.
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.QLINK_ORDER) && !s_licenseService.IsQLinkRewinder() && m_QLinkProductionService.IsInProduction)
            {
                this.m_OrderService.Current.UpdateRollCounters(ticket, countNotInspectedAsDefect);
                this.SetWorkflowCounterText(true);
            }
            else
            {
                this.SetTubeScanCounter(countGood, filter, repeatCountTotal, countNotInspectedAsDefect);
            }

            IStatisticsService statisticsService = m_StatisticsService;

            // Average speed in m/s times 60 gives m/min, for example 5 m/s becomes 300 m/min;
            // imperial units convert that value to feet.
            double speed_m_per_min = statisticsService.AverageMachineSpeed_m_per_sec * 60;

            double displayedSpeed = m_UserIOSettings.Metric ? speed_m_per_min : AuxiliaryFunctions.Convert.Length.From_m_To_ft(speed_m_per_min);
            this.lblSpeedValue.Text = displayedSpeed.ToString("0.0");

            (JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.StatusMessage] as JalbeNix.ServiceRegistry.IStatusMessageService).Reset(false);

            // Speed-strobe statistic: each tick faster than 10 m/min is counted as above or below
            // 291.5 m/min, and once the summed interval passes the long interval the share above
            // is evaluated.
            if (ReallyMonitorSpeedStrobeOption)
            {
                if (speed_m_per_min > speedAboveZeroSpeedThreshold)
                {
                    long now = Stopwatch.GetTimestamp();
                    // The first fast tick after a reset only stores the timestamp, so slow periods
                    // never add time to the interval.
                    if (lastLongSpeedMesurementSnapshotTicks > 0)
                    {
                        if (speed_m_per_min > speedBelowSpeedStrobeThreshold)
                            measurementsAboveSpeedStrobeThreshold++;
                        else
                            measurementsBelowSpeedStrobeThreshold++;

                        var elapsed = now - lastLongSpeedMesurementSnapshotTicks;
                        accumulatedSpeedMesurementIntervalInTicks += elapsed;
                        if (accumulatedSpeedMesurementIntervalInTicks > longSpeedMesurementIntervalInTicks)
                        {
                            double allMesurements = measurementsAboveSpeedStrobeThreshold + measurementsBelowSpeedStrobeThreshold;
                            // For example 15 ticks above and 85 below give 0.15, which exceeds 0.1
                            // and raises the reminder; 10 above and 90 below give exactly 0.1 and
                            // do not.
                            double fractionAboveSpeedStrobeThreshold = measurementsAboveSpeedStrobeThreshold / allMesurements;

                            bool showStrobeRequired = fractionMeasurementsAboveSpeedStrobeThreshold < fractionAboveSpeedStrobeThreshold;
                            // Counts and the summed interval are cleared before the reminder is
                            // posted, so each interval is judged on its own ticks.
                            ResetSpeedStrobeStatistic();

                            if (showStrobeRequired && !isInShowShowSpeedStrobeRequired)
                                System.Threading.SynchronizationContext.Current.Post(msg => ShowSpeedStrobeRequired(), null);
                        }
                    }

                    lastLongSpeedMesurementSnapshotTicks = now;
                }
                else // clear statistic when measurements are below 10m/min 
                {
                    // Only the timestamp is cleared here; counts and the summed interval stay
                    // until the next evaluation.
                    lastLongSpeedMesurementSnapshotTicks = 0;
                }
            }


            TubeHardware.uEyeThreadClass eyeThread = this.mEyeThreadClassObject;
            if (eyeThread != null)
            {
                this.label_TriggersSinceLastMachineStopCounter.Text = eyeThread.TriggersSinceLastMachineStopCounter.ToString(); ;
                // The triggers-since-stop counter is only shown while it is at most 5.
                this.label_TriggersSinceLastMachineStopCounter.Visible = (eyeThread.TriggersSinceLastMachineStopCounter <= 5);

                this.label_AllStripeBuffersLocked.Visible = (eyeThread.AllStripeBuffersLocked);
                this.label_AllTraversingBuffersLocked.Visible = (eyeThread.AllTraversingBuffersLocked);

                string stripeCameraErrorText;
                bool stripeCameraError;
                // Error text lists USB transfer failures, device timeouts, other errors and I2C
                // errors; the I2C field is "-" when no master camera exists.
                if (eyeThread.MasterCamera != null)
                {
                    stripeCameraError = ((nqEye)eyeThread.MasterCamera).I2CErrors.Errors>0;
                    stripeCameraErrorText = $"SC: {eyeThread.CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors} / {eyeThread.CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors} / {eyeThread.CameraErrors.StripeCameras.OtherErrors} / {((nqEye)eyeThread.MasterCamera).I2CErrors.Errors}";
                }
                else
                {
                    stripeCameraError = false;
                    stripeCameraErrorText = $"SC: {eyeThread.CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors} / {eyeThread.CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors} / {eyeThread.CameraErrors.StripeCameras.OtherErrors} / -";
                }

                this.label_StripeCamerasErrors.Text = stripeCameraErrorText;

                // The label turns red on any recorded stripe-camera error or I2C error; this
                // method does not turn it back to another colour.
                if (eyeThread.CameraErrors.StripeCameras.ErrorOccured || stripeCameraError)
                {
                    this.label_StripeCamerasErrors.ForeColor = Color.Red;
                }

                string traversingCameraErrorText;
                bool traversingCameraError;
                // Same four-field format as for the stripe cameras, read from the traversing
                // camera's counters.
                if (eyeThread.TraversingCamera != null)
                {
                    traversingCameraError = ((nqEye)eyeThread.TraversingCamera).I2CErrors.Errors > 0;
                    traversingCameraErrorText =
                        $"TC: {eyeThread.CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors} / {eyeThread.CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors} / {eyeThread.CameraErrors.TraversingCamera.OtherErrors} / {((nqEye)eyeThread.TraversingCamera).I2CErrors.Errors}";
                }
                else
                {
                    traversingCameraError = false;
                    traversingCameraErrorText =
                        $"TC: {eyeThread.CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors} / {eyeThread.CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors} / {eyeThread.CameraErrors.TraversingCamera.OtherErrors} / -";
                }

                this.label_TraversingCameraErrors.Text = traversingCameraErrorText;

                if (eyeThread.CameraErrors.TraversingCamera.ErrorOccured || traversingCameraError)
                {
                    this.label_TraversingCameraErrors.ForeColor = Color.Red;
                }

            }
            // Line lag as a share of the striped ring buffer, clamped to 1; for example 3000
            // lagging lines in a 4000 line buffer give 0.75, and 5000 give 1.
            double Math_Round = Math.Min(1, (double)statisticsService.LineLag / (double)this.m_InspectionSettings.StripedBitmapRingBufferLines);
            this.gfl_StripedRingBuffer.FillLevel = Math_Round;
            this.label_CpuUsage.Text = this.performanceCounterCpuUsage.NextValue().ToString("0"); ;

            bool showTemperature = Brilato.Core.tsProductionData.Instance.ShowCameraTemperature;
            // The counter is only incremented while the factory service is running, because the &&
            // stops evaluation otherwise.
            bool saveTemperature = this.m_FactoryService.Running && ((this.factoryTempRefreshCounter++) % 10) == 0;
            if (showTemperature || saveTemperature)
            {
                // If the temperatures cannot be read, both temperature labels are hidden for this
                // tick.
                if (MyVision.GetCameraTemperatures(out double? sensorTemp, out double? boardTemp))
                {
                    if (showTemperature)
                    {
                        ShowTemperature(this.label_TemperatureCameraBoard, boardTemp);
                        ShowTemperature(this.label_TemperatureCameraSensor, sensorTemp);
                    }

                    if (saveTemperature)
                    {
                        if (sensorTemp.HasValue)
                            m_FactoryService[FactoryData.SensorTemp] = (long)Math.Round(sensorTemp.Value * speedAboveZeroSpeedThreshold);

                        if (boardTemp.HasValue)
                            m_FactoryService[FactoryData.BoardTemp] = (long)Math.Round(boardTemp.Value * speedAboveZeroSpeedThreshold);

                        // Each stripe camera's missed-frame count is saved under a key built from
                        // its serial number in upper case.
                        foreach (IAcquisitionDevice cameras in StripeCameraControl.Instance.Cameras)
                            m_FactoryService["MissedFrames_" + cameras.SerialNumber.ToUpperInvariant()] = cameras.MissedFrames;
                    }

                }
                else
                {
                    showTemperature = false;
                }
            }

            if (!showTemperature)
            {
                this.label_TemperatureCameraBoard.Visible = false;
                this.label_TemperatureCameraSensor.Visible = false;
            }

            HandleCameraStatusIcons();

            ShowOverloadLevel();
        }

        /// <summary>
        /// Picks the status icon by casting the camera status service's error level to an index
        /// into m_cameraStatusIcons, so the icon array has to follow the enum order.
        /// </summary>
        private void HandleCameraStatusIcons()
        {
            pictureBoxStripeCameraErrorsVision.Image = m_cameraStatusIcons[(int)CameraStatusService.ErrorLevel];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetTubeScanCounter(bool showInspectionGoodCounterInsteadOfDefectiveCounter, LaneDefectSize filter, int repeatCounterTotal, bool inspectionOffAsDefect)
        {
            string textTubeScanCounterFilter = string.Empty;

            string textTubeScanCounterTotal = string.Empty;
            if (!m_RollCounterSettings.ShowLength && m_RollCounterSettings.ShowImages)
            {

                textTubeScanCounterTotal = m_RollCounter.ImageCount.ToString();
                textTubeScanCounterFilter = (showInspectionGoodCounterInsteadOfDefectiveCounter
                    ? m_RollCounter.GetGoodImageCount(inspectionOffAsDefect, filter, -1)
                    : m_RollCounter.GetDefectiveImageCount(inspectionOffAsDefect, filter, -1))
                .ToString();

            }
            else
            {
                textTubeScanCounterTotal = RepeatCounterToText(repeatCounterTotal);
                // Both repeat values are formatted by RepeatCounterToText, while image counts are
                // shown as plain integers.
                textTubeScanCounterFilter = RepeatCounterToText(showInspectionGoodCounterInsteadOfDefectiveCounter
                    ? m_RollCounter.GetGoodRepeatCount(inspectionOffAsDefect, filter, -1)
                    : m_RollCounter.GetDefectiveRepeatCount(inspectionOffAsDefect, filter, -1)
                    );


            }

            this.button_TotalRepeats.Text = textTubeScanCounterTotal;
            this.button_DefectiveRepeats.Text = textTubeScanCounterFilter;
        }

        /// <summary>
        /// Shows the overload gauge only when the vision system provides overload statistics; the
        /// gauge is hidden first so it stays hidden whenever they are unavailable.
        /// </summary>
        private void ShowOverloadLevel()
        {
            if (MyVision == null || this.gfl_OverloadState == null)
                return;

            this.gfl_OverloadState.Visible = false;
            if (MyVision.OverloadHandlerAvailable && MyVision.GetOverloadHandlerStatistics(out double max, out double m))
            {
                this.gfl_OverloadState.Visible = true;
                // Fill level is the current value divided by the maximum, for example 30 of 120
                // gives 0.25.
                this.gfl_OverloadState.FillLevel = m / max;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Hides the label when there is no reading, otherwise shows the temperature rounded to
        /// whole degrees, for example 41.6 as "42°".
        /// </summary>
        private void ShowTemperature(Label label, double? temp)
        {
            label.Visible = temp.HasValue;
            if (!temp.HasValue)
                return;

            label.Text = $"{(int)Math.Round(temp.Value)}°";
        }

        #endregion

        #region Lane Calculations

        /// <summary>
        /// Draws vertical divider lines, twice the extended panel's height, only when a reference
        /// image is present; red marks divider move mode and turquoise normal mode.
        /// </summary>
        private void DrawLanesOnGraphics(Graphics eGraphics)
        {
            if (this.m_ReferenceImageService.ReferenceImagePresent)
            {
                int lineHeight = 2 * this.panel_LaneButtonsExtended.Height;
                Pen pen = this.ReInitLaneDividersMoveMode ? Pens.Red : Pens.Turquoise;
                eGraphics.DrawLine(pen, this.butLeftLaneBoundary.Left, 0, this.butLeftLaneBoundary.Left, lineHeight);
                // The right line is clamped to the last pixel column so it stays visible when the
                // right boundary button reaches the panel edge.
                int rightX = Math.Min(this.panel_LaneButtonsExtended.Width - 1, this.butRightLaneBoundary.Right);
                eGraphics.DrawLine(pen, rightX, 0, rightX, lineHeight);
                for (int i = 1; i < this.m_LaneService.LaneDividerCount - 1; i++)
                {
                    // Inner lines run through the centre of each visible divider button, matching
                    // the 22 pixel offset used when the buttons were placed.
                    int dividerX = this.laneButtons[i - 1].Left + this.laneButtons[i - 1].Width / 2;
                    eGraphics.DrawLine(pen, dividerX, 0, dividerX, lineHeight);
                }
            }
        }

        #endregion

        #endregion
    }
}
