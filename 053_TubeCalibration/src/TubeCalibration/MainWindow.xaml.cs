/*
 * Runs a calibration window for tube inspection cameras. Camera frames arrive through the camera
 * thread's frame event in OnNewCameraImage, which places each camera's pixels side by side,
 * averages a set number of frames and marks saturated pixels. It then copies the finished image
 * into the shared display bitmap and sets m_imagePending under m_uiLock. A 100 ms dispatcher timer
 * (OnUITimerTick) shows that image, optionally runs PDF edge detection or saves a white balance
 * image, and refreshes labels and overlay lines. UI handlers change gain, stripe height, offsets,
 * strobe, trigger and I/O and push them to the camera thread object or the I/O controller. Two
 * camera paths are kept throughout, chosen by VisionInterfaceEnabled, and nothing in the timer
 * runs until Initialize has set m_isInitialized.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Configuration;
using AuxiliaryFunctions.Hardware;
using AuxiliaryFunctions.IO;
using JalbeNix.CameraLogic;
using NLog;
using Brilato.Core;
using Brilato.Core.Converter;
using Brilato.Core.GrayValueProfile;
using Brilato.Core.ImageProcessing;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using JalbeNix.CameraLogic.CameraControl;
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.V3;
using JalbeNix.PdfValidation.HorizontalDistortion;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Extensions;
using TubeCalibration.UI;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeForms;
using TubeHardware;
using CameraSettings = TubeHardware.IDSCameraSettings;
using TubeContracts.IO;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Resolution = System.Windows.Int32Rect;
using ImageUI.WpfControls;
using static TubeCalibration.nqCalibrationCode;
using nqCalibrationCode;

namespace TubeCalibration
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Millimetres per encoder pulse, as used by EncoderStripeHeight_EncoderPulses to turn the
        /// stripe height into pulses; also given as the converter's default argument when a system
        /// type resolution is read from the ini file.
        /// </summary>
        private const double encoderResolution = 0.1111;
        private const int defaultCameraBrightness = 50;
        /// <summary>
        /// Upper end of the master gain range: the brightness text box limits to it, the increase
        /// button is disabled at it, and the auto brightness search starts with it as its upper
        /// bound.
        /// </summary>
        private const int maxCameraBrightness = 100;
        /// <summary>
        /// Threshold handed to DetectAndWritePixelsSaturation when the saturation overlay is built
        /// in ComputeSaturationImage.
        /// </summary>
        private const byte maxUnsaturatedValue = 247;
        private const int dotDistance = 4;
        /// <summary>
        /// The four gradient constants below are passed unchanged to GetGradient by GetEdgeY to
        /// probe stripe edges for the distance markers.
        /// </summary>
        private const int gradientAndDistanceLineRadiusY = 8;
        private const int gradientAndDistanceLineLength = 17;
        private const int gradientAndDistanceLineRadiusX = 1;
        private const int gradientAndDistanceLineWidth = 3;
        private const int gradientAndDistanceLinesMinDistanceRadius = 36;
        private const int gradientAndDistanceLabelWidth = 72;
        private const int gradientLabelMarginBottom = 181;
        private const int inflectionPointAndDistanceLabelMarginBottom = 134;

        private const int GD_Settings_NumberOfTubeScanImageBuffersForTraversingCamera = 4;
        private const int GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera = 16;

        /// <summary>
        /// Maps each system type name shown in ComboBox_SystemType to its camera resolution;
        /// rebuilt by InitializeSystemTypeData and read on every system type selection.
        /// </summary>
        private readonly Dictionary<string, double> systemTypesAndResolutions;
        private uEyeCalibrationThreadClass cameraThreadClass;
        /// <summary>
        /// Mirror flags written back onto the vision device settings just before they are saved in
        /// SaveCurrentCameraSettings; the live device is then set to unmirrored again.
        /// </summary>
        private bool mirrorUpDownStartOfVisionCam;
        private bool mirrorLeftRightStartOfVisionCam;

        private static readonly AssemblyResolver assemblyResolver = new AssemblyResolver();
        private static readonly SolidColorBrush orangeBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 128, 0));
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// I/O controller resolved once when the window is constructed; it receives encoder
        /// direction, stripe height, software trigger and output pin changes.
        /// </summary>
        private TubeContracts.Hardware.IIOControlService m_IOController = ServiceExtensions.Services[ServiceType.IOControl] as TubeContracts.Hardware.IIOControlService;

        /// <summary>
        /// Layout singleton shared by the camera callback and the UI timer: buffer sizes, stripe
        /// mode, frame counters and the ImageSizeChanged / ClearAccumulatedCameraImages request
        /// flags all live here.
        /// </summary>
        private readonly CameraImageLayout m_imageLayout = CameraImageLayout.Instance;

        /// <summary>
        /// Millimetres per camera pixel; RealCameraStripeHeight_px divides the desired stripe
        /// height by it. Change it only through CameraResolution so the stripe lines get redrawn.
        /// </summary>
        private double m_cameraResolution = 0.3125;
        /// <summary>
        /// Starts true so the first initialized timer tick draws the stripe lines and borders.
        /// </summary>
        private bool m_globalStripeOffsetChanged = true;

        private double desiredStripeHeight_mm = 10.0;

        private readonly DispatcherTimer m_dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Per-camera gain values indexed by the zero-based CurrentDeviceID; the camera thread
        /// calls take CurrentDeviceID + 1 instead.
        /// </summary>
        private IGainSettings[] gainSettings;

        /// <summary>
        /// Per-channel accumulators allocated as [width, height] in HandleCameraImageSizeChanged
        /// and cleared together with sumImage.
        /// </summary>
        private uint[,] redSumImage;

        private uint[,] greenSumImage;

        private uint[,] blueSumImage;

        /// <summary>
        /// Running sum of frames for averaging, allocated as [height, width]; ImageAdd adds into it
        /// and ImageDivide turns it into AveragedCameraImage.
        /// </summary>
        private ulong[,] sumImage;

        private bool m_stripeHeightChanged;
        /// <summary>
        /// While set, every completed average moves the master gain one bisection step between the
        /// two bounds below until they are adjacent.
        /// </summary>
        private bool autoFindBrightness;
        private int saturationBrightnessLowerBound;
        private int saturationBrightnessUpperBound = 100;

        /// <summary>
        /// Settings XML paths per camera serial number; FillCameraSettingsComboBox uses only the
        /// first key, while LoadCameraSettings looks up every expected camera's serial.
        /// </summary>
        private readonly Dictionary<string, List<string>> ExistingVisionCameraSettingsFiles = new Dictionary<string, List<string>>();

        /// <summary>
        /// Request flag set by the save button and consumed by the next timer tick that finds a
        /// pending image; while set, the button is disabled and the display shows the image without
        /// saturation marks.
        /// </summary>
        private bool m_saveWhiteBalanceFile;
        /// <summary>
        /// Zero-based camera index. Combo entry 0 (all cameras) and entry 1 both map to 0.
        /// </summary>
        private int CurrentDeviceID;
        private SplitScreen m_splitScreen;
        private bool m_splitScreenRecreated;
        /// <summary>
        /// When set, OnNewCameraImage drops frames; it is raised while AOIs or the view mode are
        /// being rebuilt.
        /// </summary>
        private bool m_skipFrames;
        private Rect? currentSplitScreenPosition;
        /// <summary>
        /// True while OnNewCameraImage is running; ReInitialize pumps messages until it clears
        /// before stopping the cameras.
        /// </summary>
        private bool m_isProcessingNewImage;

        private int m_globalStripeOffset;

        private bool m_doProcessPDF;

        /// <summary>
        /// Set by ComputeSaturationImage after it has written a new frame into DisplayImage,
        /// cleared by the timer once it has shown it; both sides hold m_uiLock while touching it.
        /// </summary>
        private bool m_imagePending;
        private bool m_isInitialized;

        private readonly int GD_Settings_CameraSensorHeightOfStripeCameras;
        private int GD_Settings_StripeWidthPerCamera;
        /// <summary>
        /// Pixel distance between the two vertical borders for the chosen system type, or null when
        /// the type name holds no number.
        /// </summary>
        private int? distanceBetweenBordersInPixel;
        /// <summary>
        /// Re-entry guards for the gain and black level text boxes.
        /// </summary>
        private bool gainUpdating;
        private bool blackLevelUpdating;
        private bool m_saturationStopped;

        /// <summary>
        /// Guards the hand-over of DisplayImage between the camera callback and the timer. Both
        /// sides use TryEnter, so neither waits and a busy lock just skips that frame or tick. The
        /// size change path takes it with lock.
        /// </summary>
        private object m_uiLock = new object();

        /// <summary>
        /// Single-element arrays reused for every grayscale copy, so no arrays are allocated for
        /// these arguments per frame.
        /// </summary>
        private readonly long[] m_topLinesGray = new long[1];

        private readonly int[] m_zeroInt = new int[1];

        /// <summary>
        /// Per-camera stripe offsets handed to InitStripeAOIs.
        /// </summary>
        private readonly int[] StripeOffsets16 = new int[16];
        /// <summary>
        /// Taken from the I2C test dialog; combined with a held Left Shift key when the window
        /// closes.
        /// </summary>
        private bool m_KeepControllerAlive;
        /// <summary>
        /// Blur applied to the white balance image; SaveWhiteBalanceFile makes sure it has radius 3
        /// and is frozen before use.
        /// </summary>
        private BlurEffect blurEffect = new BlurEffect { KernelType = KernelType.Gaussian, Radius = 3.0, RenderingBias = RenderingBias.Quality };
        /// <summary>
        /// Random source for the simulated I2C handler.
        /// </summary>
        private readonly Random rnd = new Random((int)DateTime.Now.Ticks);

        private readonly Brilato.Core.StripeCameraSettings m_StripeCameraSettings = ServiceExtensions.Settings[SettingsType.StripeCamera] as Brilato.Core.StripeCameraSettings;

        private readonly HardwareSettings m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as HardwareSettings;

        private readonly IImageAcquisitionSettings m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

        private readonly IScanModeInspectionSetting m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

        private readonly TubeContracts.Hardware.ICameraSettings m_CameraSettings = ServiceExtensions.Settings[SettingsType.Camera] as TubeContracts.Hardware.ICameraSettings;

        private readonly IEagleViewCameraImage m_EagleViewSettings = ServiceExtensions.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;

        public MainWindow()
        {
            InitializeComponent();
            systemTypesAndResolutions = new Dictionary<string, double>();
            // Making this the application's main window with OnMainWindowClose means closing it
            // ends the application.
            Application.Current.MainWindow = this;
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            CameraService.SettingsDirectory = Directories.PathConfig;

            // Existing settings files are archived, tagged with the version found in them, before
            // anything can change them.
            SettingsArchiver.ArchiveBeforeSettingsUpdate(SettingsChecker.VersionFromSettingsFiles(Directories.PathConfig), null);

            groupDebug.Visibility = Visibility.Collapsed;
            // The timer is the only place the displayed image, labels and overlays are refreshed;
            // it ticks every 100 ms but does nothing until Initialize completes.
            m_dispatcherTimer.Tick += OnUITimerTick;
            m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100.0);
            m_dispatcherTimer.Start();
        }

        /// <summary>
        /// Timer tick on the UI thread. It shows a pending frame (or saves it as a white balance
        /// image), refreshes the frame counters, the centre pixel colour, the stripe lines and the
        /// distance markers, and applies any edge processing result and the saturation colour.
        /// </summary>
        private void OnUITimerTick(object sender, EventArgs e)
        {
            if (!m_isInitialized)
            {
                return;
            }

            // A resized display buffer needs a split screen with a matching layout, so it is
            // rebuilt with force; ShowImage then skips the alternating mode once.
            if (m_imageLayout.ImageSizeChanged)
            {
                CreateSplitScreen(true);
                m_splitScreenRecreated = true;
            }

            // TryEnter keeps the UI thread from waiting on the camera callback; if the lock is
            // busy, m_imagePending stays set and the image is picked up on a later tick.
            if (m_imagePending && Monitor.TryEnter(m_uiLock))
            {
                // Saving a white balance image replaces showing the frame for this tick; the flag
                // is cleared inside SaveWhiteBalanceFile.
                if (m_saveWhiteBalanceFile)
                {
                    SaveWhiteBalanceFile();
                }
                else
                {
                    // With PDF enabled, edge detection runs on every shown frame; its result is
                    // stored in DisplayData and consumed further down in the same tick.
                    if (m_doProcessPDF)
                    {
                        var result = EdgeProcessing(out double resolution, out double[] offsets, out double absPos, out bool fromLeft,
                            out WpfImage calibrationBitmap);
                        DisplayData.EdgeProcessingResult = new EdgeProcessingResult(resolution, offsets, absPos, result);
                    }

                    ShowImage(m_imageLayout.DisplayImage);
                }

                m_imagePending = false;
                Monitor.Exit(m_uiLock);
            }

            // Shows accumulated count and frames in the current average, e.g. 12 and 3 give
            // "12-003".
            labelImageCount.Content = m_imageLayout.AccumulatedImageCounter + "-" + m_imageLayout.AverageImageCounter.ToString("000");

            // Update center pixel display
            Color color = DisplayData.CenterPixelColor;
            labelColorRed.Content = FormatColorValue(color.R);
            labelColorGreen.Content = FormatColorValue(color.G);
            labelColorBlue.Content = FormatColorValue(color.B);

            // Overlay lines are only redrawn when the image size, stripe height or global offset
            // changed, as every setter of these values raises the matching flag.
            if (DisplayData.CameraImageSizeChanged || m_stripeHeightChanged || m_globalStripeOffsetChanged)
            {
                labelLineCount.Content = $"{RealCameraStripeHeight_px} px";
                // Stripe centre line: e.g. a 480 px high buffer with global offset -5 gives y =
                // 235, with the stripe drawn half its height above and below.
                var imgCenterY = (m_imageLayout.DisplayBufferInfo.Height / 2) + m_globalStripeOffset;
                imageControl.SetHorizontalLineY(imgCenterY, RealCameraStripeHeightDiv2_px,
                    DisplayData.CameraImageSizeChanged || m_stripeHeightChanged);
                imageControl.SetVerticalBorders(distanceBetweenBordersInPixel);

                m_stripeHeightChanged = false;
                m_globalStripeOffsetChanged = false;
            }

            ConfigureComponents();
            DisplayData.CheckWhiteBalanceImage();

            foreach (DistancePosition p in imageControl.DistancePositions)
            {
                p.ShowDistance();
            }

            // Frame rate is read back only for firmware revisions below 3 and never while the user
            // is editing the box.
            if (VisionInterfaceEnabled && !textBoxFps.IsFocused && m_HardwareSettings.FirmwareRevision < 3)
            {
                textBoxFps.Text = JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance.GetFps(CurrentDeviceID).ToString("F2");
            }

            // The result is consumed once and nulled, so each detection draws its edge lines a
            // single time.
            if (DisplayData.EdgeProcessingResult != null)
            {
                EdgeProcessingResult result = DisplayData.EdgeProcessingResult;
                imageControl.SetEdgeLines(result.GetOffsets(), result.Dark);
                // A failed detection shows "unknown" and a cross line instead of a resolution.
                if (result.Success)
                {
                    labelResolution.Content = $"{result.Resolution:0.00000}";
                }
                else
                {
                    labelResolution.Content = "unknown";
                    imageControl.AddCrossLine();
                }

                DisplayData.EdgeProcessingResult = null;
            }

            // Saturation state from the last completed average colours the brightness area: none,
            // orange for almost saturated, red for saturated.
            switch (DisplayData.SaturationType)
            {
                case SaturationTypes.NotSaturated:
                    gridBrightness.Background = null;
                    break;
                case SaturationTypes.AlmostSaturated:
                    gridBrightness.Background = orangeBrush;
                    break;
                case SaturationTypes.Saturated:
                    gridBrightness.Background = Brushes.Red;
                    break;
            }
        }

        private void ExitAllCameras()
        {
            cameraThreadClass.StopCameraThread(out bool masterError, out bool cameraThreadsError, true);
        }

        /// <summary>
        /// Vision cameras take the shutter mode by display name; otherwise combo index 1 selects
        /// Expert and any other index Classic for the stripe cameras.
        /// </summary>
        private void ChangeStrobeMode(string displayName)
        {
            // Called from the combo selection handler, which can fire before any camera thread
            // exists.
            if (cameraThreadClass == null)
            {
                return;
            }

            if (VisionInterfaceEnabled)
            {
                cameraThreadClass.SetCurrentShutterMode(displayName);
            }
            else
            {
                cameraThreadClass.SetShutterModeForStripeCameras(StrobeModeIndex == 1 ? nqStrobeMode.Expert : nqStrobeMode.Classic);
            }
        }

        /// <summary>
        /// Boost is stored for the current camera and sent with its 1-based ID; accumulated frames
        /// are dropped so the next average holds no frames taken with the old setting.
        /// </summary>
        private void ChangeGainBoost(bool enable)
        {
            gainSettings[CurrentDeviceID].BoostEnabled = enable;
            cameraThreadClass.SetGainBoost(CurrentDeviceID + 1, enable);

            m_imageLayout.ClearAccumulatedCameraImages = true;
        }

        /// <summary>
        /// Sends the stored master gain of the current camera and restarts averaging; does nothing
        /// before gainSettings exists.
        /// </summary>
        private void ChangeHardwareGain()
        {
            if (gainSettings != null)
            {
                cameraThreadClass.SetMasterGain(CurrentDeviceID + 1, gainSettings[CurrentDeviceID].MasterGain);
                m_imageLayout.ClearAccumulatedCameraImages = true;
            }
        }

        /// <summary>
        /// Pushes flash duration, exposure, encoder direction and stripe height to the hardware.
        /// Called after any change to resolution, stripe height, flash duration or encoder
        /// direction, and during Initialize while the stripe cameras are paused.
        /// </summary>
        private void SendI2CCommands()
        {
            if (cameraThreadClass == null)
            {
                return;
            }

            int result = -1;

            // Entry 0 is "OFF" and gives a zero duration; other entries are microsecond values
            // turned into the nearest duration the timing calculator supports.
            TimeSpan flashDuration = ComboBox_FlashDuration.SelectedIndex == 0 ? new TimeSpan(0) : IOControlService.TimingsCalculator.GetNearestFlashDuration(int.Parse(ComboBox_FlashDuration.SelectedValue.ToString()));

            IOControlService.SetDuration(TimeRegister.FrontLight, false, flashDuration);

            if (VisionInterfaceEnabled)
            {
                // On the vision path every expected camera gets the flash duration as its exposure
                // time.
                for (int i = 0; i < m_HardwareSettings.ExpectedCameraCount; ++i)
                {
                    ((IWriteableCameraDeviceSettings)JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance.GetCamera(i).Settings).ExposureTime = flashDuration;
                }                
            }

            uEyeThreadClass.CheckUEyeReturnCode(result);
            // The controller takes the opposite of the "invert" checkbox as its direction value.
            m_IOController.SetEncoderDirection(!InvertEncoderDirection);
            // Stripe height in encoder pulses, derived from the even, capped pixel height (see
            // EncoderStripeHeight_EncoderPulses).
            m_IOController.SetStripeHeight(EncoderStripeHeight_EncoderPulses);
        }

        /// <summary>
        /// Recomputes enabled states from current state; it runs every timer tick and after several
        /// handlers, so it must stay cheap. It indexes gainSettings by CurrentDeviceID.
        /// </summary>
        private void ConfigureComponents()
        {
            buttonSaveWhiteBalanceFile.IsEnabled = !m_saveWhiteBalanceFile;

            IGainSettings gain = gainSettings[CurrentDeviceID];

            Button_AutoBrightness.IsEnabled = !autoFindBrightness;
            // Decrease and increase are disabled at 0 and at maxCameraBrightness, and both are
            // disabled while the automatic search runs.
            Button_DecreaseBrightness.IsEnabled = !autoFindBrightness && gain.MasterGain > 0;
            Button_IncreaseBrightness.IsEnabled = !autoFindBrightness && gain.MasterGain < maxCameraBrightness;

            if (VisionInterfaceEnabled)
            {
                var ic = StripeCameraControl.Instance.GetCamera(CurrentDeviceID);
                var settings = ic.Settings;
                ComboBox_StrobeMode.IsEnabled = settings.PropertyIsSupported("ShutterMode");

                textBoxGGain.IsEnabled = gain.PropertyIsSupported("GreenGain");
            }

            Checkbox_GainBoost.IsEnabled = gain.PropertyIsSupported("BoostEnabled");

            UpdateViewModeControls();
        }

        /// <summary>
        /// Reads "name;resolution" lines from the calibration ini file and stops at the first empty
        /// line. A repeated name makes Dictionary.Add throw, which Initialize reports before
        /// exiting.
        /// </summary>
        private void InitializeSystemTypeData()
        {
            var settingsPath = Path.Combine(Directories.PathConfig, Files.TubeCalibrationIniFileName);

            systemTypesAndResolutions.Clear();
            ComboBox_SystemType.Items.Clear();

            if (File.Exists(settingsPath))
            {
                string[] lines = File.ReadAllLines(settingsPath);
                // Parsing stops at the first empty line, so later lines are ignored.
                for (int i = 0; i < lines.Length && lines[i] != ""; i++)
                {
                    string[] parts = lines[i].Split(';');
                    string systemType = parts[0];
                    StringToDoubleConverter.Convert(parts[1], out double res, encoderResolution);

                    systemTypesAndResolutions.Add(systemType, res);
                    ComboBox_SystemType.Items.Add(systemType);
                }
            }

            // Without a file or usable lines, a single "Default" entry uses the current
            // CameraResolution.
            if (systemTypesAndResolutions.Count == 0)
            {
                systemTypesAndResolutions.Add("Default", CameraResolution);
                ComboBox_SystemType.Items.Add("Default");
            }

            // Selecting the first entry raises ComboBox_SystemType_SelectionChanged, which applies
            // its resolution when the name contains digits.
            ComboBox_SystemType.SelectedIndex = 0;
        }

        /// <summary>
        /// The first start loads system types and settings; later calls come from ReInitialize with
        /// isFirstStart false.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) => Initialize(true, GetCameraInitializationParams());

        /// <summary>
        /// Brings cameras up and configures the UI. The order matters: device selection and the
        /// camera thread come first, then the flash duration list on first start, then I2C settings
        /// while the stripe cameras are paused. m_isInitialized is set before ChangeDebayerMode
        /// because that method checks it. Any exception shows a message box and ends the process.
        /// </summary>
        private void Initialize(bool isFirstStart, CameraInitializationParams initParams)
        {
            try
            {
                m_isInitialized = false;
                if (isFirstStart)
                {
                    InitializeSystemTypeData();
                    // Settings are reloaded from the config directory before
                    // VisionInterfaceEnabled is read from them.
                    Core.ReInitFromDirectory(true, true);

                    VisionInterfaceEnabled = m_CameraSettings.VisionInterfaceEnabled;

                    if (VisionInterfaceEnabled)
                    {
                        Title += " (Vision)";
                    }
                }

                // The rest of the camera setup is skipped when no camera was initialized.
                if (InitializeCameras(initParams) > 0)
                {
                    // Selecting entry 0 raises ComboBox_DeviceID_SelectionChanged, which loads
                    // gain values and black level for camera 0.
                    ComboBox_DeviceID.SelectedIndex = 0;

                    StartCameraThreadClassObject(cameraThreadClass);

                    if (isFirstStart)
                    {
                        InitUIOnFirstStart();
                    }

                    // I2C settings are sent while the stripe cameras are paused and take effect
                    // when they restart.
                    cameraThreadClass.ChangeStripeCameraUndefinedStateSync(uEyeThreadState.PAUSED);
                    SendI2CCommands();
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
                    SetBlackLevelFromCamera();
                }

                FillShutterModeComboBox();
                UpdateViewModeControls();
                m_isInitialized = true;
                ChangeDebayerMode();
                cbHasMirror.IsChecked = m_HardwareSettings.HasMirror;

                UpdateSoftwareTrigger();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Initialization error", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// First-start UI setup: the per-channel gain boxes are hidden on the vision path and the
        /// flash duration list is built.
        /// </summary>
        private void InitUIOnFirstStart()
        {
            buttonSaveWhiteBalanceFile.Content = "Save WB Image";

            textBoxRGain.Visibility = VisionInterfaceEnabled ? Visibility.Hidden : Visibility.Visible;
            textBoxGGain.Visibility = VisionInterfaceEnabled ? Visibility.Hidden : Visibility.Visible;
            textBoxBGain.Visibility = VisionInterfaceEnabled ? Visibility.Hidden : Visibility.Visible;

            FillFlashDurationComboBox();
        }

        /// <summary>
        /// Fills the strobe combo either from the vision master's definitions or from the built-in
        /// GUI names, then selects the current mode. If no current mode name is found, the combo
        /// stays empty.
        /// </summary>
        private void FillShutterModeComboBox()
        {
            var shutterModes = VisionInterfaceEnabled ? cameraThreadClass.GetShutterModeDefinitionsFromVisionMaster() : nqStrobeMode.GUINames();

            // Without vision, the mode saved in the strobe illumination settings is used, or the
            // default when that is blank.
            string displayName = VisionInterfaceEnabled
                ? cameraThreadClass.GetCurrentShutterModeFromVisionMaster(CurrentDeviceID)
                : (string.IsNullOrWhiteSpace(StrobeIlluminationSettings.StrobeMode)
                    ? nqStrobeMode.Default
                    : (nqStrobeMode)StrobeIlluminationSettings.StrobeMode)
                .ToGuiString();

            ComboBox_StrobeMode.Items.Clear();

            if (string.IsNullOrEmpty(displayName))
            {
                return;
            }

            foreach (var shutterMode in shutterModes)
            {
                ComboBox_StrobeMode.Items.Add(shutterMode);
            }

            // Setting SelectedItem raises the selection handler, which sends this mode to the
            // cameras again.
            ComboBox_StrobeMode.SelectedItem = displayName;
        }

        /// <summary>
        /// Restarts the cameras with new parameters while the window is disabled. It pumps messages
        /// until a running frame callback finishes so the cameras are not stopped mid-frame.
        /// </summary>
        private void ReInitialize(CameraInitializationParams initParams)
        {
            IsEnabled = false;
            while (m_isProcessingNewImage)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            ExitAllCameras();

            Initialize(false, initParams);
            IsEnabled = true;
        }

        /// <summary>
        /// Lists every flash duration the register can express, in microseconds, from one increment
        /// up to the front light maximum, after an "OFF" entry.
        /// </summary>
        private void FillFlashDurationComboBox()
        {
            var cb = ComboBox_FlashDuration;
            cb.Items.Clear();
            cb.Items.Add("OFF");

            double incrementMicrosec = IOControlService.TimingsCalculator.FlashDurationIncrementInMicrons;
            double strobeMaxDurationMicrosec = ((nqIlluminationSetting)StrobeIlluminationSettings).FrontLightMaxDuration.TotalMilliseconds * 1000;

            //add all possible register values to hashset 
            HashSet<int> values = new HashSet<int>();
            double value = incrementMicrosec;

            while (value <= strobeMaxDurationMicrosec)
            {
                values.Add((int)Math.Round(value));
                value += incrementMicrosec;
            }

            //order existing register values by size and add them to the combobox
            foreach (int s in values.OrderBy(x => x))
            {
                cb.Items.Add(s.ToString());
            }

            // Index 4 is the fourth duration after "OFF", e.g. 40 for an increment of 10 µs.
            cb.SelectedIndex = 4;
        }

        public bool VisionInterfaceEnabled { get; private set; }

        /// <summary>
        /// Service and settings properties below look the object up in the registry on every
        /// access.
        /// </summary>
        private static IDeviceLoader CameraService => ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader;

        private static IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        /// <summary>
        /// Only the vision path can be grayscale; it is decided by the vision master camera.
        /// </summary>
        private bool IsGrayScale => VisionInterfaceEnabled && StripeCameraControl.Instance.Master.IsGrayScale;

        /// <summary>
        /// Every change marks the stripe height as changed so the timer redraws the stripe lines.
        /// </summary>
        double CameraResolution
        {
            get => m_cameraResolution;
            set
            {
                m_cameraResolution = value;
                m_stripeHeightChanged = true;
            }
        }

        private double DesiredCameraStripeHeight_mm
        {
            get => desiredStripeHeight_mm;
            set
            {
                desiredStripeHeight_mm = value;
                m_stripeHeightChanged = true;
            }
        }

        /// <summary>
        /// Desired height divided by resolution, rounded up, then the lowest bit cleared so the
        /// value is even, capped at 400; a zero resolution gives 0. Example: 10 mm / 0.35 = 28.57,
        /// ceiling 29, made even 28.
        /// </summary>
        private int RealCameraStripeHeight_px =>
            CameraResolution == 0d ? 0 : Math.Min((int)Math.Ceiling(DesiredCameraStripeHeight_mm / CameraResolution) >> 1 << 1, 400);

        private int RealCameraStripeHeightDiv2_px => RealCameraStripeHeight_px / 2;

        private double RealCameraStripeHeight_mm => RealCameraStripeHeight_px * CameraResolution;

        /// <summary>
        /// Example: 28 px × 0.35 mm = 9.8 mm, divided by 0.1111 gives 88.2, rounded to 88 pulses.
        /// </summary>
        private int EncoderStripeHeight_EncoderPulses => (int)Math.Round((RealCameraStripeHeight_mm) / encoderResolution);

        private int StrobeModeIndex => ComboBox_StrobeMode.SelectedIndex;

        private bool InvertEncoderDirection => Checkbox_InvertEncoderDirection?.IsChecked ?? false;

        /// <summary>
        /// The IDS checkbox is used for white balance file names without vision; the vision path
        /// uses BackingBarIsAngled, where any settings entry other than "NORMAL" counts as angled.
        /// </summary>
        private bool BackingBarIsAngledIDS => Checkbox_BackingBarIsAngled?.IsChecked ?? false;
        private bool BackingBarIsAngled => comboBoxCameraSettings.SelectedItem.ToString() != "NORMAL";

        private static Brilato.Core.InspectionConfig.EagleViewIlluminationSettings EagleViewIlluminationSettings => ServiceExtensions.Settings[SettingsType.EagleViewIllumination] as Brilato.Core.InspectionConfig.EagleViewIlluminationSettings;
        private static Brilato.Core.InspectionConfig.StrobeIlluminationSettings StrobeIlluminationSettings => ServiceExtensions.Settings[SettingsType.StrobeIllumination] as Brilato.Core.InspectionConfig.StrobeIlluminationSettings;

        private static TubeHardware.IDSCameraSettings IDSCameraSettings => ServiceExtensions.Settings[SettingsType.IDSCamera] as TubeHardware.IDSCameraSettings;

        private static IIOControlService IOControlService => ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;



        private System.Drawing.Size FromResolution(nqEye.Resolution resolution) => new System.Drawing.Size(resolution.X, resolution.Y);

        /// <summary>
        /// Files in the config directory whose path contains "_" plus the serial and whose
        /// extension is ".xml" in any letter case.
        /// </summary>
        private List<string> GetExistingCameraSettings(string serial)
        {
            return Directory.GetFiles(Directories.PathConfig)
                .Where(f => f.Contains("_" + serial) && Path.GetExtension(f).ToLower() == ".xml").ToList();
        }

        /// <summary>
        /// Builds the camera settings choices from the first camera serial only: a
        /// "_stripe_&lt;serial&gt;.xml" file gives NORMAL and
        /// "_stripe_&lt;serial&gt;_reflectivebright.xml" gives REFLECTIVE_BRIGHT, compared in lower
        /// case. Other files add nothing. The selection handler is detached during the refill so
        /// clearing and selecting index 0 does not load settings.
        /// </summary>
        private void FillCameraSettingsComboBox()
        {
            var firstSerial = ExistingVisionCameraSettingsFiles.Keys.FirstOrDefault();
            var hasComboBoxData = !string.IsNullOrEmpty(firstSerial);

            comboBoxCameraSettings.Visibility = hasComboBoxData ? Visibility.Visible : Visibility.Collapsed;

            if (!hasComboBoxData)
            {
                return;
            }

            comboBoxCameraSettings.SelectionChanged -= OnCameraSettingsSelectionChanged;
            comboBoxCameraSettings.Items.Clear();
            ExistingVisionCameraSettingsFiles[firstSerial].ForEach(x =>
            {
                var fileName = Path.GetFileName(x);
                if(fileName.ToLower().EndsWith("_stripe_" + firstSerial.ToLower() + ".xml"))
                    comboBoxCameraSettings.Items.Add("NORMAL");
                else if(fileName.ToLower().EndsWith("_stripe_" + firstSerial.ToLower() + "_reflectivebright.xml"))
                    comboBoxCameraSettings.Items.Add("REFLECTIVE_BRIGHT");
            });
            comboBoxCameraSettings.SelectedIndex = 0;
            
            comboBoxCameraSettings.SelectionChanged += OnCameraSettingsSelectionChanged;
        }

        private void UpdateCameraSize()
        {
            labelWidth.Content = m_imageLayout.DisplayBufferInfo.Width;
            labelHeight.Content = m_imageLayout.DisplayBufferInfo.Height;
        }

        /// <summary>
        /// Vision path: the device is stopped, its saved mirror flags are restored, it is saved,
        /// the live flags are set to false and it is restarted, so the file keeps the mirror values
        /// held in the two fields. Other path: each stripe camera's gains are written to its ini
        /// file.
        /// </summary>
        private void SaveCurrentCameraSettings()
        {
            if (VisionInterfaceEnabled)
            {
                IAcquisitionDevice device = StripeCameraControl.Instance.GetCamera(CurrentDeviceID);
                device.StopDevice();
                ((IWriteableCameraDeviceSettings)device.Settings).MirrorLeftRight = mirrorLeftRightStartOfVisionCam;
                ((IWriteableCameraDeviceSettings)device.Settings).MirrorUpDown = mirrorUpDownStartOfVisionCam;
                device.Settings.Save();
                ((IWriteableCameraDeviceSettings)device.Settings).MirrorLeftRight = false;
                ((IWriteableCameraDeviceSettings)device.Settings).MirrorUpDown = false;
                device.StartDevice();
            }
            else
            {
                // ReSharper disable once PossibleNullReferenceException
                int deviceCount = cameraThreadClass.StripeCameras.Length;

                // Each gainSettings entry is expected to be a GainSetting here, matched by index
                // to StripeCameras.
                for (int deviceId = 0; deviceId < deviceCount; deviceId++)
                {
                    nqEye camera = cameraThreadClass.StripeCameras[deviceId];
                    (gainSettings[deviceId] as GainSetting).Save(camera);
                }
            }
        }

        /// <summary>
        /// Ensures the shared main memory fits the requested layout. Stripe dimensions only trigger
        /// reallocation when they exceed the current capacity, while the traversing camera image
        /// length, width and height must match exactly.
        /// </summary>
        private void uEyeThread_ReinitMainMemory(int aRequiredWidth, int aRequiredHeight, int aNumberOfStripeCamerasExpected,
            int aStripeWidthPerCamera, int aCameraSensorHeightOfStripeCameras, int maxDistanceBetweenTraversingCameraImages_StripeCameraLines,
            int traversingCameraImagesLength)
        {
            int traversingCamWidth = m_EagleViewSettings.ImageWidth;
            int traversingCamHeight = m_EagleViewSettings.ImageHeight;

            var reinitMainMemory = Brilato.Core.tsMemory.Instance == null
                || Brilato.Core.tsMemory.Instance.CurrentWidth < aRequiredWidth
                || Brilato.Core.tsMemory.Instance.CurrentHeight < aRequiredHeight
                || Brilato.Core.tsMemory.Instance.CurrentNumberOfCameras < aNumberOfStripeCamerasExpected
                || Brilato.Core.tsMemory.Instance.CurrentStripeWidthPerCamera < aStripeWidthPerCamera
                || Brilato.Core.tsMemory.Instance.CurrentCameraSensorHeightOfStripeCameras < aCameraSensorHeightOfStripeCameras
                || Brilato.Core.tsMemory.Instance.CurrentMaxDistanceBetweenTraversingCameraImages_StripeCameraLines <
                maxDistanceBetweenTraversingCameraImages_StripeCameraLines
                || Brilato.Core.tsMemory.Instance.CurrentTraversingCameraImagesLength != traversingCameraImagesLength
                || Brilato.Core.tsMemory.Instance.CurrentTraversingCameraImageWidth != traversingCamWidth
                || Brilato.Core.tsMemory.Instance.CurrentTraversingCameraImageHeight != traversingCamHeight;

            // The old memory is released before the new block is created, so the two are never
            // held together.
            if (reinitMainMemory)
            {
                // Dispose of main memory before re-allocating it
                Termination.SafeDispose(ref Brilato.Core.tsMemory.Instance);
            }

            if (reinitMainMemory)
            {
                Brilato.Core.tsMemory.Instance = new Brilato.Core.tsMemory(aRequiredWidth, aRequiredHeight,
                    aNumberOfStripeCamerasExpected, aStripeWidthPerCamera, aCameraSensorHeightOfStripeCameras,
                    maxDistanceBetweenTraversingCameraImages_StripeCameraLines, traversingCameraImagesLength, traversingCamWidth,
                    traversingCamHeight);
            }
        }

        /// <summary>
        /// Wires the frame handler, registers the thread object with Vision and sends the initial
        /// controller settings before starting the camera thread. A null object throws
        /// ArgumentNullException.
        /// </summary>
        private void StartCameraThreadClassObject(uEyeCalibrationThreadClass aEyeThreadClassObject)
        {
            if (aEyeThreadClassObject != null)
            {
                log.Info(
                    "TubeScanMain.StartCameraThreadClassObject: Initializing controller board. (Sending initial I2C instructions.)");
                // From here on every camera frame reaches OnNewCameraImage.
                aEyeThreadClassObject.CameraFrameEvent += OnNewCameraImage;
                Brilato.Core.Vision.SetThreadClassObject(aEyeThreadClassObject);

                IOControlService.SetEncoderDirection(!InvertEncoderDirection);

                // The image distance is sent only when both the hardware settings and the thread
                // object expect a traversing camera, with the trigger offset reset to zero.
                if (m_HardwareSettings.TraversingCameraExpected && aEyeThreadClassObject.TraversingCameraExpected)
                {
                    aEyeThreadClassObject.Controller.SendDistanceBetweenImages_FullEncoderPulses(
                        m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_EncoderImpulses,
                        ResetTriggerOffsetControl.tocResetToZero);
                }

                log.Info("TubeScanMain.StartCameraThreadClassObject: Controller board initialized.");
                aEyeThreadClassObject.StartCameraThread();
            }
            else
            {
                throw (new ArgumentNullException("aEyeThreadClassObject", "aEyeThreadClassObject can't be null value"));
            }
        }

        /// <summary>
        /// Holding Left Shift while closing, or the flag from the I2C dialog, keeps the controller
        /// alive. Camera shutdown errors are logged and do not stop the window from closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Brilato.Core.tsProductionData.Instance.KeepControllerAlive =
                    Keyboard.IsKeyDown(Key.LeftShift) || m_KeepControllerAlive;
                ExitAllCameras();
            }
            catch (Exception ex)
            {
                log.Warn($"Camera error when closing calibration tool: {ex}");
            }
        }

        private string FormatColorValue(int value) => value.ToString("000");

        /// <summary>
        /// Reallocates everything sized by the display buffer. The WriteableBitmap is created
        /// through the dispatcher because WPF bitmaps belong to the thread that makes them. Old
        /// images are disposed before they are replaced, and ImageSizeChanged tells the timer to
        /// rebuild the split screen.
        /// </summary>
        private void HandleCameraImageSizeChanged(int width, int height)
        {
            Dispatcher.Invoke(() => m_imageLayout.DisplayImage = new WpfImage(new WriteableBitmap(width, height, (double)ScreenInformations.SystemDpiX, (double)ScreenInformations.SystemDpiY, PixelFormats.Bgr32, null))
            );

            m_imageLayout.AveragedCameraImage?.Dispose();
            m_imageLayout.AveragedCameraImageWithSaturationInformation?.Dispose();

            m_imageLayout.AveragedCameraImage = new Brilato.Core.ImageProcessing.Image(width, height, false, "AveragedCameraImage", false, true);
            m_imageLayout.AveragedCameraImageWithSaturationInformation = new Brilato.Core.ImageProcessing.Image(width, height, false, "AveragedCameraImageWithSaturationInformation", false, true);

            redSumImage = new uint[width, height];
            greenSumImage = new uint[width, height];
            blueSumImage = new uint[width, height];
            sumImage = new ulong[height, width];

            m_imageLayout.ImageSizeChanged = true;
        }

        /// <summary>
        /// Zeroes the sums and the frame count; called from the frame handler when
        /// ClearAccumulatedCameraImages is requested.
        /// </summary>
        private void ResetAccumulatedCameraImages()
        {
            Array.Clear(redSumImage, 0, redSumImage.Length);
            Array.Clear(greenSumImage, 0, greenSumImage.Length);
            Array.Clear(blueSumImage, 0, blueSumImage.Length);
            Array.Clear(sumImage, 0, sumImage.Length);
            m_imageLayout.AverageImageCounter = 0;
            m_imageLayout.ClearAccumulatedCameraImages = false;
        }

        /// <summary>
        /// Writes one camera's frame straight into AveragedCameraImage when no averaging is used,
        /// placing camera i at x = i × camera AOI width.
        /// </summary>
        private void WriteCameraPixelsToImage(IntPtr imagePointer, int cameraID)
        {
            var dispAoi = m_imageLayout.DisplayStripeBufferInfo.Aoi;
            // Stripe AOIs starting at or past the stripe rows are not written; e.g. 4 stripes of
            // 20 rows skip any Y of 80 or more.
            if (dispAoi.Y >= (m_imageLayout.NumberOfStripeModeStripesPerImage * dispAoi.Height))
            {
                return;
            }

            var camAoi = m_imageLayout.GetCameraImageAoi(cameraID);

            var displayRectGDI = dispAoi.ToGdiRectangle();
            displayRectGDI.X = cameraID * camAoi.Aoi.Width;
            displayRectGDI.Width = camAoi.Width;

            // Grayscale vision frames are expanded to BGRA with the reused arrays; colour frames
            // are copied from the camera AOI into the display rectangle.
            if (IsGrayScale)
            {
                var data = m_imageLayout.AveragedCameraImage.Lock();
                m_topLinesGray[0] = displayRectGDI.Y;
                ImagingCore.CameraStripes.CopyStripeVisionGray2BGRA(
                    dest: data.Scan0,
                    offsets: m_topLinesGray,
                    opacity: uint.MaxValue,
                    pointers: new[] { imagePointer },
                    height: displayRectGDI.Height,
                    width: displayRectGDI.Width,
                    destWidth: dispAoi.Width,
                    xBase: m_zeroInt,
                    xMirror: m_zeroInt,
                    camWidths: new[] { dispAoi.Width },
                    aoiOffsets: m_zeroInt
                );
                m_imageLayout.AveragedCameraImage.Unlock(data);
            }
            else
            {
                m_imageLayout.AveragedCameraImage.CopyFromColored(imagePointer,
                    camAoi.Aoi.ToGdiRectangle(), displayRectGDI, camAoi.Aoi.Width);
            }
        }

        /// <summary>
        /// Divides the running sum by the number of frames added so far and writes the result into
        /// AveragedCameraImage starting at row yOffset.
        /// </summary>
        private void ComputeAverageImage(int width, int height, int yOffset, int averageImageCount)
        {
            var dataAveraged = m_imageLayout.AveragedCameraImage.Lock();
            ImageDivide(dataAveraged.Scan0, sumImage, width, height, averageImageCount, yOffset);
            m_imageLayout.AveragedCameraImage.Unlock(dataAveraged);
        }

        /// <summary>
        /// Builds the saturation overlay unless it is switched off, then hands a frame to the UI.
        /// DisplayImage is what SaveWhiteBalanceFile and EdgeProcessing read, so during those
        /// operations, or with saturation stopped, it gets the image without saturation marks. If
        /// m_uiLock is busy the frame is not handed over, but the saturation result is still
        /// returned.
        /// </summary>
        private SaturationTypes ComputeSaturationImage()
        {
            SaturationTypes saturationType = SaturationTypes.NotSaturated;
            if (!m_saturationStopped)
            {
                var roi = m_imageLayout.DisplayBufferInfo.Aoi;
                m_imageLayout.AveragedCameraImage.CopyToColored(m_imageLayout.AveragedCameraImageWithSaturationInformation);
                var data = m_imageLayout.AveragedCameraImageWithSaturationInformation.Lock();
                saturationType = DetectAndWritePixelsSaturation(data.Scan0, roi.Width, roi.Height, maxUnsaturatedValue);
                m_imageLayout.AveragedCameraImageWithSaturationInformation.Unlock(data);
            }

            // ReSharper disable once InvertIf
            if (Monitor.TryEnter(m_uiLock))
            {
                Brilato.Core.ImageProcessing.Image imageToShow =
                    m_saturationStopped || m_saveWhiteBalanceFile || m_doProcessPDF
                        ? m_imageLayout.AveragedCameraImage
                        : m_imageLayout.AveragedCameraImageWithSaturationInformation;
                // The copy into the display bitmap's back buffer runs through the dispatcher
                // because the bitmap belongs to the UI thread.
                Dispatcher.Invoke(() =>
                {
                    new Brilato.Core.ImageProcessing.Image(m_imageLayout.DisplayImage);
                    imageToShow.CopyToColored(m_imageLayout.DisplayImage.Writeable.BackBuffer);
                });
                m_imagePending = true;
                Monitor.Exit(m_uiLock);
            }

            return saturationType;
        }

        // Computes the brightness/gain of the entire camera image.
        private unsafe void ComputeGain(int width, int height)
        {
            using (ImagePointer pointer = new ImagePointer(m_imageLayout.AveragedCameraImage))
            {
                int x = width / 2;
                int y = m_imageLayout.StripeModeEnabled
                    ? height / m_imageLayout.NumberOfStripeModeStripesPerImage / 2
                    : m_imageLayout.DisplayStripeBufferInfo.CenterY + m_globalStripeOffset;

                IntPtr location = (IntPtr)pointer.GetLocationPointer(new Point(x, y));
                var color = (int*)location;
                DisplayData.CenterPixelColor = Color.FromArgb(*color);
            }
        }

        /// <summary>
        /// One bisection step per completed average. Example from bounds 0 and 100 at gain 50:
        /// saturated sets upper 50 and gain 25; not saturated then sets lower 25 and gain 37. When
        /// the bounds are 1 or less apart the search stops, keeps the last gain and resets the
        /// bounds to 0 and maxCameraBrightness.
        /// </summary>
        private void AutoFindBrightness(SaturationTypes saturationType)
        {
            if (saturationBrightnessUpperBound - saturationBrightnessLowerBound > 1)
            {
                switch (saturationType)
                {
                    case SaturationTypes.AlmostSaturated:
                    case SaturationTypes.Saturated:
                        // Set the upper bound because image got saturated
                        saturationBrightnessUpperBound = gainSettings[CurrentDeviceID].MasterGain;
                        break;
                    default:
                        // Set the lower bound because image wasn't saturated 
                        saturationBrightnessLowerBound = gainSettings[CurrentDeviceID].MasterGain;
                        break;
                }

                // Average
                gainSettings[CurrentDeviceID].MasterGain =
                    (saturationBrightnessUpperBound + saturationBrightnessLowerBound) / 2;
                // Sending the gain also restarts averaging, so the next step judges only frames
                // taken with the new gain.
                ChangeHardwareGain();
                return;
            }

            // Stop auto gain if bounds are too close
            autoFindBrightness = false;
            saturationBrightnessLowerBound = 0;
            saturationBrightnessUpperBound = maxCameraBrightness;
        }

        /// <summary>
        /// Runs on the timer under m_uiLock. It blurs the displayed frame, builds the file name for
        /// the current camera, and in stripe mode rebuilds a full sensor sized bitmap from the
        /// stripes and offsets. The user must confirm before an existing file is overwritten. The
        /// request flag is cleared whether or not the file is written.
        /// </summary>
        private void SaveWhiteBalanceFile()
        {
            // Radius and freeze are checked because a frozen effect cannot be changed and the blur
            // must have radius 3 when applied.
            if (blurEffect.Radius != 3.0)
            {
                blurEffect = new BlurEffect { KernelType = KernelType.Gaussian, Radius = 3.0, RenderingBias = RenderingBias.Quality };
            }

            if (!blurEffect.IsFrozen)
            {
                blurEffect.Freeze();
            }

            BitmapSource bitmap = GetBitmapWithEffect(m_imageLayout.DisplayImage.Writeable, blurEffect);

            string fileName;
            if (VisionInterfaceEnabled)
            {
                fileName = StripeCameraControl.Instance.GetWhitebalanceFileName(CurrentDeviceID, Directories.PathConfig, BackingBarIsAngled);
            }
            else
            {
                nqEye camera = cameraThreadClass.StripeCameras[CurrentDeviceID];

                string name= camera.GetWhiteBalanceFilename(StrobeModeIndex, BackingBarIsAngledIDS, true);

                fileName = Path.Combine(Directories.PathConfig, name);
            }

            //bitmap will be both color and stripe resolved if in stripe mode
            if (m_imageLayout.StripeModeEnabled)
            {
                Int32Rect size = m_imageLayout.DisplayStripeBufferInfo.Aoi;
                bitmap = bitmap.StripesToNewBitmap(
                    sensorWidth: m_imageLayout.CameraSensorSize.Value.Width,
                    sensorHeight: m_imageLayout.CameraSensorSize.Value.Height,
                    yMin: size.Y,
                    stripeHeight: size.Height,
                    offsets: m_imageLayout.StripeOffset
                );
            }

            if (File.Exists(fileName)
                && MessageBox.Show("The file '" + fileName + "' already exists. Press 'OK' to overwrite...",
                    "Save white balance file", MessageBoxButton.OKCancel, MessageBoxImage.Warning) !=
                MessageBoxResult.OK)
            {
                m_saveWhiteBalanceFile = false;
                return;
            }

            bitmap.SaveBitmapSource(fileName);

            DisplayData.WhiteBalanceMessage = "White balance file \"" + fileName + "\" and gain was saved.";
            m_saveWhiteBalanceFile = false;
        }

        /// <summary>
        /// Frame event handler. It reallocates buffers when the layout changed, adds or writes each
        /// camera's frame, and when the set number of frames is reached publishes the image,
        /// saturation and centre colour. It then updates the distance markers. With averaging N =
        /// 3, frames 1 and 2 are summed and divided by 1 and 2 without being shown; frame 3 is
        /// divided by 3 and published, and frame 4 starts a new sum.
        /// </summary>
        private void OnNewCameraImage(IntPtr[] aCameraImages)
        {
            if (m_skipFrames)
            {
                return;
            }

            m_isProcessingNewImage = true;
            var cameraBufferInfo = m_imageLayout.GetCameraBufferInfo(0);
            var displayBufferInfo = m_imageLayout.DisplayBufferInfo;
            var displayStripHeight = m_imageLayout.DisplayStripeHeight;
            var cameraWidth = cameraBufferInfo.Width;
            var numberOfImagesToAverageFromLog = m_imageLayout.NumberOfImagesToAverage;
            var stripeOffsetY = m_imageLayout.StripeOffsetY;
            var averagedCameraImage = m_imageLayout.AveragedCameraImage;

            // The display must be rebuilt when no image exists, its size differs, the layout
            // reports new parameters or the user switched between single and all-camera view.
            bool displayImageSizeChanged = averagedCameraImage == null ||
                                           averagedCameraImage.Width != displayBufferInfo.Width ||
                                           averagedCameraImage.Height != displayBufferInfo.Height ||
                                           m_imageLayout.NeedsUpdate(GetCameraInitializationParams(
                                               m_imageLayout.StripeModeEnabled)) ||
                                           m_imageLayout.SingleCameraViewChangedByUser;

            if (displayImageSizeChanged)
            {
                // Reallocation holds m_uiLock so the timer cannot show a frame while buffers are
                // being replaced.
                lock (m_uiLock)
                {
                    m_imageLayout.ApplySingleCameraViewChange();
                    displayBufferInfo = m_imageLayout.DisplayBufferInfo;
                    HandleCameraImageSizeChanged(displayBufferInfo.Width, displayBufferInfo.Height);
                }
            }

            if (m_imageLayout.ClearAccumulatedCameraImages)
            {
                ResetAccumulatedCameraImages();
            }

            for (int cameraID = 0; cameraID < m_HardwareSettings.ExpectedCameraCount; cameraID++)
            {
                // In single camera view only the selected camera is used, and it is placed at
                // column 0.
                if (!m_imageLayout.SingleCameraView || cameraID == CurrentDeviceID)
                {
                    var pointer = aCameraImages[cameraID];
                    int cid = m_imageLayout.SingleCameraView ? 0 : cameraID;

                    // With N = 1 the frame is written straight to the averaged image and the sums
                    // are not used.
                    if (numberOfImagesToAverageFromLog == 1)
                    {
                        WriteCameraPixelsToImage(pointer, cid);
                    }
                    else
                    {
                        ImageAdd(sumImage, pointer, cameraWidth, displayStripHeight, cid * cameraWidth, stripeOffsetY);
                    }
                }
            }

            m_imageLayout.AverageImageCounter++;

            if (numberOfImagesToAverageFromLog > 1)
            {
                ComputeAverageImage(displayBufferInfo.Width, displayStripHeight, stripeOffsetY, m_imageLayout.AverageImageCounter);
            }

            if (m_imageLayout.AverageImageCounter >= numberOfImagesToAverageFromLog)
            {
                SaturationTypes saturationType = ComputeSaturationImage();
                if (autoFindBrightness)
                {
                    AutoFindBrightness(saturationType);
                }

                DisplayData.SaturationType = saturationType;
                ComputeGain(displayBufferInfo.Width, displayStripHeight);

                m_imageLayout.IncrementStripeModeCounter();
                m_imageLayout.AccumulatedImageCounter++;
                // Requesting a clear makes the next frame start a new average.
                m_imageLayout.ClearAccumulatedCameraImages = true;
            }

            foreach (DistancePosition p in imageControl.DistancePositions)
            {
                // Each marker probes the stripe edges a quarter stripe height to either side of
                // its x position.
                p.CurrentDistance = GetDistanceInMillimeter((int)p.CenterX, RealCameraStripeHeightDiv2_px / 2);
            }

            DisplayData.CameraImageSizeChanged = displayImageSizeChanged;
            m_isProcessingNewImage = false;
        }

        /// <summary>
        /// Adds the measured offsets of the lower and upper edges to the nominal stripe height and
        /// converts to millimetres. Example: 32 px stripe, edgeRight 1.5, edgeLeft -0.5 gives 34 px
        /// × 0.3125 = 10.625 mm.
        /// </summary>
        private double GetDistanceInMillimeter(int centerX, int halfStripeHeight)
        {
            int stripeHeight = RealCameraStripeHeight_px;

            double edgeLeft = GetEdgeY(centerX - halfStripeHeight, false);
            double edgeRight = GetEdgeY(centerX + halfStripeHeight, true);
            return (stripeHeight + edgeRight - edgeLeft) * CameraResolution;
        }

        /// <summary>
        /// Runs GetGradient on the averaged image at column x, starting half a stripe above (upper
        /// edge) or below (lower edge) the stripe centre shifted by the global offset, and returns
        /// the edge position it reports.
        /// </summary>
        private double GetEdgeY(int x, bool isRight)
        {
            var imageSize = (System.Drawing.Size)m_imageLayout.CameraSensorSize;
            var data = m_imageLayout.AveragedCameraImage.Lock();
            GetGradient(gradientAndDistanceLineRadiusY, gradientAndDistanceLineLength, gradientAndDistanceLineRadiusX, gradientAndDistanceLineWidth,
                data.Scan0, imageSize.Width, imageSize.Height, x,
                (isRight ? +RealCameraStripeHeightDiv2_px : -RealCameraStripeHeightDiv2_px) + m_globalStripeOffset, isRight, out double magnitude, out double edgeY);
            m_imageLayout.AveragedCameraImage.Unlock(data);
            return edgeY;
        }

        /// <summary>
        /// Shows the frame and, when the split screen is visible, passes it on with the stripe
        /// geometry. Right after a rebuild the alternating mode is suppressed once, and per-camera
        /// offsets are passed only outside stripe mode.
        /// </summary>
        private void ShowImage(WpfImage image)
        {
            imageControl.Source = image.Writeable;

            if (m_splitScreen != null && m_splitScreen.IsVisible)
            {
                m_splitScreen.UpdateImage(m_imageLayout.DisplayImage,
                    m_globalStripeOffset,
                    RealCameraStripeHeight_px,
                    !m_splitScreenRecreated && checkBoxSplitScreenIsAlternating.IsChecked.Value,
                    m_imageLayout.StripeModeEnabled ? null : m_imageLayout.InitParams.GetStripeOffsets());
                m_splitScreenRecreated = false;
            }
        }

        /// <summary>
        /// Takes the first run of two to four digits in the type name as the border distance and
        /// divides by the type's resolution. Example: "Tube 600" at 0.3125 gives 1920 px;
        /// "Tube12345" matches "1234". A name without digits clears the borders and leaves the
        /// resolution unchanged.
        /// </summary>
        private void ComboBox_SystemType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_SystemType.Items.Count == 0)
            {
                return;
            }

            //get system type
            string systemType = (string)ComboBox_SystemType.SelectedItem;

            //set distance between borders
            Match m = Regex.Match(systemType, @"\d{2,4}");
            if (!m.Success)
            {
                distanceBetweenBordersInPixel = null;
                return;
            }

            double resolution = systemTypesAndResolutions[systemType];

            distanceBetweenBordersInPixel = (int)(int.Parse(m.Value) / resolution);

            UpdateCameraResolution(resolution);
        }

        /// <summary>
        /// Entry 0 means all cameras and entry k means device k − 1. Crossing between entry 0 and
        /// any other entry marks a single view change, which the next frame applies. PDF
        /// calibration is switched off for the all-camera view.
        /// </summary>
        private void ComboBox_DeviceID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_DeviceID.Items.Count == 0)
            {
                return;
            }

            CurrentDeviceID = Math.Max(0, ComboBox_DeviceID.SelectedIndex - 1);
            m_imageLayout.SingleCameraViewChangedByUser = m_imageLayout.SingleCameraView != ComboBox_DeviceID.SelectedIndex > 0;
            if (ComboBox_DeviceID.SelectedIndex == 0)
            {
                checkBoxPDF.IsChecked = false;
            }
            UpdateGainValues();
            SetBlackLevelFromCamera();
            ConfigureComponents();
        }

        /// <summary>
        /// Parses a text box value and checks it against the bounds; the default maximum is below
        /// any minimum, which turns the upper check off. Unparseable or out of range input puts
        /// initialValue back into the box and returns it, e.g. "150" with bounds 1 and 100 returns
        /// the previous value.
        /// </summary>
        private double CheckInput(TextBox textBox, double initialValue, double minimum = 0.001, double maximum = double.MinValue)
        {
            bool parseSuccess = StringToDoubleConverter.Convert(textBox.Text, out double newValue, initialValue);
            if (newValue < minimum || maximum > minimum && newValue > maximum)
            {
                parseSuccess = false;
            }

            if (!parseSuccess)
            {
                ResetTextBox(textBox, initialValue.ToString());
                return initialValue;
            }

            return newValue;
        }

        /// <summary>
        /// The caret is moved to the end so typing can go on after the text is replaced.
        /// </summary>
        private void UpdateStripeOffset(TextBox textBox, int stripeOffset)
        {
            textBox.Text = (stripeOffset).ToString();
            textBox.CaretIndex = textBox.Text.Length;
        }

        private void ResetTextBox(TextBox textBox, string oldText)
        {
            textBox.Text = oldText;
            textBox.CaretIndex = textBox.Text.Length;
        }

        private void TextBox_CameraResolution_LostFocus(object sender, RoutedEventArgs e)
        {
            double resolution = CheckInput(TextBox_CameraResolution, CameraResolution);
            UpdateCameraResolution(resolution);
        }

        /// <summary>
        /// The setter flags a stripe redraw, and the I2C settings are resent because the stripe
        /// height in encoder pulses depends on the resolution.
        /// </summary>
        private void UpdateCameraResolution(double cameraResolution)
        {
            CameraResolution = cameraResolution;
            TextBox_CameraResolution.Text = CameraResolution.ToString();

            SendI2CCommands();
        }

        /// <summary>
        /// Runs on every keystroke; values below 0.001 mm or unparseable text put the previous
        /// height back into the box.
        /// </summary>
        private void TextBox_DesiredCameraStripeHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = CheckInput(TextBox_DesiredCameraStripeHeight, DesiredCameraStripeHeight_mm);
            DesiredCameraStripeHeight_mm = value;
            SendI2CCommands();
        }

        private void ComboBox_FlashDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filling the list during first start selects an entry before the cameras are set up;
            // Initialize sends the settings itself afterwards.
            if (!m_isInitialized)
            {
                return;
            }

            SendI2CCommands();
            m_imageLayout.ClearAccumulatedCameraImages = true;
        }

        private void ComboBox_StrobeMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_StrobeMode.SelectedItem == null)
            {
                return;
            }

            ChangeStrobeMode(ComboBox_StrobeMode.SelectedItem.ToString());
        }

        private void Checkbox_HardwareTrigger_Changed(object sender, RoutedEventArgs e)
        {
            UpdateSoftwareTrigger();
        }

        private void OnTextBoxFpsChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSoftwareTrigger();
        }

        /// <summary>
        /// Uses the framework's IsInitialized flag, so it can run before m_isInitialized is set. An
        /// unparseable rate becomes 10 fps, and the stripe cameras are paused while the trigger
        /// mode changes. In software mode the rate actually used is written back, rounded to two
        /// decimals.
        /// </summary>
        private void UpdateSoftwareTrigger()
        {
            if (IsInitialized)
            {
                if (!double.TryParse(textBoxFps.Text, out double fps))
                {
                    fps = 10;
                }

                if (Checkbox_HardwareTrigger.IsChecked.Value)
                {
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
                    SetSoftwareTrigger(false, ref fps);
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
                }
                else
                {
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
                    SetSoftwareTrigger(true, ref fps);
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
                    textBoxFps.Text = Math.Round(fps, 2).ToString();
                }
            }
        }

        /// <summary>
        /// Set the trigger. Will enable or disable the external trigger. 
        /// If the max throughput is higher than the USB-Bus can handle. The fps will be changed and set using the ref
        /// </summary>
        /// <param name="enabled"></param>
        /// <param name="fps"></param>
        private void SetSoftwareTrigger(bool enabled, ref double fps)
        {
            if (enabled)
            {
                Rectangle aoi = cameraThreadClass.GetMasterAoi();
                double imageSize = aoi.Size.Width * aoi.Size.Height * /*bytes per pixel*/ 4 * m_HardwareSettings.ExpectedCameraCount;
                fps = fps > -1 ? fps : AppSettings.SoftwareTriggerMaxThroughputInMBPerSecond * 1000 * 1000 / imageSize;

                if (m_HardwareSettings.FirmwareRevision < 3)
                {
                    cameraThreadClass.SetFrameRateForStripeCameras(fps);
                    cameraThreadClass.SetExternalTriggerEnabledState(false);
                }
                else
                {
                    if (fps < 3)
                    {
                        fps = 3;
                    }
                    cameraThreadClass.SetExternalTriggerEnabledState(true);
                    fps = m_IOController.SetSoftwareTrigger(fps);
                }
            }
            else
            {
                //set external to true _before_ setting FPS
                cameraThreadClass.SetExternalTriggerEnabledState(true);
                if (m_HardwareSettings.FirmwareRevision < 3)
                {
                    cameraThreadClass.SetExternalTriggerEnabledState(true);
                }
                else
                {
                    m_IOController.SetSoftwareTrigger(0);
                }
            }
        }

        private void Checkbox_InvertEncoderDirection_Checked(object sender, RoutedEventArgs e) => SendI2CCommands();

        private void Checkbox_InvertEncoderDirection_Unchecked(object sender, RoutedEventArgs e) => SendI2CCommands();

        #region Brightness

        /// <summary>
        /// Starts the gain search; it advances in OnNewCameraImage each time an average completes.
        /// </summary>
        private void Button_AutoBrightness_Click(object sender, RoutedEventArgs e)
        {
            autoFindBrightness = true;
            ConfigureComponents();
        }

        /// <summary>
        /// The buttons only change the text; Textbox_Brightness_TextChanged applies and limits the
        /// value.
        /// </summary>
        private void Button_DecreaseBrightness_Click(object sender, RoutedEventArgs e) => Textbox_Brightness.Text = (gainSettings[CurrentDeviceID].MasterGain - 1).ToString();

        /// <summary>
        /// Unparseable text keeps the current gain; the value passed through LimitValue with 0 and
        /// maxCameraBrightness is stored, written back to the box and sent to the camera.
        /// </summary>
        private void Textbox_Brightness_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (gainSettings != null)
            {
                int newValue = gainSettings[CurrentDeviceID].MasterGain;
                if (int.TryParse(Textbox_Brightness.Text, out int value))
                {
                    newValue = value;
                }

                // Limit brightness.
                gainSettings[CurrentDeviceID].MasterGain = newValue.LimitValue(0, maxCameraBrightness);
                Textbox_Brightness.Text = gainSettings[CurrentDeviceID].MasterGain.ToString();

                ConfigureComponents();
                ChangeHardwareGain();
            }
        }

        private void Button_IncreaseBrightness_Click(object sender, RoutedEventArgs e) => Textbox_Brightness.Text = (gainSettings[CurrentDeviceID].MasterGain + 1).ToString();

        private void Checkbox_GainBoost_Checked(object sender, RoutedEventArgs e) => ChangeGainBoost(true);

        private void Checkbox_GainBoost_Unchecked(object sender, RoutedEventArgs e) => ChangeGainBoost(false);

        #endregion

        /// <summary>
        /// The image itself is saved by the timer on the next pending frame; without vision the
        /// current gains are written to the camera ini files straight away.
        /// </summary>
        private void Button_SaveWhiteBalanceFile_Click(object sender, RoutedEventArgs e)
        {
            m_saveWhiteBalanceFile = true;
            ConfigureComponents();
            if (!VisionInterfaceEnabled)
            {
                SaveCurrentCameraSettings();
            }
        }

        /// <summary>
        /// A new frame count restarts the running average.
        /// </summary>
        private void TextBox_ImagesToAverage_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_imageLayout.NumberOfImagesToAverage = (int)CheckInput(TextBox_ImagesToAverage, m_imageLayout.NumberOfImagesToAverage);
            m_imageLayout.ClearAccumulatedCameraImages = true;
        }

        /// <summary>
        /// Opens the I2C test dialog as a modal window while the stripe cameras are paused. Without
        /// vision a master camera must exist. For vision, uEye-only controls are hidden when the
        /// master is another device type.
        /// </summary>
        private void OnOpenI2cWindow(object sender, RoutedEventArgs e)
        {
            if (!VisionInterfaceEnabled)
            {
                if (cameraThreadClass == null || cameraThreadClass.MasterCamera == null)
                    return;
            }

            nqI2CTestForm i2CTestForm = new nqI2CTestForm();
            if (VisionInterfaceEnabled)
            {
                if (StripeCameraControl.Instance.Master.DeviceType != DeviceType.Ueye)
                {
                    i2CTestForm.HideUeyeSpecificControls();
                }
                i2CTestForm.I2COperation += I2COperationVision;
            }
            else
            {
                i2CTestForm.I2COperation += i2CTestForm_I2COperation;
            }
            cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
            i2CTestForm.ShowDialog();
            m_KeepControllerAlive = i2CTestForm.KeepControllerAlive;
            cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
        }

        // ReSharper disable once UnusedParameter.Local
        private int i2CTestForm_I2COperation_Simulation(I2COperationType operationType,
            RegisterAdressType registerAdressType, bool WriteDontWait, int slaveDeviceAdress, int slaveRegisterAdress,
            ref ushort readWriteData)
        {
            int returnAssignment = rnd.Next(2);

            if (operationType == I2COperationType.i2cRead)
            {
                readWriteData = (ushort)rnd.Next(ushort.MaxValue + 1);
            }

            return returnAssignment;
        }
        /// <summary>
        /// Vision handler: a write sends the two bytes of the value, in BitConverter order, as test
        /// data; a register read fills the value from the controller; a plain read does nothing.
        /// Any exception returns -1, otherwise 0.
        /// </summary>
        private int I2COperationVision(I2COperationType operationType, AddressNames addressV3, RegisterAdressType registerAdressType, bool WriteDontWait, byte slaveDeviceAdress, int slaveRegisterAdress, bool disableRewrite, ref ushort readWriteData)
        {
            try
            {
                switch (operationType)
                {
                    case I2COperationType.i2cWrite:
                        byte[] bytes = BitConverter.GetBytes(readWriteData);
                        IOControlService.SendTestData(bytes[0], bytes[1]);
                        break;
                    case I2COperationType.i2cRegisterRead:
                        readWriteData = (ushort)IOControlService.ReadRegister(addressV3);
                        break;
                    case I2COperationType.i2cRead:
                        break;
                }
            }
            catch
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// uEye handler: builds the register address from the address type flags, then writes or
        /// reads over the master camera's bus. Register reads are addressed relative to the main
        /// controller base. The camera call's result code is returned unchanged.
        /// </summary>
        private int i2CTestForm_I2COperation(I2COperationType operationType, AddressNames addressV3,
            RegisterAdressType registerAdressType, bool WriteDontWait, byte slaveDeviceAdress, int slaveRegisterAdress, bool disableRewrite,
            ref ushort readWriteData)
        {
            int registerAdress;

            switch (registerAdressType)
            {
                case RegisterAdressType.rat8Bit:
                    registerAdress = slaveRegisterAdress;
                    break;
                case RegisterAdressType.rat16Bit:
                    registerAdress = slaveRegisterAdress | (int)AddressingType_I2CCommand.at_16BitRegister;
                    break;
                default: // case RegisterAdressType.ratNone:
                    registerAdress = (int)AddressingType_I2CCommand.at_NoRegister;
                    break;
            }

            byte[] buffer = BitConverter.GetBytes(readWriteData);

            int Result;
            switch (operationType)
            {
                case I2COperationType.i2cWrite:
                    Result = cameraThreadClass.MasterCamera.WriteOverSerialBus(SerialPortType.sptAuto,
                        slaveDeviceAdress, registerAdress, !WriteDontWait, buffer, 0, disableRewrite);
                    break;
                case I2COperationType.i2cRegisterRead:
                    Result = cameraThreadClass.MasterCamera.ReadI2C(slaveDeviceAdress,
                        (int)(AddressingType_I2CCommand.at_MainController_16bitReg >> 8) + (int)addressV3, ref buffer);
                    readWriteData = BitConverter.ToUInt16(buffer, 0);
                    break;
                case I2COperationType.i2cRead:
                default:
                    Result = cameraThreadClass.MasterCamera.ReadI2C(slaveDeviceAdress, registerAdress, ref buffer);
                    readWriteData = BitConverter.ToUInt16(buffer, 0);
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Sends the stripe AOI geometry to the camera thread when one exists.
        /// </summary>
        private void uEyeInitStripeAOI()
        {
            if (cameraThreadClass != null)
            {
                cameraThreadClass.InitStripeAOIs(false, false, GD_Settings_CameraSensorHeightOfStripeCameras,
                    GD_Settings_StripeWidthPerCamera, RealCameraStripeHeight_px, m_globalStripeOffset, StripeOffsets16,
                    m_StripeCameraSettings.AoiStartOffset, m_StripeCameraSettings.AoiExpansionSize);
            }
        }

        /// <summary>
        /// Text that is not an integer is replaced by the current global offset.
        /// </summary>
        private void OnTextboxGlobalStripeOffsetTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!int.TryParse(Textbox_GlobalStripeOffset.Text, out int stripeOffsetInPx))
            {
                UpdateStripeOffset(Textbox_GlobalStripeOffset, m_globalStripeOffset);
                return;
            }

            ChangeGlobalStripeOffsetFromUI(stripeOffsetInPx);
        }

        private void OnButtonDecreaseGlobalStripeOffsetClick(object sender, RoutedEventArgs e)
        {
            ChangeGlobalStripeOffsetFromUI(m_globalStripeOffset - 1);
        }

        private void OnButtonIncreaseGlobalStripeOffsetClick(object sender, RoutedEventArgs e)
        {
            ChangeGlobalStripeOffsetFromUI(m_globalStripeOffset + 1);
        }

        private void OnButtonDecreaseGlobalStripeOffsetCam1Click(object sender, RoutedEventArgs e) => ChangeStripeOffsetStepFromUI(0, Textbox_StripeOffsetCam1, true);
        private void OnTextboxGlobalStripeOffsetCam1TextChanged(object sender, TextChangedEventArgs e) => ChangeStripOffsetText(0, Textbox_StripeOffsetCam1);
        private void OnButtonIncreaseGlobalStripeOffsetCam1Click(object sender, RoutedEventArgs e) => ChangeStripeOffsetStepFromUI(0, Textbox_StripeOffsetCam1, false);
        private void OnButtonDecreaseGlobalStripeOffsetCam2Click(object sender, RoutedEventArgs e) => ChangeStripeOffsetStepFromUI(1, Textbox_StripeOffsetCam2, true);
        private void OnTextboxGlobalStripeOffsetCam2TextChanged(object sender, TextChangedEventArgs e) => ChangeStripOffsetText(1, Textbox_StripeOffsetCam2);
        private void OnButtonIncreaseGlobalStripeOffsetCam2Click(object sender, RoutedEventArgs e) => ChangeStripeOffsetStepFromUI(1, Textbox_StripeOffsetCam2, false);

        private void OnButtonDecreaseGlobalStripeOffsetCam3Click(object sender, RoutedEventArgs e) => ChangeStripeOffsetStepFromUI(2, Textbox_StripeOffsetCam3, true);
        private void OnTextboxGlobalStripeOffsetCam3TextChanged(object sender, TextChangedEventArgs e) => ChangeStripOffsetText(2, Textbox_StripeOffsetCam3);
        private void OnButtonIncreaseGlobalStripeOffsetCam3Click(object sender, RoutedEventArgs e) => ChangeStripeOffsetStepFromUI(2, Textbox_StripeOffsetCam3, false);


        /// <summary>
        /// Text that is not an integer is replaced by the camera's stored offset.
        /// </summary>
        private void ChangeStripOffsetText(int camID, TextBox tb)
        {
            var p = m_imageLayout.InitParams;
            if (!int.TryParse(tb.Text, out int stripeOffsetInPx))
            {
                UpdateStripeOffset(tb, p.GetStripeOffset(camID));
                return;
            }

            ChangeStripeOffsetFromUI(camID, stripeOffsetInPx, tb, p);
        }
        private void ChangeStripeOffsetStepFromUI(int camID, TextBox tb, bool doDecrease)
        {
            var p = m_imageLayout.InitParams;
            var newOffset = doDecrease ? p.GetStripeOffset(camID) - 1 : p.GetStripeOffset(camID) + 1;
            ChangeStripeOffsetFromUI(camID, newOffset, tb, p);
        }

        /// <summary>
        /// The layout checks the sum of global and camera offset, and the camera keeps the checked
        /// sum minus the global offset. Example: global 10, new camera offset 5, layout allows 12,
        /// stored offset 2. If the AOI cannot be moved the old offset is restored, and the box
        /// always shows the stored value.
        /// </summary>
        private bool ChangeStripeOffsetFromUI(int camID, int newOffset, TextBox tb, CameraInitializationParams p)
        {
            if (m_isInitialized)
            {
                int oldOffset = p.GetStripeOffset(camID);
                int oldGlobal = m_globalStripeOffset + oldOffset;
                int newGlobal = m_globalStripeOffset + newOffset;
                int validStripeOffset = m_imageLayout.GetValidStripeOffset(newGlobal);
                if (oldGlobal != validStripeOffset)
                {
                    int backupOldOffset = p.GetStripeOffset(camID);
                    p.SetStripeOffset(camID, validStripeOffset - m_globalStripeOffset);
                    if (!RearrangeAoi(camID, p))
                    {
                        p.SetStripeOffset(camID, backupOldOffset);
                    }
                    UpdateStripeOffset(tb, p.GetStripeOffset(camID));
                }
            }

            return true;
        }
        /// <summary>
        /// Applies a global offset after the layout has checked it. In stripe mode all camera AOIs
        /// are moved first and the old offset is restored if that fails; in full mode only the
        /// display offset changes. Writing the box re-enters this method with the same value, which
        /// then changes nothing.
        /// </summary>
        private void ChangeGlobalStripeOffsetFromUI(int newOffset)
        {
            if (m_isInitialized)
            {
                int validOffset = m_imageLayout.GetValidStripeOffset(newOffset);

                if (validOffset != m_globalStripeOffset)
                {
                    if (m_imageLayout.StripeModeEnabled)
                    {
                        var p = m_imageLayout.InitParams;
                        p.GlobalStripeOffset = validOffset;
                        bool succeeded = RearrangeAoi(GetDeviceIDs(), p);
                        if (succeeded)
                        {
                            m_globalStripeOffset = validOffset;
                        }
                        else {
                            p.GlobalStripeOffset = m_globalStripeOffset;
                        }
                    }
                    else
                    {
                        m_globalStripeOffset = validOffset;
                    }
                    UpdateStripeOffset(Textbox_GlobalStripeOffset, m_globalStripeOffset);
                    m_globalStripeOffsetChanged = true;
                }
            }
        }

        private List<int> GetDeviceIDs()
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < m_HardwareSettings.ExpectedCameraCount; i++) { ids.Add(i); };
            return ids;
        }

        /// <summary>
        /// Applied on focus loss. Green must parse only when the camera supports it, and any
        /// invalid box cancels the whole change. Vision writes the values into the settings object
        /// and shows them back; otherwise they are sent to the camera thread with the 1-based ID.
        /// </summary>
        private void textBoxChannelGain_LostFocus(object sender, RoutedEventArgs e)
        {
            if (gainUpdating || gainSettings == null)
            {
                return;
            }

            IGainSettings gain = gainSettings[CurrentDeviceID];
            bool greenSupported = gain.PropertyIsSupported("GreenGain");

            if (!int.TryParse(textBoxRGain?.Text, out int r) || (!int.TryParse(textBoxGGain?.Text, out int g) && greenSupported != false) || !int.TryParse(textBoxBGain?.Text, out int b))
            {
                MessageBox.Show("Gain settings not valid. Not applied!");
                return;
            }

            gain.RedGain = r;
            if (greenSupported) gain.GreenGain = g;
            gain.BlueGain = b;

            if (VisionInterfaceEnabled)
            {
                textBoxRGain.Text = gain.RedGain.ToString();
                if (greenSupported) textBoxGGain.Text = gain.GreenGain.ToString();
                textBoxBGain.Text = gain.BlueGain.ToString();
            }
            else
            {
                cameraThreadClass?.SetMasterGain(CurrentDeviceID + 1, gain.MasterGain, gain.RedGain, gain.GreenGain, gain.BlueGain);
            }
        }

        /// <summary>
        /// Reads the current camera's black level offset, auto mode and auto capability into the
        /// UI.
        /// </summary>
        private void SetBlackLevelFromCamera()
        {
            if (cameraThreadClass == null)
            {
                return;
            }

            checkBoxBlackLevelAuto.IsEnabled = cameraThreadClass.GetBlackLevelHasAutoCap(CurrentDeviceID);
            textBoxBlackLevelOffset.Text = cameraThreadClass.GetBlackLevelOffset(CurrentDeviceID).ToString();
            checkBoxBlackLevelAuto.IsChecked = cameraThreadClass.GetBlackLevelModeAuto(CurrentDeviceID);
        }

        /// <summary>
        /// Loads the current camera's gain values into the UI; grayscale vision cameras show empty
        /// red and blue boxes.
        /// </summary>
        private void UpdateGainValues()
        {
            IGainSettings gain = gainSettings[CurrentDeviceID];

            Textbox_Brightness.Text = gain.MasterGain.ToString();
            Checkbox_GainBoost.IsChecked = gain.BoostEnabled;

            gainUpdating = true;

            textBoxRGain.Text = IsGrayScale ? "" : gain.RedGain.ToString();
            if (gain.PropertyIsSupported("GreenGain"))
            {
                textBoxGGain.Text = gain.GreenGain.ToString();
            }
            gainUpdating = false;
            textBoxBGain.Text = IsGrayScale ? "" : gain.BlueGain.ToString();
        }

        /// <summary>
        /// Each output follows its checkbox: doReset is the opposite of the checked state, and
        /// ChangeIO passes its opposite on to SetIO.
        /// </summary>
        private void checkBoxInspectionActive_Click(object sender, RoutedEventArgs e)
        {
            ChangeIO(CameraIO.InspectionActive, !(sender as CheckBox).IsChecked.Value);
        }

        private void checkBoxDefectFound_Click(object sender, RoutedEventArgs e)
        {
            ChangeIO(CameraIO.DefectFound, !(sender as CheckBox).IsChecked.Value);
        }

        private void checkBoxSlowDown_Click(object sender, RoutedEventArgs e)
        {
            ChangeIO(CameraIO.SlowDown, !(sender as CheckBox).IsChecked.Value);
        }

        private void checkBoxFinalStop_Click(object sender, RoutedEventArgs e)
        {
            ChangeIO(CameraIO.FinalStop, !(sender as CheckBox).IsChecked.Value);
        }

        private void ChangeIO(CameraIO cameraIO, bool doReset)
        {
            switch (cameraIO)
            {
                case CameraIO.InspectionActive:
                    m_IOController.SetIO(IOPins.Out2_InspectionActive, !doReset, true);
                    break;

                case CameraIO.DefectFound:
                    m_IOController.SetIO(IOPins.Out1_DefectFound, !doReset, true);
                    break;

                case CameraIO.SlowDown:
                    m_IOController.SetIO(IOPins.Out3_SlowDown, !doReset, true);
                    break;

                case CameraIO.FinalStop:
                    m_IOController.SetIO(IOPins.Out4_FinalStop, !doReset, true);
                    break;
            }
        }

        /// <summary>
        /// UpdateBlackLevelOffset writes the camera's value back into this box, which raises the
        /// event again; the flag stops that nested call.
        /// </summary>
        private void OnTextBoxBlackLevelOffsetTextChanged(object sender, TextChangedEventArgs e)
        {
            if (blackLevelUpdating)
            {
                return;
            }

            blackLevelUpdating = true;
            UpdateBlackLevelOffset();
            blackLevelUpdating = false;
        }

        /// <summary>
        /// Rounds to tenths and sets the text, which raises the text handler that applies the
        /// value; e.g. 3.26 + 1 shows 4.3.
        /// </summary>
        private void UpdateBlackLevelOffset(double offset)
        {
            // Round to tenth
            textBoxBlackLevelOffset.Text = (Math.Round(offset * 10) / 10).ToString();
        }

        private void UpdateBlackLevelOffset()
        {
            if (cameraThreadClass == null)
            {
                return;
            }

            double currentOffset = cameraThreadClass.GetBlackLevelOffset(CurrentDeviceID);
            // Only a lower bound of -255 is checked; invalid text falls back to the camera's
            // current offset.
            double value = CheckInput(textBoxBlackLevelOffset, currentOffset, minimum: -255);
            cameraThreadClass.SetBlackLevelOffset(value);
            textBoxBlackLevelOffset.Text = cameraThreadClass.GetBlackLevelOffset(CurrentDeviceID).ToString();
        }

        private void OnButtonBlackLevelOffsetIncreaseClick(object sender, RoutedEventArgs e)
        {
            UpdateBlackLevelOffset(double.Parse(textBoxBlackLevelOffset.Text) + 1);
        }

        private void OnButtonBlackLevelOffsetDecreaseClick(object sender, RoutedEventArgs e)
        {
            UpdateBlackLevelOffset(double.Parse(textBoxBlackLevelOffset.Text) - 1);
        }

        private void OnCheckBoxBlackLevelAutoUnchecked(object sender, RoutedEventArgs e)
        {
            cameraThreadClass.SetBlackLevelModeAuto(false);
        }

        private void OnCheckBoxBlackLevelAutoChecked(object sender, RoutedEventArgs e)
        {
            cameraThreadClass.SetBlackLevelModeAuto(true);
        }

        private void OnStripeModeChecked(object sender, RoutedEventArgs e) => ChangeViewMode(true);
        private void OnStripeModeUnChecked(object sender, RoutedEventArgs e) => ChangeViewMode(false);

        /// <summary>
        /// Parameters for camera setup from the current stripe height and global offset, with one
        /// zero offset per expected camera; simulation is flagged only when a camera thread already
        /// exists.
        /// </summary>
        private CameraInitializationParams GetCameraInitializationParams(bool stripeModeEnabled = false) =>
            new CameraInitializationParams(
                stripeModeEnabled,
                RealCameraStripeHeight_px,
                m_globalStripeOffset,
                GetStripeOffsets(),
                cameraThreadClass != null && cameraThreadClass.IsSimuCam
            );

        private int[] GetStripeOffsets()
        {
            int[] stripeOffsets = new int[m_HardwareSettings.ExpectedCameraCount];
            for(int i = 0; i < m_HardwareSettings.ExpectedCameraCount; i++)
            {
                stripeOffsets[i] = 0;
            }
            return stripeOffsets;
        }

        /// <summary>
        /// Switches between stripe and full view by reinitializing the cameras while frames are
        /// skipped and the split screen is closed. Afterwards the global and per-camera offsets
        /// still shown in the text boxes are applied again through the normal offset methods.
        /// </summary>
        private void ChangeViewMode(bool stripeMode)
        {
            m_skipFrames = true;
            
            HideSplitScreen();
            toggleButtonSplitScreen.IsChecked = false;

            CameraInitializationParams initParams = GetCameraInitializationParams(stripeModeEnabled: stripeMode);
            initParams.GlobalStripeOffset = m_globalStripeOffset;

            ReInitialize(initParams);

            int oldGlobal = int.Parse(Textbox_GlobalStripeOffset.Text);
            if (oldGlobal != 0)
            {
                ChangeGlobalStripeOffsetFromUI(oldGlobal);
            }

            if (IsMultiCam)
            {
                for (int i = 0; i < m_HardwareSettings.ExpectedCameraCount; i++)
                {
                    int val = int.Parse(TextboxFromCamID(i).Text);
                    if (val != 0)
                    {
                        ChangeStripeOffsetFromUI(i, val, TextboxFromCamID(i), m_imageLayout.InitParams);
                    }
                }
            }

            imageControl.ZoomFull();
            m_skipFrames = false;
        }

        /// <summary>
        /// Camera 0 and any index above 2 map to the first camera's box.
        /// </summary>
        private TextBox TextboxFromCamID(int camID)
        {
            switch (camID)
            {
                case 1:
                    return Textbox_StripeOffsetCam2;
                case 2:
                    return Textbox_StripeOffsetCam3;
                default:
                    return Textbox_StripeOffsetCam1;
            }
        }

        /// <summary>
        /// Stripe mode hides the overlay lines and distance markers and shows the stripe controls.
        /// The remaining controls depend on vision mode, camera count and whether one camera is
        /// selected. When the PDF checkbox is hidden it is left checked.
        /// </summary>
        void UpdateViewModeControls()
        {
            if (m_imageLayout.StripeModeEnabled)
            {
                imageControl.HideLines();
                imageControl.HideDistancePositions();
                toggleButtonStripeMode.Content = "Full Size";
                groupCameraSetup.Visibility = Visibility.Collapsed;
                groupStripeMode.Visibility = Visibility.Visible;
            }
            else
            {
                imageControl.ShowLines();
                imageControl.ShowDistancePositions();
                toggleButtonStripeMode.Content = "Stripe Mode";
                groupCameraSetup.Visibility = Visibility.Visible;
                groupStripeMode.Visibility = Visibility.Collapsed;
            }

            HandleControlVisibility(groupDebayer, VisionInterfaceEnabled);
            HandleControlVisibility(stackPanelGainIDS, !VisionInterfaceEnabled);
            // IsSimuCam is read only when vision is on and one camera is selected, because of
            // short-circuit evaluation.
            buttonSaveCameraSettings.IsEnabled = VisionInterfaceEnabled && IsSingleCamSelected && !cameraThreadClass.IsSimuCam;
            HandleControlVisibility(stackPanelCam3, IsThreeCameraSystem);
            groupWhiteBalance.IsEnabled = IsSingleCamSelected;
            bool showPdf = IsMultiCam && VisionInterfaceEnabled;
            HandleControlVisibility(checkBoxShowPdf, showPdf);
            gridPDF.IsEnabled = IsSingleCamSelected;
            HandleControlVisibility(stackPanelStripOffsetCam2, IsMultiCam);
            HandleControlVisibility(stackPanelStripOffsetCam3, IsThreeCameraSystem);
            if (!showPdf)
            {
                checkBoxShowPdf.IsChecked = true;
            }
        }

        private void HandleControlVisibility(FrameworkElement ctl, bool condition, Visibility falseConditionState = Visibility.Collapsed)
        {
            ctl.Visibility = condition ? Visibility.Visible : falseConditionState;
        }
        private bool IsMultiCam => m_HardwareSettings.ExpectedCameraCount > 1;

        private bool IsThreeCameraSystem => m_HardwareSettings.ExpectedCameraCount == 3;

        /// <summary>
        /// True on single camera systems, or when a specific camera rather than "all" is chosen.
        /// </summary>
        private bool IsSingleCamSelected => m_HardwareSettings.ExpectedCameraCount == 1 || ComboBox_DeviceID.SelectedIndex > 0;

        private bool RearrangeAoi(int camID, CameraInitializationParams p)
        {
            return RearrangeAoi(new List<int>() { camID }, p);
        }

        /// <summary>
        /// Only in stripe mode: the cameras are paused, each listed camera's AOI is moved to stripe
        /// height and global plus its own offset, and the AOI the camera actually applied is stored
        /// in the layout. Outside stripe mode nothing changes and true is returned. Any exception
        /// returns false so callers can restore their offsets.
        /// </summary>
        private bool RearrangeAoi(List<int> camIDs, CameraInitializationParams p)
        {
            try
            {
                if (m_imageLayout.StripeModeEnabled)
                {
                    m_skipFrames = true;
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
                    camIDs.ForEach((camID) =>
                    {
                        cameraThreadClass.ChangeAoi(camID, p.StripeHeight, p.GlobalStripeOffset + p.GetStripeOffset(camID));
                        var aoi = ((IWriteableCameraDeviceSettings)JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance.GetCamera(camID).Settings).Aoi;
                        m_imageLayout.SetCameraBufferInfo(camID, new ImageBufferInfo(aoi));
                    });
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
                    m_skipFrames = false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void OnSplitScreenChecked(object sender, RoutedEventArgs e)
        {
            toggleButtonSplitScreen.Content = "Split Screen Off";
            ShowSplitScreen();
        }

        private void OnSplitScreenUnChecked(object sender, RoutedEventArgs e)
        {
            toggleButtonSplitScreen.Content = "Split Screen On";
            HideSplitScreen();
        }

        private void ShowSplitScreen()
        {
            CreateSplitScreen();
            m_splitScreen.Show();
        }

        /// <summary>
        /// force throws the window away and builds a new one. If it was shown, setting the toggle
        /// back to checked shows it again through OnSplitScreenChecked. The new window has one part
        /// in single view or one per camera, is placed from the main window and has its zoom slider
        /// reset.
        /// </summary>
        private void CreateSplitScreen(bool force = false)
        {
            bool tryToReopen = force && m_splitScreen != null && toggleButtonSplitScreen.IsChecked.Value;
            if (tryToReopen)
            {
                HideSplitScreen();
            }

            if (force)
            {
                m_splitScreen = null;
            }

            if (m_splitScreen == null)
            {
                currentSplitScreenPosition = CalculateSplitScreenInitialPosition();
                m_splitScreen = new SplitScreen(m_imageLayout.SingleCameraView ? 1 : m_HardwareSettings.ExpectedCameraCount, currentSplitScreenPosition.Value) { Owner = this };
                m_splitScreen.IsVisibleChanged += OnSplitScreenIsVisibleChanged;
                m_splitScreen.LocationChanged += OnSplitScreenLocationChanged;
                Rect bounds = currentSplitScreenPosition.Value;
                m_splitScreen.Left = bounds.Left;
                m_splitScreen.Top = bounds.Top;
                m_splitScreen.Width = bounds.Width;
                m_splitScreen.Height = bounds.Height;
                sliderSplitModeZoom.Value = 0;
            }

            if (tryToReopen)
            {
                toggleButtonSplitScreen.IsChecked = true;
            }
        }

        /// <summary>
        /// The tracked position is replaced by the computed start position whenever a new split
        /// screen is created.
        /// </summary>
        private void OnSplitScreenLocationChanged(object sender, EventArgs e)
        {
            currentSplitScreenPosition = GetCurrentSplitScreenPosition();
        }

        /// <summary>
        /// Full width of the main window less 8 px on each side and a quarter of its height; e.g. a
        /// 1920×1080 window at 0,0 gives 8, 0, 1904 × 270.
        /// </summary>
        private Rect CalculateSplitScreenInitialPosition()
        {
            Rect bounds = WpfWindowHelper.GetWindowRectangle(this);

            double windowOffsetY = 8;

            var splitScreenRect = new Rect(bounds.Left + windowOffsetY, bounds.Top, bounds.Width - windowOffsetY * 2, bounds.Height / 4);
            return splitScreenRect;
        }

        private Rect GetCurrentSplitScreenPosition()
        {
            return WpfWindowHelper.GetWindowRectangle(m_splitScreen);
        }

        /// <summary>
        /// Hiding or closing the split screen from outside unchecks the toggle, keeping the button
        /// text in step.
        /// </summary>
        private void OnSplitScreenIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // ReSharper disable once PossibleInvalidOperationException
            if (!(bool)e.NewValue)
            {
                toggleButtonSplitScreen.IsChecked = false;
            }
        }

        private void HideSplitScreen()
        {
            m_splitScreen?.Hide();
        }

        /// <summary>
        /// Saves the current camera's settings, pausing the stripe cameras only if they are running
        /// and this camera cannot save while running, and restarts them afterwards.
        /// </summary>
        private void OnButtonSaveCameraSettingsClick(object sender, RoutedEventArgs e)
        {
            TubeHardware.uEyeThreadClass c = (TubeHardware.uEyeThreadClass)Brilato.Core.Vision.Instance;
            bool isRunningBeforeBackup = false;
            var cam = c.GetStripeCamera(CurrentDeviceID);
            if (c.IsSCRunning && !cam.CanSaveSettingsWhenCameraIsRunning())
            {
                c.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
                isRunningBeforeBackup = true;
            }

            c.SaveCameraSettings(CurrentDeviceID);
            
            if (isRunningBeforeBackup)
            {
                c.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
            }
        }

        /// <summary>
        /// A 2 px high band around the image centre line. The left and right boxes are margins,
        /// e.g. width 1280 with left 100 and right 50 gives x 100 and width 1130. Unparseable boxes
        /// give the full width.
        /// </summary>
        public Rect PdfRoi
        {
            get
            {
                if (int.TryParse(Textbox_PDFLeft?.Text, out int left) && int.TryParse(Textbox_PDFRight?.Text, out int right))
                {
                    return new Rect(left, imageControl.CenterY - 1, imageControl.Source.Width - right - left, 2);
                }

                return new Rect(0, imageControl.CenterY - 1, imageControl.Source.Width, 2);
            }
        }

        /// <summary>
        /// Turning PDF on redraws the border lines from the boxes; turning it off removes the edge
        /// lines.
        /// </summary>
        private void cbxPDFChanged(object sender, RoutedEventArgs e)
        {
            if (!checkBoxPDF.IsChecked.Value)
            {
                imageControl.ClearEdgeLines();
            }
            else
            {
                Textbox_PDFBorders_TextChanged(null, null);
            }

            m_doProcessPDF = checkBoxPDF.IsChecked.Value;
        }

        /// <summary>
        /// Runs edge detection once and, when the spacing passes the check, stores the distortion
        /// settings, hardware settings and calibration image in system storage. CalibrationRight is
        /// saved as the absolute x position, image width minus the right margin.
        /// </summary>
        private void buttonPDF_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Textbox_PDFLeft?.Text, out int left) && int.TryParse(Textbox_PDFRight?.Text, out int right))
            {
                var result = EdgeProcessing(out double resolution, out double[] offsets, out double absPos, out bool fromLeft,
                    out WpfImage calibrationBitmap);
                imageControl.SetEdgeLines(offsets, absPos);
                if (result)
                {
                    int width = m_imageLayout.AveragedCameraImage.Width;
                    DistortionCalibrationSettings settings = new DistortionCalibrationSettings()
                    {
                        CalibrationBitmapWidth = width,
                        UndistortionArray = offsets,
                        CalibrationLeft = left,
                        CalibrationRight = width - right,
                        CalibrationDate = DateTime.Now,
                        Resolution = resolution,
                        SerialNumber = ComboBox_DeviceID.SelectedItem.ToString(),
                        AbsolutePos = absPos,
                        MeasuredFromLeft = fromLeft
                    };

                    StorageService.SystemStorage.Save(settings.FileName, settings);
                    StorageService.SystemStorage.Save(m_HardwareSettings);
                    var fileName = Path.Combine(StorageService.SystemStorage.Info.Directory, settings.CalibrationBitmapName);
                    calibrationBitmap.Save(fileName);
                    MessageBox.Show(string.Format("PDF Calibration was successfully saved for {0} ({1}/{2})",
                        ComboBox_DeviceID.SelectedItem.ToString(), ComboBox_DeviceID.SelectedIndex + 1, ComboBox_DeviceID.Items.Count));
                }
                else
                {
                    imageControl.AddCrossLine();
                    MessageBox.Show(string.Format("Bad Calibration data! Not saved for {0}!",
                        ComboBox_DeviceID.SelectedItem));
                }
            }
        }

        /// <summary>
        /// Builds a horizontal gray value profile over PdfRoi on the displayed bitmap and turns its
        /// edges into distortion offsets; edge positions are shifted by the ROI's x so they are
        /// image coordinates.
        /// </summary>
        private bool EdgeProcessing(out double resolution, out double[] offsets, out double absolutePos, out bool measuredFromLeft, out WpfImage calibrationImage)
        {
            var displayImage = m_imageLayout.DisplayImage;
            var roiGdi = PdfRoi.ToGdiRectangle();

            var edge = new GrayValueProfile1DHorizontal(roiGdi);

            EdgeDetectionConfig edgeConfig = new EdgeDetectionConfig();

            edge.Process(displayImage.Bitmap, edgeConfig, GrayValueProfileEvaluationMode.AverageOfAll, 10, null);
            calibrationImage = displayImage;

            return CalculateDistortionOffsets(roiGdi.X, edge.GetEdges(), out resolution, out offsets, out absolutePos, out measuredFromLeft);
        }

        /// <summary>
        /// Sums up and averages the distance between a given # of horizontal edges
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="edges"></param>
        /// <param name="resolution"></param>
        /// <param name="offsets"></param>
        /// <param name="absolutePos"></param>
        /// <param name="measuredFromLeft"></param>
        /// <returns></returns>
        private static bool CalculateDistortionOffsets(double offset, Edge[] edges, out double resolution, out double[] offsets, out double absolutePos
            , out bool measuredFromLeft)
        {
            // Example: edges 100, 132, 148, 152, 164, 196. First gap 32, so a marker needs a gap
            // under 8. The gap of 4 at index 2 gives absolutePos 150; both edges are dropped,
            // leaving 100, 132, 164, 196. The marker is 50 from the first edge and 46 from the
            // last, so measuredFromLeft is false. Resolution is 3 × 5 / 96 = 0.15625, all gaps are
            // 32, and the check passes.
            List<double> edgePositions = new List<double>();
            absolutePos = -1;
            measuredFromLeft = false;
            for (int i = 0; i < edges.Length; i++)
            {
                // Edges are read until the first null entry.
                if (edges[i] == null)
                {
                    break;
                }

                edgePositions.Add(edges[i].Position + offset);
            }

            if (edgePositions.Count > 1)
            {
                var averagedDistance = edgePositions[1] - edgePositions[0];
                var dotDelta = averagedDistance / 4;
                var index = 0;
                var smallest = averagedDistance;
                // The gap search skips the last gap, so a marker pair at the very end is not
                // detected.
                for (int i = 0; i < edgePositions.Count - 2; i++)
                {
                    var delta = edgePositions[i + 1] - edgePositions[i];
                    if (delta < smallest)
                    {
                        index = i;
                        smallest = delta;
                    }
                }

                if (smallest < dotDelta)
                {
                    absolutePos = (edgePositions[index] + edgePositions[index + 1]) / 2;
                    edgePositions.RemoveRange(index, 2);
                    measuredFromLeft = absolutePos - edgePositions.First() < edgePositions.Last() - absolutePos;
                }

                var front = edgePositions[0];
                var back = edgePositions[edgePositions.Count - 1];
                // Each gap between remaining edges counts as 5.0, divided by the pixel span from
                // first to last edge.
                resolution = (edgePositions.Count - 1) * 5.0 / (back - front);
                offsets = edgePositions.ToArray();

                double min = double.MaxValue, max = double.MinValue;
                for (int i = 0; i < offsets.Length - 1; i++)
                {
                    double diff = offsets[i + 1] - offsets[i];

                    if (diff < min) min = diff;
                    if (diff > max) max = diff;
                }

                min /= 5;
                max /= 5;

                // Succeeds only when the largest gap is less than 1.2 times the smallest; with
                // fewer than two edges left, min and max keep their start values and the check
                // fails.
                return max < min * 1.2;
            }
            else
            {
                // Fewer than two edges: no offsets, resolution 1, absolutePos stays -1.
                resolution = 1;
                offsets = new double[0];
                return false;
            }
        }

        /// <summary>
        /// Redraws the PDF border lines when both boxes parse; imageControl may not be set yet when
        /// this fires.
        /// </summary>
        private void Textbox_PDFBorders_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(Textbox_PDFLeft?.Text, out int left) && int.TryParse(Textbox_PDFRight?.Text, out int right))
            {
                imageControl?.SetVerticalBorders(left, right);
            }
        }

        /// <summary>
        /// Stripe count from 1 to 100, changed with the stripe cameras paused.
        /// </summary>
        private void TextBox_NumberOfStripes_TextChanged(object sender, TextChangedEventArgs e)
        {
            ProcessWithCameraPaused(() =>
            {
                m_imageLayout.NumberOfStripeModeStripesPerImage =
                    (int)CheckInput(TextBox_NumberOfStripes, m_imageLayout.NumberOfStripeModeStripesPerImage, minimum: 1, maximum: 100);
            });
        }

        /// <summary>
        /// Runs the action with the stripe cameras paused and restarts them only if they were not
        /// paused before. Without a camera thread the action is not run at all.
        /// </summary>
        private void ProcessWithCameraPaused(Action a)
        {
            if (cameraThreadClass == null)
            {
                return;
            }

            bool wasRunning = cameraThreadClass.GetCurrentStripeCameraState() == uEyeThreadState.PAUSED;

            cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);

            a.Invoke();

            if (!wasRunning)
            {
                cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
            }
        }

        private void OnSplitSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangeScaling(e.NewValue);
        }

        private void OnCamerasStoppedClick(object sender, RoutedEventArgs e)
        {
            if (checkBoxCamerasStopped.IsChecked.Value)
            {
                cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
            }
            else
            {
                cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
            }
        }

        /// <summary>
        /// Stopping saturation also makes the display show the plain averaged image.
        /// </summary>
        private void OnSaturationStoppedClick(object sender, RoutedEventArgs e)
        {
            m_saturationStopped = checkBoxSaturationStopped.IsChecked.Value;
        }

        private void OnShowPDFChanged(object sender, RoutedEventArgs e)
        {
            UpdateViewModeControls();
        }

        private void OnDebayerModeChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeDebayerMode();
        }

        /// <summary>
        /// Vision only, after initialization and never on a simulated camera: the selected item's
        /// text is set as bayer definition with the cameras paused.
        /// </summary>
        private void ChangeDebayerMode()
        {
            if (m_isInitialized && cameraThreadClass.VISION)
            {
                if (!cameraThreadClass.IsSimuCam)
                {
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED);
                    string bayerDefinitionString = ((ComboBoxItem)comboBoxDebayer.Items[comboBoxDebayer.SelectedIndex]).Content.ToString();
                    cameraThreadClass.SetCurrentBayerDefinition(bayerDefinitionString);
                    cameraThreadClass.SetCurrentColorProcessingMode("");
                    cameraThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED);
                }
            }
        }

        /// <summary>
        /// Split screen parts are numbered two per camera: 2 × camera index for the left side, plus
        /// one for the right side.
        /// </summary>
        private void OnSplitOffsetCam1LeftChenged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangePartXOffset(0, (int)e.NewValue);
        }

        private void OnSplitOffsetCam1RightChenged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangePartXOffset(1, (int)e.NewValue);
        }

        private void OnSplitOffsetCam2LeftChenged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangePartXOffset(2, (int)e.NewValue);
        }

        private void OnSplitOffsetCam2RightChenged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangePartXOffset(3, (int)e.NewValue);
        }

        private void OnSplitOffsetCam3LeftChenged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangePartXOffset(4, (int)e.NewValue);
        }

        private void OnSplitOffsetCam3RightChenged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_splitScreen?.ChangePartXOffset(5, (int)e.NewValue);
        }

        private void OnCameraSettingsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCameraSettings(comboBoxCameraSettings.SelectedItem.ToString() != "NORMAL");
        }

        /// <summary>
        /// Loads the reflective bright or the normal settings file for every expected camera while
        /// the camera info service is paused. Each camera's serial must be a key in
        /// ExistingVisionCameraSettingsFiles, and First throws when no file matches the suffix.
        /// </summary>
        private void LoadCameraSettings(bool isReflectiveBright)
        {
            ICameraInfoProvider cameraInfo = ServiceExtensions.Services[ServiceType.CameraInfo] as CameraInfoService;
            ((ICameraInfoService)cameraInfo).PauseCamera();

            for (int i = 0; i < m_HardwareSettings.ExpectedCameraCount; i++)
            {
                IAcquisitionDevice camera = StripeCameraControl.Instance.GetCamera(i);
                
                var cameraSettingsFiles = ExistingVisionCameraSettingsFiles[camera.SerialNumber];

                if (isReflectiveBright)
                {
                    var cameraSettingToLoad =
                        cameraSettingsFiles.Where(f => f.EndsWith("_" + camera.SerialNumber + "_ReflectiveBright.xml")).First();
                    camera.Settings.Load(cameraSettingToLoad);
                    continue;
                }

                var cameraSetting =
                    cameraSettingsFiles.Where(f => f.EndsWith("_" + camera.SerialNumber + ".xml")).First();
                camera.Settings.Load(cameraSetting);
            }

            ((ICameraInfoService)cameraInfo).StartCamera();
        }

        /// <summary>
        /// Changes only the in-memory hardware settings; buttonPDF_Click stores them when it saves
        /// m_HardwareSettings.
        /// </summary>
        private void cbHasMirror_Checked(object sender, RoutedEventArgs e)
        {
            m_HardwareSettings.HasMirror = cbHasMirror.IsChecked.Value;
        }

        /// <summary>
        /// Gain values for uEye cameras, kept in the "Gain" section of each camera's ini file.
        /// </summary>
        private class GainSetting : IGainSettings
        {
            public int MasterGain { get; set; }

            public bool BoostEnabled { get; set; }

            public int RedGain { get; set; }

            public int GreenGain { get; set; }

            public int BlueGain { get; set; }

            public bool BoostIsSupported => true;

            /// <summary>
            /// A null camera writes nothing; boost is stored as "1" or "0".
            /// </summary>
            public void Save(nqEye currentCamera)
            {
                if (currentCamera == null)
                {
                    return;
                }

                IniFile iniFile = new IniFile(currentCamera.GetIniFileName());
                iniFile.IniWriteValue("Gain", "Red", RedGain.ToString());
                iniFile.IniWriteValue("Gain", "Green", GreenGain.ToString());
                iniFile.IniWriteValue("Gain", "Blue", BlueGain.ToString());
                iniFile.IniWriteValue("Gain", "GainBoost", BoostEnabled ? "1" : "0");
                iniFile.IniWriteValue("Gain", "Master", MasterGain.ToString());
            }

            /// <summary>
            /// Missing or unparseable entries load as 0, and boost is on only for the exact value
            /// "1".
            /// </summary>
            public void Load(nqEye currentCamera)
            {
                IniFile iniFile = new IniFile(currentCamera.GetIniFileName());
                int.TryParse(iniFile.IniReadValue("Gain", "Red"), out int red);
                int.TryParse(iniFile.IniReadValue("Gain", "Green"), out int green);
                int.TryParse(iniFile.IniReadValue("Gain", "Blue"), out int blue);
                int.TryParse(iniFile.IniReadValue("Gain", "Master"), out int master);

                RedGain = red;
                GreenGain = green;
                BlueGain = blue;
                MasterGain = master;
                BoostEnabled = "1" == iniFile.IniReadValue("Gain", "GainBoost");
            }
        }

        private enum ClickModes
        {
            Gradient,
            Distance
        }
    }
}
