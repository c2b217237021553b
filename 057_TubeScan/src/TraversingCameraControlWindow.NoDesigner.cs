/*
 * Drives a traversing camera from a borderless form: it shows a cylinder image built from
 * reference-image sequences, with a detail rectangle for the live camera view, turns moves of that
 * rectangle into stepper-motor target positions, and places a separate WPF live window on the
 * secondary monitor. Shared state sits in settings objects fetched from ServiceExtensions, such as
 * view location and zoom, image centre X and the calibration supporting points. Most handlers
 * write to those objects and then call UpdateDetailImagePosition or
 * SendTargetPositionToStepperMotor. Events from SystemProvider, the vision instance and the job
 * service can arrive on other threads, so they are marshalled to the UI thread with Invoke behind
 * IsHandleCreated and _closing checks. A timer refreshes control states and limits how often a
 * finished sequence may rebuild the cylinder image. A calibration mode records per-position
 * offsets in a grid and exports them back to the calibration settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using AuxiliaryFunctions;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.Hardware;
using AuxiliaryFunctions.IO;
using ImageUI;
using ImageUI.WpfControls;
using Native;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Hardware.StepperMotor.Parameters;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeControls;
using TubeForms;
using TubeHardware;
using TubeResources;
using TubeScan.Properties;
using TubeUtilities;
using MessageBoxOptions = System.Windows.Forms.MessageBoxOptions;
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace TubeScan
{
	/// <summary>
	/// The close button hides the form instead of closing it, so the instance and its event
	/// subscriptions stay alive and are reused each time the window is shown again.
	/// </summary>
	public class TraversingCameraControlWindow : Form
	{
		/// <summary>
		/// The WPF live window whose position, minimum size and size this form sets in
		/// LayoutTraversingCameraWindowWPF and whose visibility it sets in
		/// SetTCLiveWindowVisibility. The constructor makes it Topmost.
		/// </summary>
		private TraversingCameraWindowWPF traversingCameraWindowWPF;

		private static readonly Size panel_AoiLocation_ButtonSize = new Size( 90, 72 );

		/// <summary>
		/// Lower bound for ViewZoom. It is enforced only by disabling the zoom-out button in
		/// AdjustDynamicControls, which runs on each timer tick, and not by clamping the value.
		/// </summary>
		private const double MinTraversingCameraWindowWPFZoom = 0.25;

		/// <summary>
		/// Upper bound for ViewZoom, enforced the same way through the zoom-in button's Enabled
		/// state.
		/// </summary>
		private const double MaxTraversingCameraWindowWPFZoom = 1.00;

		/// <summary>
		/// Upper limit for AoiZoom in ChangeTraversingCameraAoiZoom. The lower limit there is the
		/// current ViewZoom, so the AOI zoom never falls below the window zoom.
		/// </summary>
		private const double MaxTraversingCameraAoiZoom = 4.00;

		private const int panel_AoiLocation_ButtonGapSize = 10;

		/// <summary>
		/// Ratio of the miniature panel's width to the secondary monitor's width, computed once in
		/// Initialize. For example, a panel 192 pixels wide over a monitor 1920 pixels wide gives
		/// 0.1, so a view at X = 960 is drawn at 96.
		/// </summary>
		private double panel_WindowLocationSelection_ScaleFactorX;

		/// <summary>
		/// Vertical counterpart of the X scale factor, used by the panel layout and to turn mouse
		/// drags back into monitor pixels.
		/// </summary>
		private double panel_WindowLocationSelection_ScaleFactorY;

		/// <summary>
		/// True between MouseDown and MouseUp on the location marker. MouseMove acts only while it
		/// is set.
		/// </summary>
		private bool mouseDownWindowLocation;

		/// <summary>
		/// Last seen mouse X in screen coordinates. It is updated on every move, so each move
		/// applies only the delta since the previous event.
		/// </summary>
		private int mouseDownPositionX;

		private int mouseDownPositionY;

		private static readonly Brush partialLineAverageZoneBrush = new SolidBrush( Color.FromArgb( 64, 255, 0, 0 ) );

		/// <summary>
		/// Belongs to the most recent motor move. A new move cancels it if that move's task is
		/// still running and then replaces it.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Task of the most recent motor move. It is checked for completion before a new move is
		/// started.
		/// </summary>
		private Task traversingCameraStepperMotorSetTargetPositionInMMTask;

		private readonly TraversingCameraConfiguration traverseSettings = TraversingCameraConfiguration.Instance;

		private TubeScanMain parent;

		/// <summary>
		/// Percentage of the current reference sequence, written on the producer thread in
		/// OnReferenceImageSequenceReady and copied into the progress bar by the timer tick.
		/// </summary>
		private int progressBarValue;

		/// <summary>
		/// Null until InitializeTCAdjustWindow runs and again after the adjust window closes.
		/// buttonAdjustTraverseImage_Click recreates it on demand.
		/// </summary>
		private nqTraverseImageAdjust traverseImageAdjustWindow;

		/// <summary>
		/// Toggled by buttonCalibratePosition. While it is true, detail-view moves are stored as
		/// calibration offsets instead of moving the motor, and new camera images are ignored.
		/// </summary>
		private bool calibrationActive;

		private TraversingCameraCalibrationPositionViewer calibrationPositionViewer;

		/// <summary>
		/// Set in the Shown handler. Until then, grid selection changes are ignored, so rows
		/// selected during import do not move the camera.
		/// </summary>
		private bool windowWasShownOnce;

		/// <summary>
		/// Set around programmatic grid changes so that SelectionChanged does nothing while rows
		/// are shown, sorted or added.
		/// </summary>
		private bool suppressDataGridViewEvent;

		/// <summary>
		/// Set while rows are added or deleted so that ApplyCalibrationChange does not position the
		/// camera on the row that becomes selected.
		/// </summary>
		private bool suppressPositioningOnRowSelection;

		/// <summary>
		/// Created on first use in HandleCylinderImageChange and reshaped there on later calls. Its
		/// Source is handed to the WPF host in RefreshControls.
		/// </summary>
		private nqDynamicWriteableBitmap cylinderWriteableBitmap;

		/// <summary>
		/// NoUpdate means the last requested sequence has already been shown. RefreshControls
		/// resets the zoom only when the CompleteUpdate bit is set, which UpdateWithoutZoomReset
		/// does not have.
		/// </summary>
		[Flags]
		private enum SequenceImageUpdateBehavior
		{
			NoUpdate = 0,
			UpdateWithoutZoomReset = 1,
			CompleteUpdate = 2
		}

		/// <summary>
		/// Starts at CompleteUpdate so that the first sequence shown also resets the zoom of the
		/// display control.
		/// </summary>
		private SequenceImageUpdateBehavior newSequenceUpdateBehavior = SequenceImageUpdateBehavior.CompleteUpdate;

		/// <summary>
		/// Measures the time since the timer last allowed a cylinder-image refresh.
		/// ShowSequenceImageProgress starts and restarts it.
		/// </summary>
		private readonly Stopwatch referenceSequenceImageUpdateStopWatch = new Stopwatch();

		/// <summary>
		/// Size of the WPF host saved before it is expanded to full client size, and restored when
		/// it returns to normal size.
		/// </summary>
		private Size controlSizeRegular;

		/// <summary>
		/// Direct cast of the shared vision instance, so any access throws InvalidCastException if
		/// that instance is not a uEyeThreadClass.
		/// </summary>
		private static uEyeThreadClass MyVision
		{
			get
			{
				return (uEyeThreadClass) Brilato.Core.Vision.Instance;
			}
		}

		/// <summary>
		/// Target of UpdateBitmapData and source for the debug picture box. It is allocated at the
		/// end of Initialize with the configured camera image size as 32-bit RGB.
		/// </summary>
		private Bitmap traversingCameraReferenceBitmap;

		/// <summary>
		/// Null before the first timer tick, which the reference-sequence handler treats as
		/// allowed. It becomes false once a refresh starts and true again when
		/// ShowSequenceImageProgress finds the waiting time over.
		/// </summary>
		private bool? m_canRefreshCylinderImage;

		/// <summary>
		/// This and the following settings and service fields are looked up once, when the form is
		/// constructed. The 'as' casts yield null if the registry returns an object of another
		/// type.
		/// </summary>
		private IHardwareSettings m_HardwareSettings =
			ServiceExtensions.Settings[ SettingsType.Hardware ] as IHardwareSettings;

		private IRollSettings m_RollSettings =
			ServiceExtensions.Settings[ SettingsType.Roll ] as IRollSettings;

		private IImageAcquisitionSettings m_ImageAcquisitionSettings =
			ServiceExtensions.Settings[ SettingsType.ImageAcquisition ] as IImageAcquisitionSettings;

		private IScanModeInspectionSetting m_ScanModeInspectionSettings =
			ServiceExtensions.Settings[ SettingsType.ScanModeInspection ] as IScanModeInspectionSetting;

		private IViewWindow m_EagleViewViewWindowSettings =
			ServiceExtensions.Settings[ SettingsType.EagleViewViewWindow ] as IViewWindow;

		private IEagleViewCameraImage m_EagleViewCameraImageSettings =
			ServiceExtensions.Settings[ SettingsType.EagleViewCameraImage ] as IEagleViewCameraImage;

		private IStepperMotor m_EagleViewStepperMotorSettings =
			ServiceExtensions.Settings[ SettingsType.EagleViewStepperMotor ] as IStepperMotor;

		private IUserInterface m_EagleViewUserInterfaceSettings =
			ServiceExtensions.Settings[ SettingsType.EagleViewUserInterface ] as IUserInterface;

		private IInspectionSettings m_InspectionSettings =
			ServiceExtensions.Settings[ SettingsType.Inspection ] as IInspectionSettings;

		private IReferenceImageProvider m_ReferenceImageService =
			ServiceExtensions.Services[ ServiceType.ReferenceImage ] as IReferenceImageProvider;

		private CylindersSettings m_CylinderSettings =
			ServiceExtensions.Settings[ SettingsType.Cylinders ] as CylindersSettings;

		private TraversingCameraCalibrationPositions m_TraversingCameraCalibrationPositions =
			ServiceExtensions.Settings[ SettingsType.TraversingCameraCalibrationPositions ] as
				TraversingCameraCalibrationPositions;

		/// <summary>
		/// InitializeComponent must run before Initialize, which uses the controls. The live window
		/// field must also be assigned first, because InitializeTraversingCameraDisplayControl
		/// reads its CameraImage.
		/// </summary>
		public TraversingCameraControlWindow( TraversingCameraWindowWPF traversingCameraWindowWPF,
			TubeScanMain aParent )
		{
			InitializeComponent();
			this.nqComboBox_Cylinder.ExpandWidthOnDropDown = true;
			this.traversingCameraWindowWPF = traversingCameraWindowWPF;
			this.traversingCameraWindowWPF.Topmost = true;
			Activated += TraversingCameraControlWindow_Activated;
			parent = aParent;
			Initialize();
		}

		/// <summary>
		/// Makes the next RefreshControls reset the zoom, as after the first sequence.
		/// </summary>
		public void ForceSequenceImageUpdate()
		{
			newSequenceUpdateBehavior = SequenceImageUpdateBehavior.CompleteUpdate;
		}

		/// <summary>
		/// Each call adds another subscription, so calls must stay paired with
		/// DetachFromTraversingCameraImageEvent. Initialize attaches and FormClosing detaches.
		/// </summary>
		public void AttachToTraversingCameraImageEvent()
		{
			MyVision.TraversingCameraNewImageEvent += GD_Vision_NewTraversingCameraImageEvent;
		}

		public void DetachFromTraversingCameraImageEvent()
		{
			MyVision.TraversingCameraNewImageEvent -= GD_Vision_NewTraversingCameraImageEvent;
		}

		/// <summary>
		/// Calibration mode is derived from panelCalibration's visibility, which
		/// SetCalibrationControlsVisibleState switches.
		/// </summary>
		private bool PositionCalibrationModeEnabled
		{
			get
			{
				return panelCalibration.Visible;
			}
		}

		/// <summary>
		/// Returns 0 in calibration mode, so ShowSequenceImageProgress lets every tick allow a new
		/// cylinder image. Otherwise it uses the configured interval.
		/// </summary>
		private int SecondsToWaitForSequenceUpdate
		{
			get
			{
				return PositionCalibrationModeEnabled ? 0 : m_EagleViewUserInterfaceSettings.ReferenceSequenceUpdateTimerIntervalInSeconds;
			}
		}

		/// <summary>
		/// True once RefreshControls has shown a sequence and nothing has requested another update
		/// since then.
		/// </summary>
		private bool ReferenceSequenceTakenOnce
		{
			get
			{
				return newSequenceUpdateBehavior == SequenceImageUpdateBehavior.NoUpdate;
			}
		}

		/// <summary>
		/// Re-reads the production flag each time the form is activated, so the debug panel follows
		/// changes made while the form was in the background.
		/// </summary>
		private void TraversingCameraControlWindow_Activated(object sender, EventArgs e)
		{
			ShowDebugControls( tsProductionData.Instance.ShowDebugButtons );
		}

		/// <summary>
		/// The calibration viewer is created here instead of in the constructor, so it exists
		/// before ImportCalibrationSettings fills it. The offset label shows the cylinder offset
		/// when a cylinder is in use and the roll offset otherwise, with three decimals.
		/// </summary>
		private void TraversingCameraControlWindow_Load( object sender, EventArgs e )
		{
			calibrationPositionViewer = new TraversingCameraCalibrationPositionViewer( dataGridViewPositionCalibration );
			ImportCalibrationSettings();
			label_LengthOffset_mm.Text = m_CylinderSettings.UseCylinder
				? m_CylinderSettings.TrackingLengthOffsetMM.ToString( "0.000" )
				: m_RollSettings.EagleViewTrackingOffsetMM.ToString( "0.000" );
			TubeScanMain.SetPrimaryMonitorFormSize( this );
			nqComboBox_Cylinder.DropDownHeight = this.Height;
		}

		/// <summary>
		/// The adjust window receives the zoom and rotation callbacks and the shared traverse
		/// settings, and its zoom panel is handed to the WPF host. The FormClosed subscription
		/// clears the field, so the next button click builds a fresh window.
		/// </summary>
		private void InitializeTCAdjustWindow()
		{
			traverseImageAdjustWindow = new nqTraverseImageAdjust
			{
				OnTraversingCameraZoomChanged = TraversingCameraZoomChangedHandler,
				OnToggleRotation = ToggleRotationHandler,
				TraverseSettings = traverseSettings
			};

			traversingCameraControlElementHost1.DetailZoomAreaPanel = traverseImageAdjustWindow.ZoomPanel;
            
			traverseImageAdjustWindow.FormClosed += TraverseImageAdjustWindowFormClosed;
			traverseImageAdjustWindow.Initialize();
		}

		/// <summary>
		/// Also a setter: when no stabilization sensor is configured it forces UseHardwareSignal to
		/// false. Because AdjustDynamicControls calls it on every timer tick, that setting cannot
		/// stay true without a sensor.
		/// </summary>
		private bool UseHardwareSync()
		{
			if ( !m_EagleViewCameraImageSettings.Stabilization.UseSensor )
			{
				m_EagleViewCameraImageSettings.Stabilization.UseHardwareSignal = false;
			}
			return m_EagleViewCameraImageSettings.Stabilization.UseHardwareSignal;
		}

		/// <summary>
		/// Runs on every timer tick and re-derives control states from the settings. With hardware
		/// sync, the tracking button and steps are hidden and the checkbox is shown checked. The
		/// checkbox is enabled only when a sensor exists.
		/// </summary>
		private void AdjustDynamicControls()
		{
			bool useTracking = ! UseHardwareSync();
			button_TraversingCameraImageStabilizationEnabled.Visible = useTracking;
			panelTrackingSteps.Visible = useTracking;
			nqCheckBox_TraversingCameraUseHardwareSignal.SetCheckProgrammatically(
				nqCheckBox_TraversingCameraUseHardwareSignal_CheckedChanged, !useTracking );
			nqCheckBox_TraversingCameraUseHardwareSignal.Enabled = m_EagleViewCameraImageSettings.Stabilization.UseSensor;
			// The processing area is shown only when dynamic calculation of the Y registration
			// zone is allowed and the hardware signal is off.
			traversingCameraControlElementHost1.ProcessingAreaVisible =
				m_EagleViewCameraImageSettings.Stabilization.AllowDynamicCalculationOfYRegistrationZone &&
				! m_EagleViewCameraImageSettings.Stabilization.UseHardwareSignal;

			SetTCLiveWindowVisibility();

			bool viewEnabled = m_EagleViewViewWindowSettings.ViewEnabled;
			button_ShowWindow.Image = m_EagleViewViewWindowSettings.ViewEnabled
				? Resources.butShowVideo
				: Resources.butHideVideo;
			panel_WindowLocation.Visible = m_EagleViewViewWindowSettings.ViewEnabled;
			// With ViewZoom at 1.00 the zoom-in button is disabled, and at 0.25 the zoom-out
			// button is disabled. Values between these keep both enabled.
			button_WindowZoomIn.Enabled = m_EagleViewViewWindowSettings.ViewZoom < MaxTraversingCameraWindowWPFZoom;
			button_WindowZoomOut.Enabled = m_EagleViewViewWindowSettings.ViewZoom > MinTraversingCameraWindowWPFZoom;

			button_WindowZoomIn.Visible = viewEnabled;
			button_WindowZoomOut.Visible = viewEnabled;

			// Cylinder choice and distance editing are locked while inspection runs. The tracking
			// steps are also locked while image stabilization is on.
			bool isEditable = !InspectionService.InspectionEnabled;
			label_DistanceBetweenTraversingCameraImages_mm.Enabled = isEditable;
			nqComboBox_Cylinder.Enabled = isEditable;
			panelTrackingSteps.Enabled = isEditable && ! tsTCProductionData.Instance.ImageStabilizationEnabled;
			button_TraversingCameraImageStabilizationEnabled.Image = tsTCProductionData.Instance.ImageStabilizationEnabled
				? Resources.butTrackingOn
				: Resources.butTrackingOff;

			UpdateTraverseCorrection();
		}

		/// <summary>
		/// Rewrites the correction text on every tick from the stored factor. Manual correction is
		/// enabled only when exactly one calibration supporting point exists.
		/// </summary>
		private void UpdateTraverseCorrection()
		{
			int newValue = FromStepperMotorCorrectionFactor;
			nqNumericTextBoxTraverseCorrection.Text = newValue.ToString();
			panelTraverseCorrection.Enabled = m_TraversingCameraCalibrationPositions.SupportingPoints.Count == 1;
		}

		private int TraverseCorrectionDisplayValue
		{
			get
			{
				return int.Parse( nqNumericTextBoxTraverseCorrection.Text );
			}
		}

		/// <summary>
		/// Maps the stored factor to per-mille steps around 1. For example, 1.012 gives round(0.012
		/// × 1000) = 12 and 0.995 gives −5.
		/// </summary>
		private int FromStepperMotorCorrectionFactor
		{
			get
			{
				return (int) Math.Round( ( traverseSettings.StepperMotorCorrectionFactor - 1 ) * 1000 );
			}
		}

		/// <summary>
		/// Inverse mapping: 7 becomes 1.007. The factor is stored and the motor is re-targeted only
		/// when the value actually changes, so repeated equal inputs do nothing.
		/// </summary>
		private void ToStepperMotorCorrectionFactor( int value )
		{
			double value1 = traverseSettings.StepperMotorCorrectionFactor;
			double value2 = 1 + value / 1000.0;
			if ( value1 != value2 )
			{
				traverseSettings.StepperMotorCorrectionFactor = value2;
				SendTargetPositionToStepperMotor();
			}
		}

		/// <summary>
		/// Clamps to the textbox's MinimumValue and MaximumValue strings, −100 and 100 in the
		/// designer. A request of 130 therefore becomes 100, a factor of 1.1.
		/// </summary>
		private int ValidStepperMotorCorrectionFactor( int value )
		{
			return Math.Max( int.Parse( nqNumericTextBoxTraverseCorrection.MinimumValue ),
				Math.Min( int.Parse( nqNumericTextBoxTraverseCorrection.MaximumValue ), value ) );
		}

		/// <summary>
		/// The clamped value goes back to the control through acceptedValue, so the text shows what
		/// was actually applied.
		/// </summary>
		private void nqNumericTextBoxTraverseCorrection_ValueChanged( object sender, object value, out object acceptedValue )
		{
			acceptedValue = ValidStepperMotorCorrectionFactor( (int) value );
			ToStepperMotorCorrectionFactor( (int) acceptedValue );
		}

		/// <summary>
		/// One click changes the factor by one per-mille step, clamped to the allowed range.
		/// </summary>
		private void buttonTraverseCorrectionLeft_Click( object sender, EventArgs e )
		{
			ToStepperMotorCorrectionFactor( ValidStepperMotorCorrectionFactor( TraverseCorrectionDisplayValue - 1 ) );
		}

		private void buttonTraverseCorrectionLRight_Click( object sender, EventArgs e )
		{
			ToStepperMotorCorrectionFactor( ValidStepperMotorCorrectionFactor( TraverseCorrectionDisplayValue + 1 ) );
		}

		/// <summary>
		/// The display control must be initialized before the adjust window, which hands its zoom
		/// panel to that control. The combo box is filled before the first motor target is sent.
		/// </summary>
		private void Initialize()
		{
			InitializeTraversingCameraDisplayControl();
			InitializeTCAdjustWindow();

			// Compact layout for a portrait primary monitor with no second monitor: the monitor
			// panel is narrowed and the counter label and camera-position panel are moved next to
			// each other.
			if ( !nqPresentation.PrimaryMonitorIsLandscape && !nqPresentation.SecondMonitorAvailable )
			{
                Label referenceImagesTakenSinceLastProgramReset =
					label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset;
				panel_MonitorControl.Width = 166;
				referenceImagesTakenSinceLastProgramReset.Left = 138;
				panel_CameraPosition.Left = referenceImagesTakenSinceLastProgramReset.Left +
				                            referenceImagesTakenSinceLastProgramReset.Width + 34;
			}
			// The scale factors are fixed here. If the secondary monitor's size later changes, the
			// marker panel and drag deltas keep using these ratios.
			panel_WindowLocationSelection_ScaleFactorX = panel_WindowLocationSelection.Width /
			                                             (double) nqPresentation.SecondaryMonitorRectangle.Width;
			panel_WindowLocationSelection_ScaleFactorY =
				panel_WindowLocationSelection.Height / (double) nqPresentation.SecondaryMonitorRectangle.Height;
			
			Refresh_comboBox_Cylinder_Items();
			SetUIStateNeedReferenceImageSequenceGrab();
			SendTargetPositionToStepperMotor();
			Layout_panel_WindowLocation();
			LayoutTraversingCameraWindowWPF();
			// Called once directly so the counter label is filled before the first change event
			// arrives.
			SystemProvider_TraversingCamera_NumberOfReferenceImagesTakenSinceLastProgramResetChanged();
			SystemProvider.Instance.TraversingCamera.NumberOfReferenceImagesTakenSinceLastProgramResetChanged +=
				SystemProvider_TraversingCamera_NumberOfReferenceImagesTakenSinceLastProgramResetChanged;
			SystemProvider.Instance.TraversingCamera.RegistrationAreaChanged +=
				SystemProvider_TraversingCamera_RegistrationAreaChanged;
			SystemProvider.Instance.TraversingCamera.CalibrationReady += SystemProvider_TraversingCamera_CalibrationReady;
			SystemProvider.Instance.ToggleDebugButtons += SystemProvider_ToggleDebugButtons;
			SystemProvider.Instance.DiscardReferenceImageSequenceEvent += OnDiscardReferenceImageSequence;
			m_RollSettings.PropertyChanged += OnRollSettingsChanged;
			SystemProvider.Instance.TCLiveWindowPositionChangedEvent += SystemProvider_TCLiveWindowPositionChangedEvent;
			AttachToTraversingCameraImageEvent();
			// Runs while stabilization may still be off, so a reference-image request is raised.
			// Stabilization is switched on only afterwards.
			GrabNewTraversingCameraReferenceImage();
			tsTCProductionData.Instance.ImageStabilizationEnabled = true;
			SystemProvider.Instance.TraversingCamera.ImageSequenceReady += OnReferenceImageSequenceReady;
			JobService.JobLoadFinished += OnLoadNewJobFinished;
			SystemProvider.Instance.TraversingCamera.CameraPositionCalibrationActivated += OnCalibrationActivated;
			label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.BringToFront();

			textBox_AveragingSimilarityThreshold.Text =
				m_EagleViewCameraImageSettings.Stabilization.AveragingSimilarityThreshold.ToString();

			// Allocated last. Until then, debug painting and ShowReferenceImage have no bitmap to
			// use.
			traversingCameraReferenceBitmap = new Bitmap( traverseSettings.TraversingCameraImageWidth,
				traverseSettings.TraversingCameraImageHeight, PixelFormat.Format32bppRgb );
		}

		/// <summary>
		/// Only a change of the physical repeat height re-zooms the display. Other roll-setting
		/// changes are ignored here.
		/// </summary>
		private void OnRollSettingsChanged( object sender, PropertyChangedEventArgs e )
		{
			if ( e.PropertyName == nameof( IRollSettings.PhysicalRepeatHeight_mm ) )
			{
				traversingCameraControlElementHost1.Zoom();
			}
		}

		/// <summary>
		/// SelectionChanged is detached during the import so that rows selected by the import do
		/// not move the camera, and it is attached again afterwards.
		/// </summary>
		public void ImportCalibrationSettings()
		{
			dataGridViewPositionCalibration.SelectionChanged -= dataGridViewPositionCalibration_SelectionChanged;
			calibrationPositionViewer.Import( m_TraversingCameraCalibrationPositions.SupportingPoints );
			dataGridViewPositionCalibration.SelectionChanged += dataGridViewPositionCalibration_SelectionChanged;
		}

		/// <summary>
		/// Without a handle, a call on the UI thread makes the form visible to create one, and a
		/// call from another thread is dropped. Once marshalled to the UI thread, the form is shown
		/// in calibration view with grid events suppressed.
		/// </summary>
		private void OnCalibrationActivated()
		{
			if ( ! IsHandleCreated )
			{
				if ( InvokeRequired )
				{
					return;
				}

				Visible = true;
				if ( ! IsHandleCreated )
				{
					return;
				}
			}

			if ( _closing )
			{
				return;
			}

			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) ( () => { OnCalibrationActivated(); } ) );
				}

				//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously. 
				catch ( ObjectDisposedException e )
				{
				}

				return;
			}

			suppressDataGridViewEvent = true;
			Visible = true;
			SetCalibrationControlsVisibleState( true );
			suppressDataGridViewEvent = false;
		}

		/// <summary>
		/// The calibration and user-mode panels are mutually exclusive, and the grid columns are
		/// recomputed each time the view switches.
		/// </summary>
		private void SetCalibrationControlsVisibleState( bool visible )
		{
			panelCalibration.Visible = visible;
			panelUserMode.Visible = ! visible;
			ArrangeDataGridViewColumns();
		}

		/// <summary>
		/// Divides the grid width to the right of the first cell equally among the columns. For
		/// example, a width of 442 with the cell starting at 42 and four columns gives 100 each.
		/// The fixed left value is used when there are no rows.
		/// </summary>
		private void ArrangeDataGridViewColumns()
		{
			Rectangle rectangle = new Rectangle( 42, 0, 0, 0 );
			if ( dataGridViewPositionCalibration.RowCount > 0 )
			{
				rectangle = dataGridViewPositionCalibration.GetCellDisplayRectangle( 0, 0, true );
			}
			int width = ( dataGridViewPositionCalibration.Width - rectangle.Left ) /
			            dataGridViewPositionCalibration.Columns.Count;
			// Indexes 0 to 3 are used directly, so the grid must have at least four columns when
			// this runs.
			dataGridViewPositionCalibration.Columns[ 0 ].HeaderText = "X-Position";
			dataGridViewPositionCalibration.Columns[ 0 ].Width = width;
			dataGridViewPositionCalibration.Columns[ 1 ].HeaderText = "Y-Position";
			dataGridViewPositionCalibration.Columns[ 1 ].Width = width;
			dataGridViewPositionCalibration.Columns[ 2 ].HeaderText = "X-Offset";
			dataGridViewPositionCalibration.Columns[ 2 ].Width = width;
			dataGridViewPositionCalibration.Columns[ 3 ].HeaderText = "Y-Offset";
			dataGridViewPositionCalibration.Columns[ 3 ].Width = width;
		}

		/// <summary>
		/// Leaves calibration view and hides the form, then lets the main form react to the hide.
		/// </summary>
		private void button_Close_Click( object sender, EventArgs e )
		{
			SetCalibrationControlsVisibleState( false );
			this.Hide();
			parent.AfterTraversingCameraControlWindowHide();
		}

		/// <summary>
		/// The motor is re-targeted first. Without a cylinder, or when the stored cylinder name is
		/// not in the list, the single-image entry (second to last) is selected.
		/// </summary>
		private void OnLoadNewJobFinished( bool doRestartLiveView )
		{
			SendTargetPositionToStepperMotor();
			if ( !m_CylinderSettings.UseCylinder )
			{
				nqComboBox_Cylinder.SelectedIndex = nqComboBox_Cylinder.Items.Count - 2;
				return;
			}
			// A found cylinder forces a full update with zoom reset, selects it without user-path
			// side effects, re-zooms and requests a reference image.
			newSequenceUpdateBehavior = SequenceImageUpdateBehavior.CompleteUpdate;
			int cylinderSettingsByName = GetCylinderSettingsByName( m_CylinderSettings.SelectedSettingsKey );
			if ( cylinderSettingsByName < 0 )
			{
				nqComboBox_Cylinder.SelectedIndex = nqComboBox_Cylinder.Items.Count - 2;
				return;
			}
			nqComboBox_Cylinder.SetIndexProgrammatically( nqComboBox_Cylinder_SelectedIndexChanged, cylinderSettingsByName );
			traversingCameraControlElementHost1.Zoom();
			GrabNewTraversingCameraReferenceImage();
		}

		/// <summary>
		/// Wires the WPF host's callbacks and places the detail rectangle before the first image
		/// arrives. The zoom area is applied without rotation.
		/// </summary>
		private void InitializeTraversingCameraDisplayControl()
		{
			traversingCameraControlElementHost1.Settings = traverseSettings;
			traversingCameraControlElementHost1.DetailImage = traversingCameraWindowWPF.CameraImage;
			UpdateDetailImagePosition();
			traversingCameraControlElementHost1.OnDetailViewPositionChangedAction = OnDetailViewPositionChanged;
			traversingCameraControlElementHost1.OnAoiZoomSettingsChanged = OnAoiZoomSettingsChanged;
			traversingCameraControlElementHost1.OnDetailHit = OnDetailHitTest;
			traversingCameraControlElementHost1.ControlResizeAction = OnWpfControlSizeChanged;
			SetZoomAreaOnDetailView( false );
		}

		/// <summary>
		/// A hit on the detail view asks the system for a new reference image.
		/// </summary>
		private void OnDetailHitTest()
		{
			SystemProvider.Instance.TraversingCamera.RaiseForceTakeNewreRerenceImageEvent();
		}

		/// <summary>
		/// Converts the new centre X to a motor position and keeps it inside the end-point
		/// tolerance. The tolerance comes from the calibration tolerance divided by
		/// TraverseResolution_mm, for example 2 / 0.01 = 200.
		/// </summary>
		private bool ValidateTraversePosition( DetailViewLocationChangedArguments args, out double stepperMotorPosition )
		{
			double toleranceInMillimeter =
				m_TraversingCameraCalibrationPositions.StepperMotorEndPointToleranceInMillimeter /
				m_EagleViewStepperMotorSettings.TraverseResolution_mm;
			stepperMotorPosition = TransposeImageCoordinateToStepperMotorPosition( (int) args.NewCenterPosition.X );
			// In simulation the position is replaced by the tolerance value and accepted, whatever
			// X was requested.
			if ( UseSimArg.UseSimulation )
			{
				stepperMotorPosition = toleranceInMillimeter;
				return true;
			}

			short maxPositionX = m_EagleViewStepperMotorSettings.MaxPositionX;
			// For example, with a tolerance of 200 and MaxPositionX 30000 the valid range is 200
			// to 29800. A request of 35000 becomes 29800 and returns false, so the caller moves
			// the image X back to match.
			if ( stepperMotorPosition < toleranceInMillimeter )
			{
				stepperMotorPosition = toleranceInMillimeter;
				return false;
			}
			if ( stepperMotorPosition > maxPositionX - toleranceInMillimeter )
			{
				stepperMotorPosition = maxPositionX - toleranceInMillimeter;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The adjust window may be closed, in which case the field is null and there is nothing to
		/// refresh.
		/// </summary>
		private void OnAoiZoomSettingsChanged()
		{
			if ( traverseImageAdjustWindow == null )
			{
				return;
			}
			traverseImageAdjustWindow.UpdateControls();
		}

		/// <summary>
		/// In calibration the move only records an offset. Otherwise an out-of-range position is
		/// clamped and converted back to an image X before the grid selection is cleared.
		/// </summary>
		private void OnDetailViewPositionChanged( DetailViewLocationChangedArguments args )
		{
			int centerX = (int) args.NewCenterPosition.X;
			if ( calibrationActive )
			{
				StoreCalibrationOffset( args );
				return;
			}
			double stepperMotorPosition;
			if ( !ValidateTraversePosition( args, out stepperMotorPosition ) )
			{
				centerX = m_TraversingCameraCalibrationPositions.ImagePositionFromStepperPosition( stepperMotorPosition,
					traverseSettings );
			}
			dataGridViewPositionCalibration.ClearSelection();
			// The Y offset is converted from stripe-camera sub-pixels to millimetres and divided
			// by the static stripe correction factor. SwapYPosition flips the sign, so 0.5 mm
			// becomes −0.5 mm before the trigger offset changes.
			double offsetY_mm = new Resolution( m_HardwareSettings.StripeCameraResolutionMM ).FromSubPixelToMillimeter( args.Offset.Y ) /
			              m_ScanModeInspectionSettings.StripeCamera_StaticStripeCorrectionFactor;
			ChangeTraversingCameraTriggerOffset_mm( traverseSettings.SwapYPosition ? -offsetY_mm : offsetY_mm );
			// The centre is stored before the motor call, because the parameterless overload reads
			// ImagePositionCenterX.
			StoreTraversingCameraPosition( centerX );
			SendTargetPositionToStepperMotor();
		}

		private void StoreTraversingCameraPosition( int xPosition )
		{
			m_EagleViewCameraImageSettings.ImagePositionCenterX = xPosition;
		}

		/// <summary>
		/// Runs on the UI thread. It records the motor's actual step position together with the
		/// drag's X offset and the centre from before the move, puts them in the grid row, and uses
		/// that previous X as the new camera centre.
		/// </summary>
		private void StoreCalibrationOffset( DetailViewLocationChangedArguments args )
		{
			//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" below when program is closed simultaneously.

			if ( ! IsHandleCreated )
			{
				return;
			}

			if ( _closing )
			{
				return;
			}

			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) ( () => { StoreCalibrationOffset( args ); } ) );
				}

				//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously. 
				catch ( ObjectDisposedException e )
				{
				}

				return;
			}

			nqTraversingCameraCalibrationPosition calibrationPosition = new nqTraversingCameraCalibrationPosition
			{
				XTraverse_steps = (int) MyVision.TraversingCameraStepperMotor.GetActualPositionInSteps(),
				XOffset = (int) args.Offset.X,
				XPosition = (int) args.PreviousCenterPosition.X,
				YPosition = (int) args.PreviousCenterPosition.Y
			};
			calibrationPositionViewer.UpdateRow( calibrationPosition, (int) args.Offset.Y );
			StoreTraversingCameraPosition( calibrationPosition.XPosition );
		}

		/// <summary>
		/// The panels are positioned here, after the form is shown, and the offset label is
		/// refreshed a second time.
		/// </summary>
		protected override void OnShown( EventArgs e )
		{
			base.OnShown( e );
			InitializeUserModeAndCalibrationControls();
			this.label_LengthOffset_mm.Text = m_CylinderSettings.UseCylinder
				? m_CylinderSettings.TrackingLengthOffsetMM.ToString("0.000")
				: m_RollSettings.EagleViewTrackingOffsetMM.ToString("0.000");
		}

		/// <summary>
		/// Both panels get the same location, because only one of them is visible at a time.
		/// </summary>
		private void InitializeUserModeAndCalibrationControls()
		{
			Point point = new Point( 394, panel_Control.Bottom - panel_Control.Height + 7 );
			panelUserMode.Location = point;
			panelCalibration.Location = point;
		}

		/// <summary>
		/// Detaches the form from the events it subscribed to, so no further callbacks reach it
		/// after closing.
		/// </summary>
		private void TraversingCameraControlWindow_FormClosing( object sender, FormClosingEventArgs e )
		{
			SystemProvider.Instance.TraversingCamera.NumberOfReferenceImagesTakenSinceLastProgramResetChanged -=
				SystemProvider_TraversingCamera_NumberOfReferenceImagesTakenSinceLastProgramResetChanged;
			SystemProvider.Instance.TraversingCamera.RegistrationAreaChanged -=
				SystemProvider_TraversingCamera_RegistrationAreaChanged;
			SystemProvider.Instance.ToggleDebugButtons -= SystemProvider_ToggleDebugButtons;
			SystemProvider.Instance.DiscardReferenceImageSequenceEvent -= OnDiscardReferenceImageSequence;
			DetachFromTraversingCameraImageEvent();
			SystemProvider.Instance.TraversingCamera.ImageSequenceReady -= OnReferenceImageSequenceReady;
			SystemProvider.Instance.TraversingCamera.CameraPositionCalibrationActivated -= OnCalibrationActivated;
			JobService.JobLoadFinished -= OnLoadNewJobFinished;
		}

		/// <summary>
		/// Marshals to the UI thread when needed, then copies the counter from production data into
		/// the label.
		/// </summary>
		private void SystemProvider_TraversingCamera_NumberOfReferenceImagesTakenSinceLastProgramResetChanged()
		{
			//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" below when program is closed simultaneously.

			if ( ! IsHandleCreated )
			{
				return;
			}

			if ( _closing )
			{
				return;
			}

			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) (
						() => { SystemProvider_TraversingCamera_NumberOfReferenceImagesTakenSinceLastProgramResetChanged(); }
					)
					);
				}

				//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously. 
				catch ( ObjectDisposedException e )
				{
				}
			}

			else
			{
				label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.Text =
					tsTCProductionData.Instance.NumberOfReferenceImagesTakenSinceLastProgramReset.ToString();
			}
		}

		/// <summary>
		/// Only the left edge and width of the registration rectangle reach the display control.
		/// </summary>
		private void SystemProvider_TraversingCamera_RegistrationAreaChanged( Rectangle registrationArea )
		{
			//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" below when program is closed simultaneously.

			if ( ! IsHandleCreated )
			{
				return;
			}

			if ( _closing )
			{
				return;
			}

			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) ( () => { SystemProvider_TraversingCamera_RegistrationAreaChanged( registrationArea ); } ) );
				}

				//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously.
				catch ( ObjectDisposedException e )
				{
				}
			}
			else
			{
				traversingCameraControlElementHost1.ChangeRegistrationArea( registrationArea.Left, registrationArea.Width );
			}
		}

		/// <summary>
		/// The reported position is not used. The motor is re-targeted from the stored image centre
		/// under the new calibration.
		/// </summary>
		private void SystemProvider_TraversingCamera_CalibrationReady( double currentPositionInMm )
		{
			SendTargetPositionToStepperMotor();
		}

		/// <summary>
		/// Called on the producer thread for each sequence image. It only acts while new sequences
		/// are being taken, and it records progress as a percentage, for example image 3 of 12
		/// gives 25.
		/// </summary>
		private void OnReferenceImageSequenceReady( ExclusiveNativeBuffer referenceImageSequence,
			int currentImage, int totalImages, bool complete, ExclusiveNativeBuffer ringBuffer, 
			int repeatTopLine, int ledCodeTopLine, int usedRows, int usedColumns )
		{
			//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" below when program is closed simultaneously.

			if ( ! IsHandleCreated )
			{
				return;
			}

			if ( _closing )
			{
				return;
			}

			if ( ! tsTCProductionData.Instance.TakeNewReferenceImageSequence )
			{
				return;
			}

			progressBarValue = (int) ( ( currentImage / (double) totalImages ) * 100 );
			// Images between the first and the last only update the progress value.
			if ( ! ( complete || currentImage <= 1 ) )
			{
				return;
			}

			if ( complete )
			{
				// A complete sequence is processed only when the timer has allowed it. The flag is
				// cleared before processing starts, so later sequences wait for the next
				// allowance.
				if ( ! m_canRefreshCylinderImage.HasValue || m_canRefreshCylinderImage.Value )
				{
					m_canRefreshCylinderImage = false;

					Stopwatch sw = new Stopwatch();
					sw.Start();
                    ProcessCylinderImage(ringBuffer, ledCodeTopLine, usedRows, usedColumns);
					sw.Stop();
					Invoke( (Action)( () =>
					{
						labelDebugCylinderTime.Text = string.Format( CultureInfo.InvariantCulture, "{0:0.00} ms",
							sw.Elapsed.TotalMilliseconds );
					} ) );
				}
			}
		}

        /// <summary>
        /// The compound OR never clears a pending request. It adds one only while stabilization is
        /// off.
        /// </summary>
        private void GrabNewTraversingCameraReferenceImage()
		{
			tsTCProductionData.Instance.TakeReferenceImage |= ! tsTCProductionData.Instance.ImageStabilizationEnabled;
		}

		private void SystemProvider_ToggleDebugButtons( bool doShowControls )
		{
			ShowDebugControls( doShowControls );
		}

		/// <summary>
		/// The cylinder timing label is shown and hidden together with the debug panel.
		/// </summary>
		private void ShowDebugControls( bool doShowControls )
		{
			panel_Debug.Visible = doShowControls;
			labelDebugCylinderTime.Visible = doShowControls;
		}

		/// <summary>
		/// Ignored during calibration. On the UI thread, only image index 0, the reference image,
		/// is copied and repainted, and only while the debug panel is visible.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		private void GD_Vision_NewTraversingCameraImageEvent( int newTraversingCameraImageIndex, int registrationY )
		{
			if ( calibrationActive )
			{
				return;
			}

			//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" below when program is closed simultaneously.

			if ( ! IsHandleCreated )
			{
				return;
			}

			if ( _closing )
			{
				return;
			}

			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) ( () => { GD_Vision_NewTraversingCameraImageEvent( newTraversingCameraImageIndex, registrationY ); } ) );
				}

				//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously. 
				catch ( ObjectDisposedException e )
				{
				}
			}
			else
			{
				bool newImageIsReferenceImage = newTraversingCameraImageIndex == 0;
				if ( panel_Debug.Visible && newImageIsReferenceImage )
				{
					ShowReferenceImage( newTraversingCameraImageIndex );
					pictureBox_TCReferenceImage.Invalidate();
				}
			}
		}

		/// <summary>
		/// The copy runs under the shared reference-image lock, so the producer cannot write the
		/// buffer while it is being read.
		/// </summary>
		private void ShowReferenceImage( int imageIndex )
		{
			lock ( tsMemory.Instance.TraversingCameraReferenceImageLock )
			{
				UpdateBitmapData( tsMemory.Instance.TraversingCameraReferenceImage );
			}
		}

		/// <summary>
		/// Copies the native buffer into the locked bitmap bits. The configured image rectangle
		/// must fit inside the bitmap allocated in Initialize, and UnlockBits runs in finally even
		/// if the copy throws.
		/// </summary>
		private void UpdateBitmapData( ExclusiveNativeBuffer aBuffer )
		{
			BitmapData bitmapData = traversingCameraReferenceBitmap.LockBits( traverseSettings.TraversingCameraImageRectangle,
				ImageLockMode.ReadWrite, traversingCameraReferenceBitmap.PixelFormat );

			try
			{
				aBuffer.ToIntPtr( bitmapData.Scan0 );
			}

			finally
			{
				if ( bitmapData != null )
				{
					traversingCameraReferenceBitmap.UnlockBits( bitmapData );
				}
			}
		}

		/// <summary>
		/// The second rectangle is inset by one pixel, which gives the location marker a two-pixel
		/// red border.
		/// </summary>
		private void panel_WindowLocation_Paint( object sender, PaintEventArgs e )
		{
			e.Graphics.DrawRectangle( Pens.Red, 0, 0, panel_WindowLocation.Width - 1, panel_WindowLocation.Height - 1 );
			e.Graphics.DrawRectangle( Pens.Red, 1, 1, panel_WindowLocation.Width - 3, panel_WindowLocation.Height - 3 );
		}

		private void PaintAoiLocationOnControl( Graphics graphics, int fovleft, int fovTop, int fovWidth, int fovHeight,
			int aoiLeft, int aoiTop, int aoiWidth, int aoiHeight )
		{
			graphics.DrawRectangle( Pens.Red, fovleft, fovTop, fovWidth - 1, fovHeight - 1 );
			graphics.DrawRectangle( Pens.Blue, fovleft + aoiLeft + 1, fovTop + aoiTop + 1, aoiWidth - 3, aoiHeight - 3 );
		}

		/// <summary>
		/// Returns at once. The copy into the bitmap runs on a thread-pool task.
		/// </summary>
		private void ProcessCylinderImage( ExclusiveNativeBuffer ringBuffer, int ledCodeTopLine, int usedRows, int usedColumns )
		{
			Task.Run( () => { ProcessCylinderImageAsync(ringBuffer, ledCodeTopLine, usedRows, usedColumns); } );
		}

		private void ProcessCylinderImageAsync( ExclusiveNativeBuffer ringBuffer, int ledCodeTopLine, int usedRows, int usedColumns )
		{
			if ( ringBuffer == null )
			{
				return;
			}
			ApplyNewCylinderImage( ringBuffer, ledCodeTopLine, usedRows, usedColumns );
		}

		/// <summary>
		/// Takes usedRows rows starting at ledCodeTopLine and shifts them by height / 2 − usedRows
		/// + DetailImageOffset, for example 1000 − 1200 + 0 = −200 for a 2000-row image. The bitmap
		/// is created or resized on the UI thread before it is filled.
		/// </summary>
		private void ApplyNewCylinderImage( ExclusiveNativeBuffer ringBuffer, int ledCodeTopLine, int usedRows, int usedColumns )
		{
			int height = traverseSettings.CylinderImageSize.Height;
			ExclusiveNativeSnapshotBuffer snapshotBuffer =
				ringBuffer.CreateCircularSnapShot( ledCodeTopLine, usedRows );
			snapshotBuffer.Shift( height / 2 - usedRows + DetailImageOffset );
			HandleCylinderImageChange();
			cylinderWriteableBitmap.Fill( snapshotBuffer );
			RefreshControls();
		}

		/// <summary>
		/// The calibration Y offset applies only when the detail image is kept centred. Otherwise
		/// it is 0.
		/// </summary>
		private int DetailImageOffset
		{
			get
			{
				return traverseSettings.KeepDetailImageCentered ? m_TraversingCameraCalibrationPositions.YOffset : 0;
			}
		}

		/// <summary>
		/// Marshals itself to the UI thread. The zoom is reset only when CompleteUpdate was
		/// requested, after which the state returns to NoUpdate and the stabilization button is
		/// enabled again.
		/// </summary>
		private void RefreshControls()
		{
			if ( InvokeRequired )
			{
				Invoke( (Action) ( () => { RefreshControls(); } ) );
				return;
			}
			traversingCameraControlElementHost1.CylinderImage = cylinderWriteableBitmap.Source;
			if ( m_InspectionSettings.GenerateDebugImages )
			{
				// Debug copies of each shifted image go to the debug folder, with a timestamped
				// file name.
				string text = Path.Combine( Directories.PathDebug,
					"Shift_" + DateTime.Now.ToString( "yyyyMMdd_hhmmss@fff" ) + "_" + Files.ReferenceImageSequenceFileName );
				ImageFileHandler.SaveBmp( cylinderWriteableBitmap.Source, text );
			}
			if ( !ReferenceSequenceTakenOnce && newSequenceUpdateBehavior.HasFlag( SequenceImageUpdateBehavior.CompleteUpdate ) )
			{
                traversingCameraControlElementHost1.Zoom();
			}
			UpdateDetailImagePosition();
			traversingCameraControlElementHost1.Redraw();
			button_TraversingCameraImageStabilizationEnabled.Enabled = true;
			newSequenceUpdateBehavior = SequenceImageUpdateBehavior.NoUpdate;
		}

		private void UpdateDetailImagePosition()
		{
			traversingCameraControlElementHost1.SetDetailImagePosition( CalculateTraversingImagePosition( DetailImageOffset ) );
		}

		/// <summary>
		/// Builds the detail rectangle. For example, centre X 1500 and width 400 give x = 1300, and
		/// cylinder height 2000 with image height 300 gives top = 850, which is 800 after a Y
		/// offset of 50, before CalculateYPosition adjusts it.
		/// </summary>
		private Rect CalculateTraversingImagePosition( int yOffset )
		{
			Size traversingCameraImageSizeInReferenceImageCoordinates =
				traverseSettings.TraversingCameraImageSizeInReferenceImageCoordinates;
			int x = m_EagleViewCameraImageSettings.ImagePositionCenterX -
			        traversingCameraImageSizeInReferenceImageCoordinates.Width / 2;
			Size cylinderImageSize = traverseSettings.CylinderImageSize;
			int top = cylinderImageSize.Height / 2 -
			          traversingCameraImageSizeInReferenceImageCoordinates.Height / 2;
			top = m_TraversingCameraCalibrationPositions.CalculateYPosition( top - yOffset );
			return new Rect( x, top, traversingCameraImageSizeInReferenceImageCoordinates.Width,
				traversingCameraImageSizeInReferenceImageCoordinates.Height );
		}

		/// <summary>
		/// Scales the view location and zoomed size onto the miniature panel. With factor 0.1,
		/// ViewLocationX 500 becomes 50 and a 0.5 zoom of a 1280-pixel image becomes 64 wide.
		/// </summary>
		private void Layout_panel_WindowLocation( bool updateTCLiveWindow = true )
		{
			IViewWindow eagleViewViewWindowSettings = m_EagleViewViewWindowSettings;
			IEagleViewCameraImage eagleViewCameraImageSettings = m_EagleViewCameraImageSettings;
			double panel_WindowLocationSelection_ScaleFactorX = this.panel_WindowLocationSelection_ScaleFactorX;
			double panel_WindowLocationSelection_ScaleFactorY = this.panel_WindowLocationSelection_ScaleFactorY;
			panel_WindowLocation.Left = (int) ( eagleViewViewWindowSettings.ViewLocationX *
			                                    panel_WindowLocationSelection_ScaleFactorX );
			panel_WindowLocation.Top = (int) ( eagleViewViewWindowSettings.ViewLocationY *
			                                   panel_WindowLocationSelection_ScaleFactorY );
			panel_WindowLocation.Width = (int) ( eagleViewViewWindowSettings.ViewZoom * eagleViewCameraImageSettings.ImageWidth *
			                                     panel_WindowLocationSelection_ScaleFactorX );
			panel_WindowLocation.Height = (int) ( eagleViewViewWindowSettings.ViewZoom * eagleViewCameraImageSettings.ImageHeight *
			                                      panel_WindowLocationSelection_ScaleFactorY );
			panel_WindowLocationSelection.Refresh();
			if ( updateTCLiveWindow )
			{
				LayoutTraversingCameraWindowWPF();
			}
		}

		/// <summary>
		/// MinWidth and MinHeight are set to the zoomed image size as well as Width and Height, so
		/// the live window cannot be made smaller than the image. Only the left edge gets the
		/// window's LeftOffset.
		/// </summary>
		private void LayoutTraversingCameraWindowWPF()
		{
			traversingCameraWindowWPF.Left = m_EagleViewViewWindowSettings.ViewLocationX + traversingCameraWindowWPF.LeftOffset;
			traversingCameraWindowWPF.Top = m_EagleViewViewWindowSettings.ViewLocationY;
			traversingCameraWindowWPF.MinWidth = m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageWidth;
			traversingCameraWindowWPF.MinHeight = m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageHeight;
			traversingCameraWindowWPF.Width = traversingCameraWindowWPF.MinWidth;
			traversingCameraWindowWPF.Height = traversingCameraWindowWPF.MinHeight;
		}

		/// <summary>
		/// Set from elsewhere in the assembly. The live window is visible only when the view is
		/// enabled and this flag is false.
		/// </summary>
		internal bool InternalHideTCLiveWindow { get; set; }

		private bool LiveWindowIsVisible
		{
			get
			{
				return m_EagleViewViewWindowSettings.ViewEnabled && !InternalHideTCLiveWindow;
			}
		}

		private void SetTCLiveWindowVisibility()
		{
			traversingCameraWindowWPF.Visibility = LiveWindowIsVisible ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// The list holds the sorted cylinder names followed by SINGLE_IMAGE and EDIT, so Count − 2
		/// and Count − 1 identify those two entries everywhere in this form. If no name matches,
		/// the single-image entry is selected.
		/// </summary>
		private void Refresh_comboBox_Cylinder_Items()
		{
			nqComboBox_Cylinder.Items.Clear();
			int selectedIndex = -1;
			int index = 0;
			foreach ( nqCylinderSetting cylinder in m_CylinderSettings.ToSortedList() )
			{
				nqComboBox_Cylinder.Items.Add( cylinder.Name );
				// With duplicate names the last match wins, because selectedIndex is overwritten
				// on each match.
				if ( cylinder.Name == m_CylinderSettings.SelectedSettingsKey )
				{
					selectedIndex = index;
				}
				index++;
			}
			nqComboBox_Cylinder.Items.Add( UserMessages.SINGLE_IMAGE );
			nqComboBox_Cylinder.Items.Add( UserMessages.EDIT );
			if ( selectedIndex >= 0 )
			{
				nqComboBox_Cylinder.SetIndexProgrammatically( nqComboBox_Cylinder_SelectedIndexChanged, selectedIndex );
				return;
			}
			nqComboBox_Cylinder.SetIndexProgrammatically( nqComboBox_Cylinder_SelectedIndexChanged,
				nqComboBox_Cylinder.Items.Count - 2 );
		}

		/// <summary>
		/// room is the free space once the zoomed window is placed. For example, a 1920-wide
		/// monitor and a 640-wide window give 1280, so X = 1500 becomes 1280.
		/// </summary>
		private void ChangeTraversingCameraWindowWPFLocation( int desiredX, int desiredY )
		{
			int roomX = (int) ( nqPresentation.SecondaryMonitorRectangle.Width -
			                  m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageWidth );
			int roomY = (int) ( nqPresentation.SecondaryMonitorRectangle.Height -
			                   m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageHeight );
			// A window wider than the monitor gives negative room, for example −640, and X is then
			// kept between −640 and 0.
			if ( roomX < 0 )
			{
				m_EagleViewViewWindowSettings.ViewLocationX = AuxMath.LimitValue( desiredX, roomX, 0 );
			}
			else
			{
				m_EagleViewViewWindowSettings.ViewLocationX = AuxMath.LimitValue( desiredX, 0, roomX );
			}
			if ( roomY < 0 )
			{
				m_EagleViewViewWindowSettings.ViewLocationY = AuxMath.LimitValue( desiredY, roomY, 0 );
				return;
			}
			m_EagleViewViewWindowSettings.ViewLocationY = AuxMath.LimitValue( desiredY, 0, roomY );
		}

		/// <summary>
		/// Zooms by a factor of 1.25 around the window centre. For example, X 0, zoom 0.5 and a
		/// 1280-wide image give centre 320, and at zoom 0.625 the new left is 320 − 400 = −80
		/// before the location limits apply.
		/// </summary>
		private void ChangeTraversingCameraWindowWPFZoom( bool increaseZoom )
		{
			double zoomStep = 1.25;
			int centerX = (int) ( m_EagleViewViewWindowSettings.ViewLocationX +
			                   m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageWidth / 2.0 );
			int centerY = (int) ( m_EagleViewViewWindowSettings.ViewLocationY +
			                   m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageHeight / 2.0 );
			if ( increaseZoom )
			{
				m_EagleViewViewWindowSettings.ViewZoom *= zoomStep;
			}
			else
			{
				m_EagleViewViewWindowSettings.ViewZoom /= zoomStep;
			}
			ChangeTraversingCameraWindowWPFLocation( (int) ( centerX -
			                                                 m_EagleViewViewWindowSettings.ViewZoom *
			                                                 m_EagleViewCameraImageSettings.ImageWidth / 2.0 ),
				(int) ( centerY - m_EagleViewViewWindowSettings.ViewZoom * m_EagleViewCameraImageSettings.ImageHeight / 2.0 ) );
			ZoomChanged();
		}

		/// <summary>
		/// Scales AoiZoom by 1.25 and keeps it between the current ViewZoom and 4. For example, 3.5
		/// × 1.25 = 4.375 becomes 4.
		/// </summary>
		private void ChangeTraversingCameraAoiZoom( bool increaseZoom )
		{
			double scaleFactor = 1.25;
			if ( increaseZoom )
			{
				m_EagleViewViewWindowSettings.AoiZoom =
					AuxMath.LimitValue( m_EagleViewViewWindowSettings.AoiZoom * scaleFactor, m_EagleViewViewWindowSettings.ViewZoom, MaxTraversingCameraAoiZoom );
			}
			else
			{
				m_EagleViewViewWindowSettings.AoiZoom =
					AuxMath.LimitValue( m_EagleViewViewWindowSettings.AoiZoom / scaleFactor, m_EagleViewViewWindowSettings.ViewZoom, MaxTraversingCameraAoiZoom );
			}
			ZoomChanged();
		}

		private void ZoomChanged()
		{
			UpdateDetailImagePosition();
			Layout_panel_WindowLocation();
		}

		/// <summary>
		/// Makes the host raise its location-changed callback again, so OnDetailViewPositionChanged
		/// reapplies the current view.
		/// </summary>
		public void ApplyWebViewingSettings()
		{
			traversingCameraControlElementHost1.ForceOnDetailViewLocationChanged();
		}

		/// <summary>
		/// Does nothing when the TcGuiSimulation argument is set. Otherwise any unfinished move is
		/// cancelled, the position label turns cyan until the drive finishes, and the move starts
		/// on a thread-pool task with a new token.
		/// </summary>
		private void SendTargetPositionToStepperMotor( double stepperMotorPosition )
		{
			if ( Arguments.Instance["TcGuiSimulation"].IsSet )
			{
				return;
			}
			if ( traversingCameraStepperMotorSetTargetPositionInMMTask != null &&
			     !traversingCameraStepperMotorSetTargetPositionInMMTask.IsCompleted )
			{
				cancellationTokenSource.Cancel();
			}
			label_InputCameraPosition_mm.BackColor = Color.Cyan;
			SystemProvider.Instance.TraversingCamera.RaiseStepperMotorStartedEvent( stepperMotorPosition );
			cancellationTokenSource = new CancellationTokenSource();
			traversingCameraStepperMotorSetTargetPositionInMMTask = Task.Run( () =>
			{
				MyVision.TraversingCameraStepperMotor.SetTargetPositionInSteps( 0, stepperMotorPosition,
					cancellationTokenSource.Token, ActualiseStepperMotorTargetPosition );
			}, cancellationTokenSource.Token );
		}

		/// <summary>
		/// Derives the motor target from the stored image centre X through the calibration
		/// supporting points.
		/// </summary>
		private void SendTargetPositionToStepperMotor()
		{
			double stepperMotorPosition = TransposeImageCoordinateToStepperMotorPosition( m_EagleViewCameraImageSettings.ImagePositionCenterX );
			SendTargetPositionToStepperMotor( stepperMotorPosition );
		}

		private double TransposeImageCoordinateToStepperMotorPosition( int imageXCoordinate )
		{
			return m_TraversingCameraCalibrationPositions.StepperPositionFromImagePosition(
				imageXCoordinate, traverseSettings );
		}

		/// <summary>
		/// The position label returns to a transparent background only when the drive has finished.
		/// Intermediate updates keep it cyan.
		/// </summary>
		private void SetCameraPosition( double aPositionInMm, bool finishedDrive )
		{
			label_InputCameraPosition_mm.Text = aPositionInMm.ToString( "0.000" );
			if ( finishedDrive )
			{
				label_InputCameraPosition_mm.BackColor = Color.Transparent;
			}
		}

		/// <summary>
		/// Motor callback, possibly on a worker thread. The stopped event is raised before any
		/// handle or closing check, so listeners hear it even when the UI update is skipped.
		/// </summary>
		private void ActualiseStepperMotorTargetPosition( double aPositionInMm, bool finishedDrive,
			int currentTryCounter )
		{
			if ( finishedDrive )
			{
				SystemProvider.Instance.TraversingCamera.RaiseStepperMotorStoppedEvent( aPositionInMm );
			}
			if ( ! IsHandleCreated )
			{
				if ( !InvokeRequired )
				{
					SetCameraPosition( aPositionInMm, finishedDrive );
				}
				return;
			}
			if ( _closing )
			{
				return;
			}
			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) (
						() => { ActualiseStepperMotorTargetPosition( aPositionInMm, finishedDrive, currentTryCounter ); } ) );
				}

				catch ( ObjectDisposedException e )
				{
					//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously.
				}
			}
			else
			{
				SetCameraPosition( aPositionInMm, finishedDrive );
			}
		}

		/// <summary>
		/// The trigger offset change is sent together with the current image distance and encoder
		/// resolution.
		/// </summary>
		private void ChangeTraversingCameraTriggerOffset_mm( double delta_mm )
		{
			SystemProvider.Instance.TraversingCamera.RaiseChangeTriggerOffsetInMmEvent( delta_mm,
				m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_mm,
				m_HardwareSettings.TraversingCamera_EncoderResolution_mm );
		}

		/// <summary>
		/// The live window moved elsewhere, so the marker panel and window layout are recomputed.
		/// </summary>
		private void SystemProvider_TCLiveWindowPositionChangedEvent()
		{
			Layout_panel_WindowLocation();
		}

		private void panel_WindowLocation_MouseDown( object sender, MouseEventArgs e )
		{
			mouseDownWindowLocation = true;
			mouseDownPositionX = MousePosition.X;
			mouseDownPositionY = MousePosition.Y;
		}

		/// <summary>
		/// Screen deltas are divided by the scale factor. A 5-pixel mouse move at factor 0.1 moves
		/// the live window by 50 monitor pixels before the location limits apply.
		/// </summary>
		private void panel_WindowLocation_MouseMove( object sender, MouseEventArgs e )
		{
			if ( mouseDownWindowLocation )
			{
				IViewWindow eagleViewViewWindowSettings = m_EagleViewViewWindowSettings;
				int x = MousePosition.X;
				int y = MousePosition.Y;
				double value = ( x - mouseDownPositionX ) / panel_WindowLocationSelection_ScaleFactorX;
				double value2 = ( y - mouseDownPositionY ) / panel_WindowLocationSelection_ScaleFactorY;
				ChangeTraversingCameraWindowWPFLocation( (int) ( eagleViewViewWindowSettings.ViewLocationX + value ),
					(int) ( eagleViewViewWindowSettings.ViewLocationY + value2 ) );
				mouseDownPositionX = x;
				mouseDownPositionY = y;
				Layout_panel_WindowLocation();
			}
		}

		private void panel_WindowLocation_MouseUp( object sender, MouseEventArgs e )
		{
			mouseDownWindowLocation = false;
		}

		private void button_AoiZoomOut_Click( object sender, EventArgs e )
		{
			ChangeTraversingCameraAoiZoom( false );
		}

		private void button_AoiZoomIn_Click( object sender, EventArgs e )
		{
			ChangeTraversingCameraAoiZoom( true );
		}

		/// <summary>
		/// The window zoom changes first, so the AOI zoom is clamped against the new ViewZoom.
		/// </summary>
		private void button_WindowZoomOut_Click( object sender, EventArgs e )
		{
			ChangeTraversingCameraWindowWPFZoom( false );
			ChangeTraversingCameraAoiZoom( false );
		}

		private void button_WindowZoomIn_Click( object sender, EventArgs e )
		{
			ChangeTraversingCameraWindowWPFZoom( true );
			ChangeTraversingCameraAoiZoom( true );
		}

		/// <summary>
		/// Only the view flag and layout change here. The timer tick then updates visibility and
		/// the button image.
		/// </summary>
		private void button_ShowWindow_Click( object sender, EventArgs e )
		{
			m_EagleViewViewWindowSettings.ViewEnabled = ! m_EagleViewViewWindowSettings.ViewEnabled;
			LayoutTraversingCameraWindowWPF();
		}

		/// <summary>
		/// Returns the index of the first item whose text equals the name, or −1 if there is none.
		/// </summary>
		private int GetCylinderSettingsByName( string name )
		{
			foreach ( object obj in nqComboBox_Cylinder.Items )
			{
				if ( obj.ToString() == name )
				{
					return nqComboBox_Cylinder.Items.IndexOf( obj );
				}
			}
			return -1;
		}

		/// <summary>
		/// An edited cylinder becomes the selection. Without one, the result is false when
		/// cylinders are not used, and the key is cleared and false returned when the stored key no
		/// longer names a cylinder.
		/// </summary>
		private bool ValidateCylinderAfterEdit( nqCylinderSetting cylinder )
		{
			if ( cylinder != null )
			{
				m_CylinderSettings.SelectedSettingsKey = cylinder.Name;
				return true;
			}
			if ( !m_CylinderSettings.UseCylinder )
			{
				return false;
			}
			if ( m_CylinderSettings.ElementFromName( m_CylinderSettings.SelectedSettingsKey ) == null )
			{
				m_CylinderSettings.SelectedSettingsKey = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Index −1 is ignored. The last item opens the cylinder editor: OK applies the edit and
		/// resends the image distance, while cancel reloads the cylinder settings so edits are
		/// dropped, and the list is rebuilt either way.
		/// </summary>
		private void nqComboBox_Cylinder_SelectedIndexChanged( object sender, EventArgs e )
		{
			int selectedIndex = nqComboBox_Cylinder.SelectedIndex;
			if ( selectedIndex >= 0 )
			{
				if ( selectedIndex == nqComboBox_Cylinder.Items.Count - 1 )
				{
					nqSelectCylinderWindow selectCylinderWindow = new nqSelectCylinderWindow();
					if ( nqWindowManager.ShowModal( selectCylinderWindow ) == DialogResult.OK )
					{
						HandleReferenceImageSequenceHeightWillBeChanged( true );
						if ( ValidateCylinderAfterEdit( selectCylinderWindow.SelectedCylinder ) )
						{
							label_LengthOffset_mm.Text =
								m_CylinderSettings.TrackingLengthOffsetMM.ToString( "0.000" );
						}
						SystemProvider.Instance.TraversingCamera.RaiseSendDistanceBetweenImagesEvent(
							ResetTriggerOffsetControl.tocDontChange );
					}
					else
					{
						ServiceExtensions.Settings.ReloadSetting( m_CylinderSettings.Types.First() );
					}
					Refresh_comboBox_Cylinder_Items();
				}
				else
				{
					// The single-image entry clears the cylinder key and shows the roll offset.
					// Any other entry selects that cylinder and shows its offset.
					HandleReferenceImageSequenceHeightWillBeChanged( true );
					if ( selectedIndex == nqComboBox_Cylinder.Items.Count - 2 )
					{
						m_CylinderSettings.SelectedSettingsKey = null;
						label_LengthOffset_mm.Text = m_RollSettings.EagleViewTrackingOffsetMM.ToString( "0.000" );
					}
					else
					{
						m_CylinderSettings.SelectedSettingsKey = nqComboBox_Cylinder.SelectedItem.ToString();
						label_LengthOffset_mm.Text = m_CylinderSettings.TrackingLengthOffsetMM.ToString( "0.000" );
					}
					SystemProvider.Instance.TraversingCamera.RaiseSendDistanceBetweenImagesEvent(
						ResetTriggerOffsetControl.tocDontChange );
				}
				// Every real selection discards the reference image and updates the main form's
				// repeat information.
				m_ReferenceImageService.DiscardReferenceImage();
				parent.UpdateRepeatInfo();
			}
		}

		/// <summary>
		/// The stabilization button stays disabled until RefreshControls shows the next sequence.
		/// </summary>
		private void SetUIStateNeedReferenceImageSequenceGrab()
		{
			UpdateDetailImagePosition();
			button_TraversingCameraImageStabilizationEnabled.Enabled = false;
			traversingCameraControlElementHost1.Redraw();
		}

        /// <summary>
        /// Runs on the UI thread. The first call creates the BGR32 bitmap at the configured
        /// cylinder size and later calls reshape it.
        /// </summary>
        private void HandleCylinderImageChange()
		{

			if ( InvokeRequired )
			{
				Invoke( (Action) ( () => { HandleCylinderImageChange(); } ) );
				return;
			}
			Size cylinderImageSize = traverseSettings.CylinderImageSize;
			System.Windows.Media.PixelFormat bgr = PixelFormats.Bgr32;
			if ( cylinderWriteableBitmap == null )
			{
				cylinderWriteableBitmap = new nqDynamicWriteableBitmap( cylinderImageSize.Width, cylinderImageSize.Height,
					ScreenInformations.SystemDpiX, ScreenInformations.SystemDpiY, bgr, null );
				return;
			}
			cylinderWriteableBitmap.ReArrange( cylinderImageSize.Width, cylinderImageSize.Height,
				ScreenInformations.SystemDpiX, ScreenInformations.SystemDpiY, bgr, null );
		}

		private void OnDiscardReferenceImageSequence()
		{
			//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" below when program is closed simultaneously.
			if ( ! IsHandleCreated )
			{
				return;
			}

			if ( _closing )
			{
				return;
			}

			if ( InvokeRequired )
			{
				try
				{
					Invoke( (Action) ( () => { OnDiscardReferenceImageSequence(); } ) );
				}

				//Here is a race condition in between "IsHandleCreated" and "InvokeRequired" above when program is closed simultaneously. 
				catch ( ObjectDisposedException e )
				{
				}
			}

			else
			{
				SetUIStateNeedReferenceImageSequenceGrab();
			}

		}

		/// <summary>
		/// Deactivates inspection whenever the sequence height is about to change. resetZoom
		/// chooses whether the next sequence also resets the zoom.
		/// </summary>
		private void HandleReferenceImageSequenceHeightWillBeChanged( bool resetZoom )
		{
			newSequenceUpdateBehavior =
				resetZoom ? SequenceImageUpdateBehavior.CompleteUpdate : SequenceImageUpdateBehavior.UpdateWithoutZoomReset;
			TubeScanMain.Instance.DeactivateInspection( "Reference image sequence height", true );
		}

		/// <summary>
		/// Moves the image distance by whole encoder impulses. For example, 95 of a maximum 100
		/// impulses with a step of +10 limits the step to 5.
		/// </summary>
		private void AdjustLengthOffset( int aValue )
		{
			int step = aValue;
			HandleReferenceImageSequenceHeightWillBeChanged( false );
			if ( m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses + step >
			     m_ImageAcquisitionSettings.TraversingCamera_MaxDistanceBetweenImages_EncoderImpulses )
			{
				step = m_ImageAcquisitionSettings.TraversingCamera_MaxDistanceBetweenImages_EncoderImpulses -
				      m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses;
			}
			if ( m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses + step < 0 )
			{
				step = m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses;
			}
			// Millimetres follow from impulses times encoder resolution, for example 100.0 + 1 ×
			// 0.05 = 100.05 mm. With a 100.0 mm cylinder length this gives an offset of 0.05.
			double distanceBetweenImages_mm = m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_mm + step * m_HardwareSettings.TraversingCamera_EncoderResolution_mm;
			double lengthOffset_mm = 0.0;
			if ( m_CylinderSettings.UseCylinder )
			{
				double userEnteredLengthMM = m_CylinderSettings.UserEnteredLengthMM;
				lengthOffset_mm = distanceBetweenImages_mm - userEnteredLengthMM;
				m_CylinderSettings.TrackingLengthOffsetMM = lengthOffset_mm;
			}
			else if ( nqComboBox_Cylinder.SelectedIndex == nqComboBox_Cylinder.Items.Count - 2 )
			{
				double physicalRepeatHeight_mm = m_RollSettings.PhysicalRepeatHeight_mm;
				lengthOffset_mm = distanceBetweenImages_mm - physicalRepeatHeight_mm;
				m_RollSettings.EagleViewTrackingOffsetMM = lengthOffset_mm;
			}
			label_LengthOffset_mm.Text = lengthOffset_mm.ToString( "0.000" );
			SystemProvider.Instance.TraversingCamera.RaiseSendDistanceBetweenImagesEvent( ResetTriggerOffsetControl.tocDontChange );
		}

		private void button_IncrementLengthOffset_mm_Click( object sender, EventArgs e )
		{
			AdjustLengthOffset( 1 );
		}

		private void button_DecrementLengthOffset_mm_Click( object sender, EventArgs e )
		{
			AdjustLengthOffset( -1 );
		}

		/// <summary>
		/// Switching stabilization on also requests a fresh reference image. Switching it off
		/// requests nothing.
		/// </summary>
		private void button_TraversingCameraImageStabilizationEnabled_Click( object sender, EventArgs e )
		{
			if ( tsTCProductionData.Instance.ImageStabilizationEnabled )
			{
				tsTCProductionData.Instance.ImageStabilizationEnabled = false;
				return;
			}
			tsTCProductionData.Instance.ImageStabilizationEnabled = true;
			tsTCProductionData.Instance.TakeReferenceImage = true;
		}

		/// <summary>
		/// If a file with the same name exists, a 2 ms wait lets the millisecond timestamp change
		/// before the name is built again.
		/// </summary>
		private void button_SaveTCimage_Click( object sender, EventArgs e )
		{
			if ( traversingCameraWindowWPF == null || traversingCameraWindowWPF.CameraImage == null )
			{
				return;
			}
			string text = CreateDebugImageFilename();
			if ( File.Exists( text ) )
			{
				Thread.Sleep( 2 );
				text = CreateDebugImageFilename();
			}
			ImageFileWriter.SaveWriteableAsPng( traversingCameraWindowWPF.CameraImage, string.Format( text ) );
		}

		/// <summary>
		/// Creates the Images subfolder of the debug directory when it is missing.
		/// </summary>
		private string CreateDebugImageFilename()
		{
			string text = string.Format( Path.Combine( Directories.PathDebug,
				"Images" ) );
			if ( !Directory.Exists( text ) )
			{
				Directory.CreateDirectory( text );
			}
			return Path.Combine( text, GetTimeStamp() + "_TCImage.png" );
		}

		/// <summary>
		/// Zero-padded year-month-day_hour-minute-second-millisecond. Hour is 24-hour, so names
		/// from one day sort in time order.
		/// </summary>
		private string GetTimeStamp()
		{
			DateTime now = DateTime.Now;
			return string.Format( "{0:0000}-{1:00}-{2:00}_{3:00}-{4:00}-{5:00}-{6:000}", now.Year, now.Month, now.Day, now.Hour,
				now.Minute, now.Second, now.Millisecond );
		}

		/// <summary>
		/// A cancelled keypad input returns null and changes nothing. Otherwise the value goes to
		/// the cylinder or, in single-image mode, to the roll, and the image distance is resent.
		/// </summary>
		private void label_LengthOffset_mm_Click( object sender, EventArgs e )
		{
			double? fromNumKeyboard;
			fromNumKeyboard = nqNumKeyboard.GetDoubleFromNumericalKeyboard("");
			if (fromNumKeyboard.HasValue)
			{
				double value = fromNumKeyboard.Value;
				if (m_CylinderSettings.UseCylinder)
				{
					m_CylinderSettings.TrackingLengthOffsetMM = value;
				}
				else if (nqComboBox_Cylinder.SelectedIndex == nqComboBox_Cylinder.Items.Count - 2)
				{
					m_RollSettings.EagleViewTrackingOffsetMM = value;
				}
				label_LengthOffset_mm.Text = value.ToString("0.000");
				SystemProvider.Instance.TraversingCamera.RaiseSendDistanceBetweenImagesEvent(
					ResetTriggerOffsetControl.tocDontChange);
			}
		}

		/// <summary>
		/// Keypad millimetres are divided by the motor resolution and kept between 0 and
		/// MaxPositionX, for example 12.5 / 0.005 = 2500. That exact position drives the motor,
		/// while the image centre is derived from it.
		/// </summary>
		private void label_InputCameraPosition_mm_Click( object sender, EventArgs e )
		{
			double? fromNumKeyboard;
			fromNumKeyboard = nqNumKeyboard.GetDoubleFromNumericalKeyboard("");
			if (fromNumKeyboard.HasValue)
			{
				dataGridViewPositionCalibration.ClearSelection();
				double stepperPosition = Math.Max(0.0, Math.Min(m_EagleViewStepperMotorSettings.MaxPositionX,
					fromNumKeyboard.Value / traverseSettings.StepperMotorResolution));
				m_EagleViewCameraImageSettings.ImagePositionCenterX =
					m_TraversingCameraCalibrationPositions.ImagePositionFromStepperPosition(stepperPosition, traverseSettings);
				SendTargetPositionToStepperMotor(stepperPosition);
				UpdateDetailImagePosition();
				traversingCameraControlElementHost1.MoveZoomToDetailCenter();
			}
		}

		private bool _closing;

		/// <summary>
		/// Event handlers check this flag before they marshal work to the UI thread.
		/// </summary>
		protected override void OnClosing( CancelEventArgs e )
		{
			base.OnClosing( e );
			_closing = true;
		}

		private static void DrawLetter( string letter, Graphics g, Size ClientRectangle )
		{
			float width = ClientRectangle.Width;
			float height = ClientRectangle.Height;
			Font font = new Font( FontFamily.GenericSansSerif, height, FontStyle.Regular );
			font = FindBestFitFont( g, letter, font, ClientRectangle );
			SizeF sizeF = g.MeasureString( letter, font );
			g.DrawString( letter, font, new SolidBrush( Color.Black ), ( width - sizeF.Width ) / 2f, ( height - sizeF.Height ) / 2f );
		}

		private static Font FindBestFitFont( Graphics g, string text, Font font, Size proposedSize )
		{
			for ( ;; )
			{
				SizeF sizeF = g.MeasureString( text, font );
				if ( sizeF.Height <= proposedSize.Height && sizeF.Width <= proposedSize.Width )
				{
					break;
				}
				Font oldFont = font;
				font = new Font( font.Name, (float) ( font.Size * 0.9 ), font.Style );
				oldFont.Dispose();
			}
			return font;
		}
		
		/// <summary>
		/// Requests a sequence without forcing a new reference image.
		/// </summary>
		private void butReferenceSequence_Click( object sender, EventArgs e )
		{
			InitiateNewReferenceImageSequenceGrab( false );
		}

		/// <summary>
		/// When a reference image is forced or missing, one is requested first. While
		/// MyVision.IsSCRunning is false or the machine is stopped, nothing more happens. Otherwise
		/// a sequence is also requested.
		/// </summary>
		private void InitiateNewReferenceImageSequenceGrab( bool grabAlsoReferenceImage )
		{
			button_TraversingCameraImageStabilizationEnabled.Enabled = false;
			bool vision = !MyVision.IsSCRunning || tsProductionData.Instance.MachineStopped;
			if ( grabAlsoReferenceImage || ! m_ReferenceImageService.ReferenceImagePresent )
			{
				SystemProvider.Instance.RaiseGrabNewReferenceImageEvent();
				if ( vision )
				{
					return;
				}
			}
			SystemProvider.Instance.RaiseGrabNewReferenceImageSequenceEvent();
		}

		/// <summary>
		/// Each time the form becomes visible, the grid and offset label are reloaded from settings
		/// and the display is redrawn.
		/// </summary>
		private void TraversingCameraControlWindowNew_VisibleChanged( object sender, EventArgs e )
		{
			if ( Visible )
			{
				ImportCalibrationSettings();
				label_LengthOffset_mm.Text = m_CylinderSettings.UseCylinder
					? m_CylinderSettings.TrackingLengthOffsetMM.ToString( "0.000" )
					: m_RollSettings.EagleViewTrackingOffsetMM.ToString( "0.000" );
				traversingCameraControlElementHost1.Redraw();
			}
		}
		
		/// <summary>
		/// Recreates the adjust window after it was closed. An already visible window is only
		/// brought to front, and a new one is shown owned by this form.
		/// </summary>
		private void buttonAdjustTraverseImage_Click( object sender, EventArgs e )
		{
			if ( traverseImageAdjustWindow == null )
			{
				InitializeTCAdjustWindow();
			}
			if ( traverseImageAdjustWindow.Visible )
			{
				traverseImageAdjustWindow.BringToFront();
				return;
			}
			traverseImageAdjustWindow.Show( this );
			traverseImageAdjustWindow.BringToFront();
			ShowCurrentRotationInTraverseImageAdjustWindow();
		}

		private void TraversingCameraZoomChangedHandler()
		{
			SetZoomAreaOnDetailView( true );
		}

		/// <summary>
		/// The zoom area is hidden when zooming out is not allowed or the zoom rectangle is smaller
		/// than one unit. Otherwise the rectangle from the view settings is converted with the
		/// camera and stripe resolutions and drawn.
		/// </summary>
		private void SetZoomAreaOnDetailView( bool applyRotation )
		{
			IViewWindow eagleViewViewWindowSettings = m_EagleViewViewWindowSettings;
			if ( ! eagleViewViewWindowSettings.CanZoomOut ||
			     eagleViewViewWindowSettings.ZoomWidth < 1 ||
			     eagleViewViewWindowSettings.ZoomHeight < 1 )
			{
				traversingCameraControlElementHost1.HideZoomAreaOnDetailView();
				return;
			}
			Transposer transposer = new Transposer( new Resolution( traverseSettings.TraversingCameraResolution ),
				new Resolution( m_HardwareSettings.StripeCameraResolutionMM ) );
			System.Windows.Point topLeftInReferenceCoordinates =
				new System.Windows.Point( eagleViewViewWindowSettings.ZoomLeft, eagleViewViewWindowSettings.ZoomTop );
			System.Windows.Size size =
				new System.Windows.Size( eagleViewViewWindowSettings.ZoomWidth, eagleViewViewWindowSettings.ZoomHeight );
			Rect rectangle = new Rect( topLeftInReferenceCoordinates, size );
			traversingCameraControlElementHost1.SetZoomAreaOnDetailView( transposer.Convert( rectangle ) );
		}

		private void ToggleRotationHandler()
		{
			traversingCameraControlElementHost1.ToggleRotation();
			ShowCurrentRotationInTraverseImageAdjustWindow();
		}

		/// <summary>
		/// Casts the stored rotation toggle index to Rotation4 and shows it in degrees.
		/// </summary>
		private void ShowCurrentRotationInTraverseImageAdjustWindow()
		{
			traverseImageAdjustWindow.label_RotationDegrees.Text =
				$@"{( (Rotation4) traverseSettings.ImageRotationToggleIndex ).ToDegrees()}°";
		}

		/// <summary>
		/// Unsubscribes and clears the field, so the next click on the adjust button builds a new
		/// window.
		/// </summary>
		private void TraverseImageAdjustWindowFormClosed( object sender, FormClosedEventArgs e )
		{
			traverseImageAdjustWindow.FormClosed -= TraverseImageAdjustWindowFormClosed;
			traverseImageAdjustWindow = null;
		}

		/// <summary>
		/// Entering calibration suppresses live images, stops continuous sequences and locks the
		/// other controls. Leaving requests a new sequence, takes the detail centre as camera X,
		/// sorts rows with grid events suppressed and exports the points.
		/// </summary>
		private void buttonCalibratePosition_Click( object sender, EventArgs e )
		{
			calibrationActive = !calibrationActive;
			TraversingCameraWindowWPF.SuppressNewLiveImage = calibrationActive;
			tsTCProductionData.Instance.IsContinuousTakeNewReferenceImageSequence = !calibrationActive;
			panelUserMode.Enabled = !calibrationActive;
			button_Close.Enabled = !calibrationActive;
			buttonAddCalibrationPosition.Enabled = !calibrationActive;
			buttonDeleteCalibrationPosition.Enabled = !calibrationActive;
			dataGridViewPositionCalibration.Enabled = !calibrationActive;
			buttonSwitchToUserMode.Enabled = !calibrationActive;
			if ( calibrationActive )
			{
				buttonCalibratePosition.Image = Resources.butEVCalibOn;
			}
			else
			{
				tsTCProductionData.Instance.IsContinuousTakeNewReferenceImageSequence = true;
				tsTCProductionData.Instance.TakeNewReferenceImageSequence = true;
				StoreTraversingCameraPosition(
					(int) traversingCameraControlElementHost1.GetDetailCenter().X );
				suppressDataGridViewEvent = true;
				calibrationPositionViewer.Sort();
				suppressDataGridViewEvent = false;
				ExportCalibrationSettings();
				buttonCalibratePosition.Image = Resources.butEVCalibOff;
			}
		}

		private void ExportCalibrationSettings()
		{
			m_TraversingCameraCalibrationPositions.SupportingPoints = calibrationPositionViewer.Export();
		}

		/// <summary>
		/// Adding a row runs with both suppress flags set. SelectLastRow runs after they are
		/// cleared, so its selection goes through the normal handler.
		/// </summary>
		private void buttonAddCalibrationPosition_Click( object sender, EventArgs e )
		{
			suppressPositioningOnRowSelection = true;
			suppressDataGridViewEvent = true;
			calibrationPositionViewer.AddRow();
			suppressPositioningOnRowSelection = false;
			suppressDataGridViewEvent = false;
			calibrationPositionViewer.SelectLastRow();
		}

		/// <summary>
		/// SelectionChanged is detached while the selected row is removed. The remaining points are
		/// exported and the motor is re-targeted under the new calibration.
		/// </summary>
		private void buttonDeleteCalibrationPosition_Click( object sender, EventArgs e )
		{
			dataGridViewPositionCalibration.SelectionChanged -= dataGridViewPositionCalibration_SelectionChanged;
			suppressPositioningOnRowSelection = true;
			calibrationPositionViewer.DeleteSelectedRow();
			ExportCalibrationSettings();
			SendTargetPositionToStepperMotor();
			suppressPositioningOnRowSelection = false;
			dataGridViewPositionCalibration.SelectionChanged += dataGridViewPositionCalibration_SelectionChanged;
			SetCalibrationControlsEnabledState();
		}

		/// <summary>
		/// A single selected offset cell opens the keypad, disables the calibrate button and only
		/// moves the detail rectangle. Any other selection moves the camera to the selected row.
		/// </summary>
		private void dataGridViewPositionCalibration_SelectionChanged( object sender, EventArgs e )
		{
			if ( ! windowWasShownOnce || suppressDataGridViewEvent )
			{
				return;
			}
			SetCalibrationControlsEnabledState();
			if ( ProcessSingleDataGridViewCell() )
			{
				buttonCalibratePosition.Enabled = false;
				UpdateDetailImagePosition();
				return;
			}
			ApplyCalibrationChange();
		}

		/// <summary>
		/// Nothing happens while positioning is suppressed or the selected row is missing or empty.
		/// Otherwise the row's corrected X becomes the camera centre and the zoom and motor follow
		/// it.
		/// </summary>
		private void ApplyCalibrationChange()
		{
			nqTraversingCameraCalibrationPosition selectedPosition = calibrationPositionViewer.SelectedPosition;
			if ( suppressPositioningOnRowSelection || selectedPosition == null || calibrationPositionViewer.SelectedRowIsEmpty )
			{
				return;
			}
			StoreTraversingCameraPosition( selectedPosition.CorrectedXPosition );
			UpdateDetailImagePosition();
			traversingCameraControlElementHost1.MoveZoomToDetailCenter();
			SendTargetPositionToStepperMotor();
		}

		private void buttonSupportXUp_Click( object sender, EventArgs e )
		{
			AddCalibratonOffsets( 1, 0 );
		}

		private void buttonSupportXDown_Click( object sender, EventArgs e )
		{
			AddCalibratonOffsets( -1, 0 );
		}

		private void buttonSupportYUp_Click( object sender, EventArgs e )
		{
			AddCalibratonOffsets( 0, 1 );
		}

		private void buttonSupportYDown_Click( object sender, EventArgs e )
		{
			AddCalibratonOffsets( 0, -1 );
		}

		/// <summary>
		/// The viewer applies the offset, the settings receive the updated points, and the camera
		/// moves to the selected row's corrected position.
		/// </summary>
		private void AddCalibratonOffsets( int xOffset, int yOffset )
		{
			calibrationPositionViewer.AddOffsets( xOffset, yOffset );
			ExportCalibrationSettings();
			ApplyCalibrationChange();
		}

		/// <summary>
		/// Calibrating and offset editing are enabled only when there are rows and one of them is
		/// selected.
		/// </summary>
		private void SetCalibrationControlsEnabledState()
		{
			bool flag = dataGridViewPositionCalibration.RowCount != 0 &&
			            calibrationPositionViewer.SelectedPosition != null;
			buttonCalibratePosition.Enabled = flag;
			panelSupportOffsetXY.Enabled = flag;
		}

		/// <summary>
		/// Returns false when not exactly one cell is selected or the cell is in one of the two
		/// position columns. For an offset cell it returns true even when the keypad is cancelled,
		/// and it writes and exports only a changed value.
		/// </summary>
		private bool ProcessSingleDataGridViewCell()
		{
			if ( dataGridViewPositionCalibration.SelectedCells.Count != 1 )
			{
				return false;
			}
			DataGridViewCell dataGridViewCell = dataGridViewPositionCalibration.SelectedCells[0];
			if ( dataGridViewCell.ColumnIndex == 0 || dataGridViewCell.ColumnIndex == 1 )
			{
				return false;
			}
			int? intFromNumKeyboard = nqNumKeyboard.GetIntFromNumericalKeyboard( dataGridViewCell.Value.ToString(), true, null );
			if ( intFromNumKeyboard.HasValue )
			{
				int newValue = intFromNumKeyboard.Value;
				if ( int.Parse( dataGridViewCell.Value.ToString() ) != newValue )
				{
					dataGridViewCell.Value = newValue;
					ExportCalibrationSettings();
					dataGridViewPositionCalibration.Rows[ dataGridViewCell.RowIndex ].Selected = true;
				}
			}
			dataGridViewPositionCalibration.Refresh();
			return true;
		}

		private void buttonSwitchToUserMode_Click( object sender, EventArgs e )
		{
			SetCalibrationControlsVisibleState( false );
		}

		private void buttonSwitchToCalibration_Click( object sender, EventArgs e )
		{
			SetCalibrationControlsVisibleState( true );
		}

		private void TraversingCameraControlWindow_Shown( object sender, EventArgs e )
		{
			windowWasShownOnce = true;
		}

		/// <summary>
		/// The designer enables this timer without setting an interval, so it ticks at the WinForms
		/// default of 100 ms.
		/// </summary>
		private void UpdateControls_Tick( object sender, EventArgs e )
		{
			AdjustDynamicControls();
			ShowSequenceImageProgress();
		}

		/// <summary>
		/// While a shown sequence is younger than the configured interval, the bar stays full and
		/// no refresh is allowed. For example, with 10 seconds a tick at 4 seconds returns early,
		/// and the first tick at 10 seconds restarts the stopwatch and allows the next complete
		/// sequence.
		/// </summary>
		private void ShowSequenceImageProgress()
		{
			int secondsToWaitForSequenceUpdate = SecondsToWaitForSequenceUpdate;
			if ( ! referenceSequenceImageUpdateStopWatch.IsRunning )
			{
				referenceSequenceImageUpdateStopWatch.Start();
			}
			if ( secondsToWaitForSequenceUpdate > 0 && referenceSequenceImageUpdateStopWatch.IsRunning &&
			     ReferenceSequenceTakenOnce &&
			     referenceSequenceImageUpdateStopWatch.Elapsed.TotalSeconds < secondsToWaitForSequenceUpdate )
			{
				progressBarSequenceUpdate.Value = progressBarSequenceUpdate.Maximum;
				this.progressBarValue = progressBarSequenceUpdate.Maximum;
				return;
			}
			int progressBarValue = this.progressBarValue;
			// The value is copied only when it is above the minimum and no higher than the
			// maximum, so an out-of-range percentage leaves the bar unchanged.
			if ( progressBarValue > progressBarSequenceUpdate.Minimum && progressBarValue <= progressBarSequenceUpdate.Maximum )
			{
				progressBarSequenceUpdate.Value = progressBarValue;
			}
			referenceSequenceImageUpdateStopWatch.Restart();
			m_canRefreshCylinderImage = true;
		}

		/// <summary>
		/// Full size hides the control panel and counter label, saves the host size and fills the
		/// client area. Leaving full size restores the saved size.
		/// </summary>
		private void OnWpfControlSizeChanged( bool isFullSize )
		{
			if ( isFullSize )
			{
				panel_Control.Visible = false;
				label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.Visible = false;
				controlSizeRegular = traversingCameraControlElementHost1.Size;
				traversingCameraControlElementHost1.Size = ClientRectangle.Size;
				return;
			}
			panel_Control.Visible = true;
			label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.Visible = true;
			traversingCameraControlElementHost1.Size = controlSizeRegular;
		}

		private void button_CurrentStepperPos_Click( object sender, EventArgs e )
		{
			label_StepperPos.Text = MyVision.TraversingCameraStepperMotor.GetActualPositionInSteps().ToString();
		}

		/// <summary>
		/// Invalid text turns red and leaves the stored threshold unchanged. Parsing uses the
		/// current culture.
		/// </summary>
		private void textBox_AveragingSimilarityThreshold_TextChanged( object sender, EventArgs e )
		{
			double threshold = 0.0;
			if ( ! double.TryParse( textBox_AveragingSimilarityThreshold.Text, out threshold ) )
			{
				textBox_AveragingSimilarityThreshold.ForeColor = Color.Red;
				return;
			}
			textBox_AveragingSimilarityThreshold.ForeColor = Color.Black;
			m_EagleViewCameraImageSettings.Stabilization.AveragingSimilarityThreshold = threshold;
		}

		/// <summary>
		/// Scales the full reference bitmap into the picture box's client rectangle.
		/// </summary>
		private void pictureBox_TCReferenceImage_Paint( object sender, PaintEventArgs e )
		{
			e.Graphics.DrawImage( traversingCameraReferenceBitmap, pictureBox_TCReferenceImage.ClientRectangle, 0, 0,
				traverseSettings.TraversingCameraImageWidth, traverseSettings.TraversingCameraImageHeight, GraphicsUnit.Pixel );
		}

		/// <summary>
		/// Stores the new hardware-signal choice and sends the special modes to the controller.
		/// </summary>
		private void nqCheckBox_TraversingCameraUseHardwareSignal_CheckedChanged( object sender, EventArgs e )
		{
			m_EagleViewCameraImageSettings.Stabilization.UseHardwareSignal = this.nqCheckBox_TraversingCameraUseHardwareSignal.Checked;
			MyVision.Controller.SendSpecialModes();
		}

		/// <summary>
		/// Looked up on every access, so it reflects the registry's current entry. The 'as' cast
		/// yields null for a mismatched type.
		/// </summary>
		private static IInspectionService InspectionService
		{
			get
			{
				return ServiceExtensions.Services[ ServiceType.Inspection ] as IInspectionService;
			}
		}

		private static IStorageService StorageService
		{
			get
			{
				return ServiceExtensions.Services[ ServiceType.Storage ] as IStorageService;
			}
		}

		private static IJobService JobService
		{
			get
			{
				return ServiceExtensions.Services[ ServiceType.Job ] as IJobService;
			}
		}

		/// <summary>
		///     Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager( typeof( TraversingCameraControlWindow ) );
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 =
				new System.Windows.Forms.DataGridViewCellStyle();
			this.panel_WindowLocationSelection = new System.Windows.Forms.Panel();
			this.panel_WindowLocation = new System.Windows.Forms.Panel();
			this.pictureBox_Monitor = new System.Windows.Forms.PictureBox();
			this.button_ShowWindow = new System.Windows.Forms.Button();
			this.button_Close = new System.Windows.Forms.Button();
			this.button_WindowZoomOut = new System.Windows.Forms.Button();
			this.button_WindowZoomIn = new System.Windows.Forms.Button();
			this.label_DistanceBetweenTraversingCameraImages_mm = new System.Windows.Forms.Label();
			this.label_LengthOffset_mm = new System.Windows.Forms.Label();
			this.button_DecrementLengthOffset_mm = new System.Windows.Forms.Button();
			this.button_IncrementLengthOffset_mm = new System.Windows.Forms.Button();
			this.button_TraversingCameraImageStabilizationEnabled = new System.Windows.Forms.Button();
			this.label_ImageStabilization = new System.Windows.Forms.Label();
			this.button_SaveTCimage = new System.Windows.Forms.Button();
			this.label_CameraPosition = new System.Windows.Forms.Label();
			this.label_InputCameraPosition_mm = new System.Windows.Forms.Label();
			this.butReferenceSequence = new System.Windows.Forms.Button();
			this.panelUserMode = new System.Windows.Forms.Panel();
			this.nqCheckBox_TraversingCameraUseHardwareSignal = new TubeControls.nqCheckBox();
			this.buttonSwitchToCalibration = new System.Windows.Forms.Button();
			this.panelTrackingSteps = new System.Windows.Forms.Panel();
			this.nqComboBox_Cylinder = new TubeControls.nqComboBox();
			this.buttonAdjustTraverseImage = new System.Windows.Forms.Button();
			this.buttonCalibratePosition = new System.Windows.Forms.Button();
			this.panelCalibration = new System.Windows.Forms.Panel();
			this.panelTraverseCorrection = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonTraverseCorrectionLRight = new System.Windows.Forms.Button();
			this.buttonTraverseCorrectionLeft = new System.Windows.Forms.Button();
			this.nqNumericTextBoxTraverseCorrection = new TubeControls.nqNumericTextBox();
			this.labelTraverseCorrection = new System.Windows.Forms.Label();
			this.panelSupportOffsetXY = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonSupportXDown = new System.Windows.Forms.Button();
			this.buttonSupportXUp = new System.Windows.Forms.Button();
			this.buttonSupportYDown = new System.Windows.Forms.Button();
			this.buttonSupportYUp = new System.Windows.Forms.Button();
			this.buttonSwitchToUserMode = new System.Windows.Forms.Button();
			this.dataGridViewPositionCalibration = new System.Windows.Forms.DataGridView();
			this.buttonDeleteCalibrationPosition = new System.Windows.Forms.Button();
			this.buttonAddCalibrationPosition = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.cameraCalibrationPositionBindingSource =
				new System.Windows.Forms.BindingSource( this.components );
			this.progressBarSequenceUpdate = new System.Windows.Forms.ProgressBar();
			this.timerUpdateControls = new System.Windows.Forms.Timer( this.components );
			this.panel_Control = new System.Windows.Forms.Panel();
			this.panel_Debug = new System.Windows.Forms.Panel();
			this.pictureBox_TCReferenceImage = new System.Windows.Forms.PictureBox();
			this.label_AveragingSimilarityThreshold = new System.Windows.Forms.Label();
			this.textBox_AveragingSimilarityThreshold = new System.Windows.Forms.TextBox();
			this.label_StepperPos = new System.Windows.Forms.Label();
			this.button_CurrentStepperPos = new System.Windows.Forms.Button();
			this.panel_CameraPosition = new System.Windows.Forms.Panel();
			this.panel_MonitorControl = new System.Windows.Forms.Panel();
			this.labelDebugCylinderTime = new System.Windows.Forms.Label();
            this.label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset = new System.Windows.Forms.Label();
			this.traversingCameraControlElementHost1 = new ImageUI.WpfControls.TraversingCameraControlElementHost();
			this.tubeScanVersionStructBindingSource = new System.Windows.Forms.BindingSource( this.components );
			this.panel_WindowLocationSelection.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.pictureBox_Monitor ) ).BeginInit();
			this.panelUserMode.SuspendLayout();
			this.panelTrackingSteps.SuspendLayout();
			this.panelCalibration.SuspendLayout();
			this.panelTraverseCorrection.SuspendLayout();
			this.panelSupportOffsetXY.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.dataGridViewPositionCalibration ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.cameraCalibrationPositionBindingSource ) ).BeginInit();
			this.panel_Control.SuspendLayout();
			this.panel_Debug.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.pictureBox_TCReferenceImage ) ).BeginInit();
			this.panel_CameraPosition.SuspendLayout();
			this.panel_MonitorControl.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.tubeScanVersionStructBindingSource ) ).BeginInit();
			this.SuspendLayout();
			// 
			// panel_WindowLocationSelection
			// 
			resources.ApplyResources( this.panel_WindowLocationSelection, "panel_WindowLocationSelection" );
			this.panel_WindowLocationSelection.BackColor = System.Drawing.Color.White;
			this.panel_WindowLocationSelection.Controls.Add( this.panel_WindowLocation );
			this.panel_WindowLocationSelection.Name = "panel_WindowLocationSelection";
			// 
			// panel_WindowLocation
			// 
			resources.ApplyResources( this.panel_WindowLocation, "panel_WindowLocation" );
			this.panel_WindowLocation.BackColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 172 ) ) ) ),
				( (int) ( ( (byte) ( 177 ) ) ) ), ( (int) ( ( (byte) ( 181 ) ) ) ) );
			this.panel_WindowLocation.Name = "panel_WindowLocation";
			this.panel_WindowLocation.Paint +=
				new System.Windows.Forms.PaintEventHandler( this.panel_WindowLocation_Paint );
			this.panel_WindowLocation.MouseDown +=
				new System.Windows.Forms.MouseEventHandler( this.panel_WindowLocation_MouseDown );
			this.panel_WindowLocation.MouseMove +=
				new System.Windows.Forms.MouseEventHandler( this.panel_WindowLocation_MouseMove );
			this.panel_WindowLocation.MouseUp +=
				new System.Windows.Forms.MouseEventHandler( this.panel_WindowLocation_MouseUp );
			// 
			// pictureBox_Monitor
			// 
			resources.ApplyResources( this.pictureBox_Monitor, "pictureBox_Monitor" );
			this.pictureBox_Monitor.Image = global::TubeScan.Properties.Resources.panelMonitor;
			this.pictureBox_Monitor.Name = "pictureBox_Monitor";
			this.pictureBox_Monitor.TabStop = false;
			// 
			// button_ShowWindow
			// 
			resources.ApplyResources( this.button_ShowWindow, "button_ShowWindow" );
			this.button_ShowWindow.BackColor = System.Drawing.Color.Transparent;
			this.button_ShowWindow.FlatAppearance.BorderSize = 0;
			this.button_ShowWindow.Image = global::TubeScan.Properties.Resources.butShowVideo;
			this.button_ShowWindow.Name = "button_ShowWindow";
			this.button_ShowWindow.UseVisualStyleBackColor = false;
			this.button_ShowWindow.Click += new System.EventHandler( this.button_ShowWindow_Click );
			// 
			// button_Close
			// 
			resources.ApplyResources( this.button_Close, "button_Close" );
			this.button_Close.BackColor = System.Drawing.Color.Transparent;
			this.button_Close.FlatAppearance.BorderSize = 0;
			this.button_Close.Image = global::TubeScan.Properties.Resources.button_ok;
			this.button_Close.Name = "button_Close";
			this.button_Close.UseVisualStyleBackColor = false;
			this.button_Close.Click += new System.EventHandler( this.button_Close_Click );
			// 
			// button_WindowZoomOut
			// 
			resources.ApplyResources( this.button_WindowZoomOut, "button_WindowZoomOut" );
			this.button_WindowZoomOut.BackColor = System.Drawing.Color.Transparent;
			this.button_WindowZoomOut.FlatAppearance.BorderSize = 0;
			this.button_WindowZoomOut.Image = global::TubeScan.Properties.Resources.butZoomOutSmall;
			this.button_WindowZoomOut.Name = "button_WindowZoomOut";
			this.button_WindowZoomOut.UseVisualStyleBackColor = false;
			this.button_WindowZoomOut.Click += new System.EventHandler( this.button_WindowZoomOut_Click );
			// 
			// button_WindowZoomIn
			// 
			resources.ApplyResources( this.button_WindowZoomIn, "button_WindowZoomIn" );
			this.button_WindowZoomIn.BackColor = System.Drawing.Color.Transparent;
			this.button_WindowZoomIn.FlatAppearance.BorderSize = 0;
			this.button_WindowZoomIn.Image = global::TubeScan.Properties.Resources.butZoomInSmall;
			this.button_WindowZoomIn.Name = "button_WindowZoomIn";
			this.button_WindowZoomIn.UseVisualStyleBackColor = false;
			this.button_WindowZoomIn.Click += new System.EventHandler( this.button_WindowZoomIn_Click );
			// 
			// label_DistanceBetweenTraversingCameraImages_mm
			// 
			resources.ApplyResources( this.label_DistanceBetweenTraversingCameraImages_mm,
				"label_DistanceBetweenTraversingCameraImages_mm" );
			this.label_DistanceBetweenTraversingCameraImages_mm.BackColor = System.Drawing.Color.Transparent;
			this.label_DistanceBetweenTraversingCameraImages_mm.ForeColor = System.Drawing.Color.FromArgb(
				( (int) ( ( (byte) ( 36 ) ) ) ),
				( (int) ( ( (byte) ( 109 ) ) ) ), ( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label_DistanceBetweenTraversingCameraImages_mm.Name = "label_DistanceBetweenTraversingCameraImages_mm";
			// 
			// label_LengthOffset_mm
			// 
			resources.ApplyResources( this.label_LengthOffset_mm, "label_LengthOffset_mm" );
			this.label_LengthOffset_mm.BackColor = System.Drawing.Color.Transparent;
			this.label_LengthOffset_mm.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 90 ) ) ) ), ( (int) ( ( (byte) ( 90 ) ) ) ),
					( (int) ( ( (byte) ( 90 ) ) ) ) );
			this.label_LengthOffset_mm.Name = "label_LengthOffset_mm";
			this.label_LengthOffset_mm.Click += new System.EventHandler( this.label_LengthOffset_mm_Click );
			// 
			// button_DecrementLengthOffset_mm
			// 
			resources.ApplyResources( this.button_DecrementLengthOffset_mm, "button_DecrementLengthOffset_mm" );
			this.button_DecrementLengthOffset_mm.BackColor = System.Drawing.Color.Transparent;
			this.button_DecrementLengthOffset_mm.FlatAppearance.BorderSize = 0;
			this.button_DecrementLengthOffset_mm.Image = global::TubeScan.Properties.Resources.butDownSlow;
			this.button_DecrementLengthOffset_mm.Name = "button_DecrementLengthOffset_mm";
			this.button_DecrementLengthOffset_mm.UseVisualStyleBackColor = false;
			this.button_DecrementLengthOffset_mm.Click +=
				new System.EventHandler( this.button_DecrementLengthOffset_mm_Click );
			// 
			// button_IncrementLengthOffset_mm
			// 
			resources.ApplyResources( this.button_IncrementLengthOffset_mm, "button_IncrementLengthOffset_mm" );
			this.button_IncrementLengthOffset_mm.BackColor = System.Drawing.Color.Transparent;
			this.button_IncrementLengthOffset_mm.FlatAppearance.BorderSize = 0;
			this.button_IncrementLengthOffset_mm.Image = global::TubeScan.Properties.Resources.butUpSlow;
			this.button_IncrementLengthOffset_mm.Name = "button_IncrementLengthOffset_mm";
			this.button_IncrementLengthOffset_mm.UseVisualStyleBackColor = false;
			this.button_IncrementLengthOffset_mm.Click +=
				new System.EventHandler( this.button_IncrementLengthOffset_mm_Click );
			// 
			// button_TraversingCameraImageStabilizationEnabled
			// 
			resources.ApplyResources( this.button_TraversingCameraImageStabilizationEnabled,
				"button_TraversingCameraImageStabilizationEnabled" );
			this.button_TraversingCameraImageStabilizationEnabled.BackColor = System.Drawing.Color.Transparent;
			this.button_TraversingCameraImageStabilizationEnabled.FlatAppearance.BorderSize = 0;
			this.button_TraversingCameraImageStabilizationEnabled.Image = global::TubeScan.Properties.Resources.butTrackingOn;
			this.button_TraversingCameraImageStabilizationEnabled.Name =
				"button_TraversingCameraImageStabilizationEnabled";
			this.button_TraversingCameraImageStabilizationEnabled.UseVisualStyleBackColor = false;
			this.button_TraversingCameraImageStabilizationEnabled.Click +=
				new System.EventHandler( this.button_TraversingCameraImageStabilizationEnabled_Click );
			// 
			// label_ImageStabilization
			// 
			resources.ApplyResources( this.label_ImageStabilization, "label_ImageStabilization" );
			this.label_ImageStabilization.BackColor = System.Drawing.Color.Transparent;
			this.label_ImageStabilization.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ), ( (int) ( ( (byte) ( 109 ) ) ) ),
					( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label_ImageStabilization.Name = "label_ImageStabilization";
			// 
			// button_SaveTCimage
			// 
			resources.ApplyResources( this.button_SaveTCimage, "button_SaveTCimage" );
			this.button_SaveTCimage.BackColor = System.Drawing.SystemColors.Control;
			this.button_SaveTCimage.FlatAppearance.BorderSize = 0;
			this.button_SaveTCimage.Name = "button_SaveTCimage";
			this.button_SaveTCimage.UseVisualStyleBackColor = false;
			this.button_SaveTCimage.Click += new System.EventHandler( this.button_SaveTCimage_Click );
			// 
			// label_CameraPosition
			// 
			resources.ApplyResources( this.label_CameraPosition, "label_CameraPosition" );
			this.label_CameraPosition.BackColor = System.Drawing.Color.Transparent;
			this.label_CameraPosition.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ), ( (int) ( ( (byte) ( 109 ) ) ) ),
					( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label_CameraPosition.Name = "label_CameraPosition";
			// 
			// label_InputCameraPosition_mm
			// 
			resources.ApplyResources( this.label_InputCameraPosition_mm, "label_InputCameraPosition_mm" );
			this.label_InputCameraPosition_mm.BackColor = System.Drawing.Color.Transparent;
			this.label_InputCameraPosition_mm.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 90 ) ) ) ), ( (int) ( ( (byte) ( 90 ) ) ) ),
					( (int) ( ( (byte) ( 90 ) ) ) ) );
			this.label_InputCameraPosition_mm.Name = "label_InputCameraPosition_mm";
			this.label_InputCameraPosition_mm.Click += new System.EventHandler( this.label_InputCameraPosition_mm_Click );
			// 
			// butReferenceSequence
			// 
			resources.ApplyResources( this.butReferenceSequence, "butReferenceSequence" );
			this.butReferenceSequence.BackColor = System.Drawing.Color.Transparent;
			this.butReferenceSequence.FlatAppearance.BorderSize = 0;
			this.butReferenceSequence.Image = global::TubeScan.Properties.Resources.butReference;
			this.butReferenceSequence.Name = "butReferenceSequence";
			this.butReferenceSequence.UseVisualStyleBackColor = false;
			this.butReferenceSequence.Click += new System.EventHandler( this.butReferenceSequence_Click );
			// 
			// panelUserMode
			// 
			resources.ApplyResources( this.panelUserMode, "panelUserMode" );
			this.panelUserMode.Controls.Add( this.nqCheckBox_TraversingCameraUseHardwareSignal );
			this.panelUserMode.Controls.Add( this.buttonSwitchToCalibration );
			this.panelUserMode.Controls.Add( this.panelTrackingSteps );
			this.panelUserMode.Controls.Add( this.button_TraversingCameraImageStabilizationEnabled );
			this.panelUserMode.Controls.Add( this.nqComboBox_Cylinder );
			this.panelUserMode.Controls.Add( this.label_DistanceBetweenTraversingCameraImages_mm );
			this.panelUserMode.Controls.Add( this.button_ShowWindow );
			this.panelUserMode.Name = "panelUserMode";
			// 
			// nqCheckBox_TraversingCameraUseHardwareSignal
			// 
			resources.ApplyResources( this.nqCheckBox_TraversingCameraUseHardwareSignal,
				"nqCheckBox_TraversingCameraUseHardwareSignal" );
			this.nqCheckBox_TraversingCameraUseHardwareSignal.BackColor = System.Drawing.Color.White;
			this.nqCheckBox_TraversingCameraUseHardwareSignal.Cursor = System.Windows.Forms.Cursors.Hand;
			this.nqCheckBox_TraversingCameraUseHardwareSignal.ForeColor = System.Drawing.Color.FromArgb(
				( (int) ( ( (byte) ( 36 ) ) ) ),
				( (int) ( ( (byte) ( 109 ) ) ) ), ( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.nqCheckBox_TraversingCameraUseHardwareSignal.Name = "nqCheckBox_TraversingCameraUseHardwareSignal";
			this.nqCheckBox_TraversingCameraUseHardwareSignal.TabStop = false;
			this.nqCheckBox_TraversingCameraUseHardwareSignal.UseVisualStyleBackColor = false;
			this.nqCheckBox_TraversingCameraUseHardwareSignal.CheckedChanged +=
				new System.EventHandler( this.nqCheckBox_TraversingCameraUseHardwareSignal_CheckedChanged );
			// 
			// buttonSwitchToCalibration
			// 
			resources.ApplyResources( this.buttonSwitchToCalibration, "buttonSwitchToCalibration" );
			this.buttonSwitchToCalibration.BackColor = System.Drawing.Color.Transparent;
			this.buttonSwitchToCalibration.FlatAppearance.BorderSize = 0;
			this.buttonSwitchToCalibration.Image = global::TubeScan.Properties.Resources.butCalibImages;
			this.buttonSwitchToCalibration.Name = "buttonSwitchToCalibration";
			this.buttonSwitchToCalibration.UseVisualStyleBackColor = false;
			this.buttonSwitchToCalibration.Click += new System.EventHandler( this.buttonSwitchToCalibration_Click );
			// 
			// panelTrackingSteps
			// 
			resources.ApplyResources( this.panelTrackingSteps, "panelTrackingSteps" );
			this.panelTrackingSteps.Controls.Add( this.label_ImageStabilization );
			this.panelTrackingSteps.Controls.Add( this.label_LengthOffset_mm );
			this.panelTrackingSteps.Controls.Add( this.button_DecrementLengthOffset_mm );
			this.panelTrackingSteps.Controls.Add( this.button_IncrementLengthOffset_mm );
			this.panelTrackingSteps.Name = "panelTrackingSteps";
			// 
			// nqComboBox_Cylinder
			// 
			resources.ApplyResources( this.nqComboBox_Cylinder, "nqComboBox_Cylinder" );
			this.nqComboBox_Cylinder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.nqComboBox_Cylinder.FormattingEnabled = true;
			this.nqComboBox_Cylinder.LimitDropDownWidthToParentWindowWidth = true;
			this.nqComboBox_Cylinder.Name = "nqComboBox_Cylinder";
			this.nqComboBox_Cylinder.SelectedIndexChanged +=
				new System.EventHandler( this.nqComboBox_Cylinder_SelectedIndexChanged );
			// 
			// buttonAdjustTraverseImage
			// 
			resources.ApplyResources( this.buttonAdjustTraverseImage, "buttonAdjustTraverseImage" );
			this.buttonAdjustTraverseImage.BackColor = System.Drawing.Color.Transparent;
			this.buttonAdjustTraverseImage.FlatAppearance.BorderSize = 0;
			this.buttonAdjustTraverseImage.Image = global::TubeScan.Properties.Resources.butZoom;
			this.buttonAdjustTraverseImage.Name = "buttonAdjustTraverseImage";
			this.buttonAdjustTraverseImage.UseVisualStyleBackColor = false;
			this.buttonAdjustTraverseImage.Click += new System.EventHandler( this.buttonAdjustTraverseImage_Click );
			// 
			// buttonCalibratePosition
			// 
			resources.ApplyResources( this.buttonCalibratePosition, "buttonCalibratePosition" );
			this.buttonCalibratePosition.BackColor = System.Drawing.Color.Transparent;
			this.buttonCalibratePosition.FlatAppearance.BorderSize = 0;
			this.buttonCalibratePosition.Image = global::TubeScan.Properties.Resources.butEVCalibOff;
			this.buttonCalibratePosition.Name = "buttonCalibratePosition";
			this.buttonCalibratePosition.UseVisualStyleBackColor = false;
			this.buttonCalibratePosition.Click += new System.EventHandler( this.buttonCalibratePosition_Click );
			// 
			// panelCalibration
			// 
			resources.ApplyResources( this.panelCalibration, "panelCalibration" );
			this.panelCalibration.Controls.Add( this.panelTraverseCorrection );
			this.panelCalibration.Controls.Add( this.panelSupportOffsetXY );
			this.panelCalibration.Controls.Add( this.buttonSwitchToUserMode );
			this.panelCalibration.Controls.Add( this.dataGridViewPositionCalibration );
			this.panelCalibration.Controls.Add( this.buttonDeleteCalibrationPosition );
			this.panelCalibration.Controls.Add( this.buttonAddCalibrationPosition );
			this.panelCalibration.Controls.Add( this.label5 );
			this.panelCalibration.Controls.Add( this.buttonCalibratePosition );
			this.panelCalibration.Name = "panelCalibration";
			// 
			// panelTraverseCorrection
			// 
			resources.ApplyResources( this.panelTraverseCorrection, "panelTraverseCorrection" );
			this.panelTraverseCorrection.Controls.Add( this.label3 );
			this.panelTraverseCorrection.Controls.Add( this.buttonTraverseCorrectionLRight );
			this.panelTraverseCorrection.Controls.Add( this.buttonTraverseCorrectionLeft );
			this.panelTraverseCorrection.Controls.Add( this.nqNumericTextBoxTraverseCorrection );
			this.panelTraverseCorrection.Controls.Add( this.labelTraverseCorrection );
			this.panelTraverseCorrection.Name = "panelTraverseCorrection";
			// 
			// label3
			// 
			resources.ApplyResources( this.label3, "label3" );
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.ForeColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ),
				( (int) ( ( (byte) ( 109 ) ) ) ), ( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label3.Name = "label3";
			// 
			// buttonTraverseCorrectionLRight
			// 
			resources.ApplyResources( this.buttonTraverseCorrectionLRight, "buttonTraverseCorrectionLRight" );
			this.buttonTraverseCorrectionLRight.BackColor = System.Drawing.Color.Transparent;
			this.buttonTraverseCorrectionLRight.FlatAppearance.BorderSize = 0;
			this.buttonTraverseCorrectionLRight.Image = global::TubeScan.Properties.Resources.butRightSlow;
			this.buttonTraverseCorrectionLRight.Name = "buttonTraverseCorrectionLRight";
			this.buttonTraverseCorrectionLRight.UseVisualStyleBackColor = false;
			this.buttonTraverseCorrectionLRight.Click +=
				new System.EventHandler( this.buttonTraverseCorrectionLRight_Click );
			// 
			// buttonTraverseCorrectionLeft
			// 
			resources.ApplyResources( this.buttonTraverseCorrectionLeft, "buttonTraverseCorrectionLeft" );
			this.buttonTraverseCorrectionLeft.BackColor = System.Drawing.Color.Transparent;
			this.buttonTraverseCorrectionLeft.FlatAppearance.BorderSize = 0;
			this.buttonTraverseCorrectionLeft.Image = global::TubeScan.Properties.Resources.butLeftSlow;
			this.buttonTraverseCorrectionLeft.Name = "buttonTraverseCorrectionLeft";
			this.buttonTraverseCorrectionLeft.UseVisualStyleBackColor = false;
			this.buttonTraverseCorrectionLeft.Click += new System.EventHandler( this.buttonTraverseCorrectionLeft_Click );
			// 
			// nqNumericTextBoxTraverseCorrection
			// 
			resources.ApplyResources( this.nqNumericTextBoxTraverseCorrection, "nqNumericTextBoxTraverseCorrection" );
			this.nqNumericTextBoxTraverseCorrection.BackColor = System.Drawing.Color.White;
			this.nqNumericTextBoxTraverseCorrection.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.nqNumericTextBoxTraverseCorrection.Cursor = System.Windows.Forms.Cursors.Hand;
			this.nqNumericTextBoxTraverseCorrection.FloatingPointFormat = "0.0";
			this.nqNumericTextBoxTraverseCorrection.MaximumValue = "100";
			this.nqNumericTextBoxTraverseCorrection.MinimumValue = "-100";
			this.nqNumericTextBoxTraverseCorrection.Name = "nqNumericTextBoxTraverseCorrection";
			this.nqNumericTextBoxTraverseCorrection.ReadOnly = true;
			this.nqNumericTextBoxTraverseCorrection.ValueChanged +=
				new TubeControls.ValueEventHandler( this.nqNumericTextBoxTraverseCorrection_ValueChanged );
			// 
			// labelTraverseCorrection
			// 
			resources.ApplyResources( this.labelTraverseCorrection, "labelTraverseCorrection" );
			this.labelTraverseCorrection.BackColor = System.Drawing.Color.Transparent;
			this.labelTraverseCorrection.ForeColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ),
				( (int) ( ( (byte) ( 109 ) ) ) ), ( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.labelTraverseCorrection.Name = "labelTraverseCorrection";
			// 
			// panelSupportOffsetXY
			// 
			resources.ApplyResources( this.panelSupportOffsetXY, "panelSupportOffsetXY" );
			this.panelSupportOffsetXY.Controls.Add( this.label2 );
			this.panelSupportOffsetXY.Controls.Add( this.label1 );
			this.panelSupportOffsetXY.Controls.Add( this.buttonSupportXDown );
			this.panelSupportOffsetXY.Controls.Add( this.buttonSupportXUp );
			this.panelSupportOffsetXY.Controls.Add( this.buttonSupportYDown );
			this.panelSupportOffsetXY.Controls.Add( this.buttonSupportYUp );
			this.panelSupportOffsetXY.Name = "panelSupportOffsetXY";
			// 
			// label2
			// 
			resources.ApplyResources( this.label2, "label2" );
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ), ( (int) ( ( (byte) ( 109 ) ) ) ),
					( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources( this.label1, "label1" );
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ), ( (int) ( ( (byte) ( 109 ) ) ) ),
					( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label1.Name = "label1";
			// 
			// buttonSupportXDown
			// 
			resources.ApplyResources( this.buttonSupportXDown, "buttonSupportXDown" );
			this.buttonSupportXDown.BackColor = System.Drawing.Color.Transparent;
			this.buttonSupportXDown.FlatAppearance.BorderSize = 0;
			this.buttonSupportXDown.Image = global::TubeScan.Properties.Resources.butDownSlow;
			this.buttonSupportXDown.Name = "buttonSupportXDown";
			this.buttonSupportXDown.UseVisualStyleBackColor = false;
			this.buttonSupportXDown.Click += new System.EventHandler( this.buttonSupportXDown_Click );
			// 
			// buttonSupportXUp
			// 
			resources.ApplyResources( this.buttonSupportXUp, "buttonSupportXUp" );
			this.buttonSupportXUp.BackColor = System.Drawing.Color.Transparent;
			this.buttonSupportXUp.FlatAppearance.BorderSize = 0;
			this.buttonSupportXUp.Image = global::TubeScan.Properties.Resources.butUpSlow;
			this.buttonSupportXUp.Name = "buttonSupportXUp";
			this.buttonSupportXUp.UseVisualStyleBackColor = false;
			this.buttonSupportXUp.Click += new System.EventHandler( this.buttonSupportXUp_Click );
			// 
			// buttonSupportYDown
			// 
			resources.ApplyResources( this.buttonSupportYDown, "buttonSupportYDown" );
			this.buttonSupportYDown.BackColor = System.Drawing.Color.Transparent;
			this.buttonSupportYDown.FlatAppearance.BorderSize = 0;
			this.buttonSupportYDown.Image = global::TubeScan.Properties.Resources.butDownSlow;
			this.buttonSupportYDown.Name = "buttonSupportYDown";
			this.buttonSupportYDown.UseVisualStyleBackColor = false;
			this.buttonSupportYDown.Click += new System.EventHandler( this.buttonSupportYDown_Click );
			// 
			// buttonSupportYUp
			// 
			resources.ApplyResources( this.buttonSupportYUp, "buttonSupportYUp" );
			this.buttonSupportYUp.BackColor = System.Drawing.Color.Transparent;
			this.buttonSupportYUp.FlatAppearance.BorderSize = 0;
			this.buttonSupportYUp.Image = global::TubeScan.Properties.Resources.butUpSlow;
			this.buttonSupportYUp.Name = "buttonSupportYUp";
			this.buttonSupportYUp.UseVisualStyleBackColor = false;
			this.buttonSupportYUp.Click += new System.EventHandler( this.buttonSupportYUp_Click );
			// 
			// buttonSwitchToUserMode
			// 
			resources.ApplyResources( this.buttonSwitchToUserMode, "buttonSwitchToUserMode" );
			this.buttonSwitchToUserMode.BackColor = System.Drawing.Color.Transparent;
			this.buttonSwitchToUserMode.FlatAppearance.BorderSize = 0;
			this.buttonSwitchToUserMode.Image = global::TubeScan.Properties.Resources.butCalibImagesOK_PNG;
			this.buttonSwitchToUserMode.Name = "buttonSwitchToUserMode";
			this.buttonSwitchToUserMode.UseVisualStyleBackColor = false;
			this.buttonSwitchToUserMode.Click += new System.EventHandler( this.buttonSwitchToUserMode_Click );
			// 
			// dataGridViewPositionCalibration
			// 
			resources.ApplyResources( this.dataGridViewPositionCalibration, "dataGridViewPositionCalibration" );
			this.dataGridViewPositionCalibration.AllowUserToAddRows = false;
			this.dataGridViewPositionCalibration.AllowUserToDeleteRows = false;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F,
				System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ),
				( (int) ( ( (byte) ( 109 ) ) ) ), ( (int) ( ( (byte) ( 183 ) ) ) ) );
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewPositionCalibration.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.dataGridViewPositionCalibration.ColumnHeadersHeightSizeMode =
				System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewPositionCalibration.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.dataGridViewPositionCalibration.EnableHeadersVisualStyles = false;
			this.dataGridViewPositionCalibration.MultiSelect = false;
			this.dataGridViewPositionCalibration.Name = "dataGridViewPositionCalibration";
			this.dataGridViewPositionCalibration.ShowEditingIcon = false;
			this.dataGridViewPositionCalibration.SelectionChanged +=
				new System.EventHandler( this.dataGridViewPositionCalibration_SelectionChanged );
			// 
			// buttonDeleteCalibrationPosition
			// 
			resources.ApplyResources( this.buttonDeleteCalibrationPosition, "buttonDeleteCalibrationPosition" );
			this.buttonDeleteCalibrationPosition.BackColor = System.Drawing.Color.Transparent;
			this.buttonDeleteCalibrationPosition.BackgroundImage = global::TubeScan.Properties.Resources.butEmpty40x40;
			this.buttonDeleteCalibrationPosition.FlatAppearance.BorderSize = 0;
			this.buttonDeleteCalibrationPosition.Name = "buttonDeleteCalibrationPosition";
			this.buttonDeleteCalibrationPosition.UseVisualStyleBackColor = false;
			this.buttonDeleteCalibrationPosition.Click +=
				new System.EventHandler( this.buttonDeleteCalibrationPosition_Click );
			// 
			// buttonAddCalibrationPosition
			// 
			resources.ApplyResources( this.buttonAddCalibrationPosition, "buttonAddCalibrationPosition" );
			this.buttonAddCalibrationPosition.BackColor = System.Drawing.Color.Transparent;
			this.buttonAddCalibrationPosition.BackgroundImage = global::TubeScan.Properties.Resources.butEmpty40x40;
			this.buttonAddCalibrationPosition.FlatAppearance.BorderSize = 0;
			this.buttonAddCalibrationPosition.Name = "buttonAddCalibrationPosition";
			this.buttonAddCalibrationPosition.UseVisualStyleBackColor = false;
			this.buttonAddCalibrationPosition.Click += new System.EventHandler( this.buttonAddCalibrationPosition_Click );
			// 
			// label5
			// 
			resources.ApplyResources( this.label5, "label5" );
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.ForeColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 36 ) ) ) ),
				( (int) ( ( (byte) ( 109 ) ) ) ), ( (int) ( ( (byte) ( 183 ) ) ) ) );
			this.label5.Name = "label5";
			// 
			// progressBarSequenceUpdate
			// 
			resources.ApplyResources( this.progressBarSequenceUpdate, "progressBarSequenceUpdate" );
			this.progressBarSequenceUpdate.Name = "progressBarSequenceUpdate";
			// 
			// timerUpdateControls
			// 
			this.timerUpdateControls.Enabled = true;
			this.timerUpdateControls.Tick += new System.EventHandler( this.UpdateControls_Tick );
			// 
			// panel_Control
			// 
			resources.ApplyResources( this.panel_Control, "panel_Control" );
			this.panel_Control.Controls.Add( this.panel_Debug );
			this.panel_Control.Controls.Add( this.progressBarSequenceUpdate );
			this.panel_Control.Controls.Add( this.panel_CameraPosition );
			this.panel_Control.Controls.Add( this.panel_MonitorControl );
			this.panel_Control.Controls.Add( this.buttonAdjustTraverseImage );
			this.panel_Control.Controls.Add( this.butReferenceSequence );
			this.panel_Control.Controls.Add( this.button_Close );
			this.panel_Control.Name = "panel_Control";
			// 
			// panel_Debug
			// 
			resources.ApplyResources( this.panel_Debug, "panel_Debug" );
			this.panel_Debug.Controls.Add( this.pictureBox_TCReferenceImage );
			this.panel_Debug.Controls.Add( this.label_AveragingSimilarityThreshold );
			this.panel_Debug.Controls.Add( this.textBox_AveragingSimilarityThreshold );
			this.panel_Debug.Controls.Add( this.label_StepperPos );
			this.panel_Debug.Controls.Add( this.button_CurrentStepperPos );
			this.panel_Debug.Controls.Add( this.button_SaveTCimage );
			this.panel_Debug.Name = "panel_Debug";
			// 
			// pictureBox_TCReferenceImage
			// 
			resources.ApplyResources( this.pictureBox_TCReferenceImage, "pictureBox_TCReferenceImage" );
			this.pictureBox_TCReferenceImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox_TCReferenceImage.Name = "pictureBox_TCReferenceImage";
			this.pictureBox_TCReferenceImage.TabStop = false;
			this.pictureBox_TCReferenceImage.Paint +=
				new System.Windows.Forms.PaintEventHandler( this.pictureBox_TCReferenceImage_Paint );
			// 
			// label_AveragingSimilarityThreshold
			// 
			resources.ApplyResources( this.label_AveragingSimilarityThreshold, "label_AveragingSimilarityThreshold" );
			this.label_AveragingSimilarityThreshold.Name = "label_AveragingSimilarityThreshold";
			// 
			// textBox_AveragingSimilarityThreshold
			// 
			resources.ApplyResources( this.textBox_AveragingSimilarityThreshold, "textBox_AveragingSimilarityThreshold" );
			this.textBox_AveragingSimilarityThreshold.Name = "textBox_AveragingSimilarityThreshold";
			this.textBox_AveragingSimilarityThreshold.TextChanged +=
				new System.EventHandler( this.textBox_AveragingSimilarityThreshold_TextChanged );
			// 
			// label_StepperPos
			// 
			resources.ApplyResources( this.label_StepperPos, "label_StepperPos" );
			this.label_StepperPos.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label_StepperPos.Name = "label_StepperPos";
			// 
			// button_CurrentStepperPos
			// 
			resources.ApplyResources( this.button_CurrentStepperPos, "button_CurrentStepperPos" );
			this.button_CurrentStepperPos.Name = "button_CurrentStepperPos";
			this.button_CurrentStepperPos.UseVisualStyleBackColor = true;
			this.button_CurrentStepperPos.Click += new System.EventHandler( this.button_CurrentStepperPos_Click );
			// 
			// panel_CameraPosition
			// 
			resources.ApplyResources( this.panel_CameraPosition, "panel_CameraPosition" );
			this.panel_CameraPosition.Controls.Add( this.label_CameraPosition );
			this.panel_CameraPosition.Controls.Add( this.label_InputCameraPosition_mm );
			this.panel_CameraPosition.Controls.Add( this.button_WindowZoomOut );
			this.panel_CameraPosition.Controls.Add( this.button_WindowZoomIn );
			this.panel_CameraPosition.Name = "panel_CameraPosition";
			// 
			// panel_MonitorControl
			// 
			resources.ApplyResources( this.panel_MonitorControl, "panel_MonitorControl" );
			this.panel_MonitorControl.Controls.Add( this.labelDebugCylinderTime );
			this.panel_MonitorControl.Controls.Add( this.panel_WindowLocationSelection );
			this.panel_MonitorControl.Controls.Add( this.pictureBox_Monitor );
			this.panel_MonitorControl.Name = "panel_MonitorControl";
			// 
			// labelDebugCylinderTime
			// 
			resources.ApplyResources( this.labelDebugCylinderTime, "labelDebugCylinderTime" );
			this.labelDebugCylinderTime.Name = "labelDebugCylinderTime";
			// 
			// label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset
			// 
			resources.ApplyResources( this.label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset,
				"label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset" );
			this.label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.BackColor =
				System.Drawing.Color.Transparent;
			this.label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.ForeColor =
				System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 90 ) ) ) ), ( (int) ( ( (byte) ( 90 ) ) ) ),
					( (int) ( ( (byte) ( 90 ) ) ) ) );
			this.label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset.Name =
				"label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset";
			// 
			// traversingCameraControlElementHost1
			// 
			resources.ApplyResources( this.traversingCameraControlElementHost1, "traversingCameraControlElementHost1" );
			this.traversingCameraControlElementHost1.ControlResizeAction = null;
			this.traversingCameraControlElementHost1.CylinderImage = null;
			this.traversingCameraControlElementHost1.DebugOnUserInteractionInfoAction = null;
			this.traversingCameraControlElementHost1.DetailImage = null;
			this.traversingCameraControlElementHost1.DetailZoomAreaPanel = null;
			this.traversingCameraControlElementHost1.Name = "traversingCameraControlElementHost1";
			this.traversingCameraControlElementHost1.OnAoiZoomSettingsChanged = null;
			this.traversingCameraControlElementHost1.OnDetailHit = null;
			this.traversingCameraControlElementHost1.OnDetailViewPositionChangedAction = null;
			this.traversingCameraControlElementHost1.ProcessingAreaVisible = true;
			this.traversingCameraControlElementHost1.Settings = null;
			// 
			// tubeScanVersionStructBindingSource
			// 
			this.tubeScanVersionStructBindingSource.DataSource = typeof( TubeScanVersionStruct );
			// 
			// TraversingCameraControlWindow
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ControlBox = false;
			this.Controls.Add( this.panelUserMode );
			this.Controls.Add( this.panelCalibration );
			this.Controls.Add( this.traversingCameraControlElementHost1 );
			this.Controls.Add(
				this.label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset );
			this.Controls.Add( this.panel_Control );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "TraversingCameraControlWindow";
			this.FormClosing +=
				new System.Windows.Forms.FormClosingEventHandler( this.TraversingCameraControlWindow_FormClosing );
			this.Load += new System.EventHandler( this.TraversingCameraControlWindow_Load );
			this.Shown += new System.EventHandler( this.TraversingCameraControlWindow_Shown );
			this.VisibleChanged += new System.EventHandler( this.TraversingCameraControlWindowNew_VisibleChanged );
			this.panel_WindowLocationSelection.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize) ( this.pictureBox_Monitor ) ).EndInit();
			this.panelUserMode.ResumeLayout( false );
			this.panelUserMode.PerformLayout();
			this.panelTrackingSteps.ResumeLayout( false );
			this.panelTrackingSteps.PerformLayout();
			this.panelCalibration.ResumeLayout( false );
			this.panelCalibration.PerformLayout();
			this.panelTraverseCorrection.ResumeLayout( false );
			this.panelTraverseCorrection.PerformLayout();
			this.panelSupportOffsetXY.ResumeLayout( false );
			this.panelSupportOffsetXY.PerformLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.dataGridViewPositionCalibration ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.cameraCalibrationPositionBindingSource ) ).EndInit();
			this.panel_Control.ResumeLayout( false );
			this.panel_Debug.ResumeLayout( false );
			this.panel_Debug.PerformLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.pictureBox_TCReferenceImage ) ).EndInit();
			this.panel_CameraPosition.ResumeLayout( false );
			this.panel_CameraPosition.PerformLayout();
			this.panel_MonitorControl.ResumeLayout( false );
			this.panel_MonitorControl.PerformLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.tubeScanVersionStructBindingSource ) ).EndInit();
			this.ResumeLayout( false );
		}

		/// <summary>
		/// Owns the timer and binding sources that the designer creates with it. Dispose releases
		/// them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel_WindowLocationSelection;
		private System.Windows.Forms.Panel panel_WindowLocation;
		private System.Windows.Forms.Button button_WindowZoomIn;
		private System.Windows.Forms.Button button_WindowZoomOut;
		private System.Windows.Forms.Button button_Close;
		private System.Windows.Forms.Button button_ShowWindow;
		private System.Windows.Forms.PictureBox pictureBox_Monitor;
		private System.Windows.Forms.Label label_DistanceBetweenTraversingCameraImages_mm;
		/// <summary>
		/// Its last two items are always SINGLE_IMAGE and EDIT, in that order, and the handlers in
		/// this form rely on those positions.
		/// </summary>
		private TubeControls.nqComboBox nqComboBox_Cylinder;
		private System.Windows.Forms.Label label_LengthOffset_mm;
		private System.Windows.Forms.Button button_DecrementLengthOffset_mm;
		private System.Windows.Forms.Button button_IncrementLengthOffset_mm;
		private System.Windows.Forms.Button button_TraversingCameraImageStabilizationEnabled;
		private System.Windows.Forms.Label label_ImageStabilization;
		private System.Windows.Forms.Button button_SaveTCimage;
		private System.Windows.Forms.Label label_CameraPosition;
		private System.Windows.Forms.Label label_InputCameraPosition_mm;
		internal System.Windows.Forms.Button butReferenceSequence;
		private System.Windows.Forms.Panel panelUserMode;
		internal System.Windows.Forms.Button buttonAdjustTraverseImage;
		private System.Windows.Forms.Button buttonCalibratePosition;
		private System.Windows.Forms.Panel panelTrackingSteps;
		/// <summary>
		/// Its visibility is the calibration-mode flag read by PositionCalibrationModeEnabled.
		/// </summary>
		private System.Windows.Forms.Panel panelCalibration;
		private System.Windows.Forms.Button buttonDeleteCalibrationPosition;
		private System.Windows.Forms.Button buttonAddCalibrationPosition;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.BindingSource tubeScanVersionStructBindingSource;
		private System.Windows.Forms.DataGridView dataGridViewPositionCalibration;
		private System.Windows.Forms.BindingSource cameraCalibrationPositionBindingSource;
		private System.Windows.Forms.Button buttonSwitchToCalibration;
		private System.Windows.Forms.Button buttonSwitchToUserMode;
		private System.Windows.Forms.ProgressBar progressBarSequenceUpdate;
		private System.Windows.Forms.Timer timerUpdateControls;
		private System.Windows.Forms.Panel panel_Control;
		private System.Windows.Forms.Panel panel_MonitorControl;
		private System.Windows.Forms.Label label_NumberOfTraversingCameraReferenceImagesTakenSinceLastProgramReset;
		private System.Windows.Forms.Panel panel_CameraPosition;
		private ImageUI.WpfControls.TraversingCameraControlElementHost traversingCameraControlElementHost1;
		private System.Windows.Forms.Label label_StepperPos;
		private System.Windows.Forms.Button button_CurrentStepperPos;
		private System.Windows.Forms.Panel panel_Debug;
		private System.Windows.Forms.Label label_AveragingSimilarityThreshold;
		private System.Windows.Forms.TextBox textBox_AveragingSimilarityThreshold;
		private System.Windows.Forms.PictureBox pictureBox_TCReferenceImage;
		private System.Windows.Forms.Panel panelSupportOffsetXY;
		private System.Windows.Forms.Button buttonSupportXUp;
		private System.Windows.Forms.Button buttonSupportYDown;
		private System.Windows.Forms.Button buttonSupportYUp;
		private System.Windows.Forms.Button buttonSupportXDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelDebugCylinderTime;
		private TubeControls.nqCheckBox nqCheckBox_TraversingCameraUseHardwareSignal;
		private System.Windows.Forms.Label labelTraverseCorrection;
		/// <summary>
		/// Read-only, with MinimumValue −100 and MaximumValue 100.
		/// ValidStepperMotorCorrectionFactor parses these limits.
		/// </summary>
		private TubeControls.nqNumericTextBox nqNumericTextBoxTraverseCorrection;
		private System.Windows.Forms.Panel panelTraverseCorrection;
		private System.Windows.Forms.Button buttonTraverseCorrectionLRight;
		private System.Windows.Forms.Button buttonTraverseCorrectionLeft;
		private System.Windows.Forms.Label label3;
	}
}
