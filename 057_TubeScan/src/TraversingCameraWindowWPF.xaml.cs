/*
 * Shows live traversing-camera frames in a WPF window on the secondary monitor. Each frame is
 * copied from a shared, lock-guarded image buffer into one WriteableBitmap. The constructor sizes
 * that bitmap from the camera image settings and subscribes to the vision thread's new-image
 * event. The handler drops frames that arrive faster than MaxFps and moves work onto the UI
 * thread, where the image element is scaled and shifted by zoom and registration. Dragging keeps
 * the window on the secondary monitor and saves its position to the view window settings, and
 * closing only hides it.
 */
using JalbeNix.ServiceRegistry;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.Hardware;
using NLog;
using Brilato.Core;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Hardware.StepperMotor.Parameters;
using TubeHardware;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan;

/// <summary>
/// Interaktionslogik für TraversingCameraWindowWPF.xaml
/// </summary>
public partial class TraversingCameraWindowWPF : Window
{
    #region Fields

    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The frame geometry is fixed at construction, so frames whose size changes later would no
    /// longer match the bitmap.
    /// </summary>
    private readonly int imageWidth;
    private readonly int imageHeight;
    private readonly int imageStride;
    private readonly int imageSize;
    private readonly Int32Rect sourceRect;
    private readonly WriteableBitmap imageWriteableBitmap;
    /// <summary>
    /// This starts at DateTime.MinValue, so the first frame always passes the rate check.
    /// </summary>
    private DateTime lastDisplayUtcTime;

    private readonly IViewWindow m_EagleViewViewWindowSettings = ServiceExtensions.Settings[SettingsType.EagleViewViewWindow] as IViewWindow;
    private readonly IEagleViewCameraImage m_EagleViewCameraImageSettings = ServiceExtensions.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;
    private readonly IStepperMotor m_EagleViewStepperMotorSettings = ServiceExtensions.Settings[SettingsType.EagleViewStepperMotor] as IStepperMotor;

    #endregion

    #region Properties

    /// <summary>
    /// This is the left edge of the secondary monitor. It is subtracted when saving ViewLocationX,
    /// so the stored X is relative to that monitor.
    /// </summary>
    public double LeftOffset { get; private set; }

    /// <summary>
    /// This is null when the Vision singleton is not a uEyeThreadClass.
    /// </summary>
    private static uEyeThreadClass MyVision => Vision.Instance as uEyeThreadClass;

    #endregion


    #region Construction

    public TraversingCameraWindowWPF()
    {
        this.InitializeComponent();

        // Determine left offset (second monitor)
        var rectangle = nqPresentation.SecondaryMonitorRectangle;
        this.LeftOffset = rectangle.Left;
        this.Left = this.LeftOffset;
        this.Top = rectangle.Top;

        // In GUI simulation the vision class gets the stepper's traverse resolution and maximum X
        // to simulate motion.
        if (CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet)
        {
            // Set simulation data
            MyVision.SetStepperMotorSimulation(true, this.m_EagleViewStepperMotorSettings.TraverseResolution_mm, this.m_EagleViewStepperMotorSettings.MaxPositionX);
        }

        this.imageWidth = this.m_EagleViewCameraImageSettings.ImageWidth;
        this.imageHeight = this.m_EagleViewCameraImageSettings.ImageHeight;
        // Bgr32 takes 4 bytes per pixel. For example, a width of 1280 gives a stride of 5120, and
        // a height of 1024 then gives an imageSize of 5,242,880 bytes.
        this.imageStride = this.imageWidth * 4; // BGR32
        this.imageSize = this.imageStride * this.imageHeight;

        this.sourceRect = new Int32Rect(0, 0, this.imageWidth, this.imageHeight);

        double dpiX = ScreenInformations.SystemDpiX;
        double dpiY = ScreenInformations.SystemDpiY;

        // The pixel format must stay Bgr32 to match the stride computed above.
        this.imageWriteableBitmap = new WriteableBitmap(this.imageWidth, this.imageHeight, dpiX, dpiY, System.Windows.Media.PixelFormats.Bgr32, null);

        this.AttachToTraversingCameraImageEvent();

        this.TraversingCameraImage.Source = this.imageWriteableBitmap;
    }

    #endregion

    #region Methods

    public WriteableBitmap CameraImage { get { return this.imageWriteableBitmap; } }

    public void AttachToTraversingCameraImageEvent()
    {
        MyVision.TraversingCameraNewImageEvent += this.GD_Vision_NewTraversingCameraImageEvent;
    }

    public void DetachFromTraversingCameraImageEvent()
    {
        MyVision.TraversingCameraNewImageEvent -= this.GD_Vision_NewTraversingCameraImageEvent;
    }

    private void OnTraversingCameraWindowWPFClosing(object sender, CancelEventArgs e)
    {
        this.DetachFromTraversingCameraImageEvent();
    }
    #endregion

    #region Image

    /// <summary>
    /// The flag is static, so setting it pauses the live image in every instance of this window.
    /// </summary>
    public static bool SuppressNewLiveImage { get; set; }

    private void GD_Vision_NewTraversingCameraImageEvent(int newTraversingCameraImageIndex, int registrationY)
    {
        if (SuppressNewLiveImage)
        {
            return;
        }

        var utcNow = DateTime.UtcNow;
        // A MaxFps of 25 gives 0.04 s, so frames within 40 ms of the last shown one are dropped,
        // not queued. A MaxFps of 0 gives an infinite interval, and no frame is shown.
        var minDiffSeconds = 1d / this.m_EagleViewViewWindowSettings.MaxFps;

        if ((utcNow - this.lastDisplayUtcTime).TotalSeconds >= minDiffSeconds)
        {
            // int.MinValue means no registration value, which is shown as no vertical shift.
            if (registrationY == int.MinValue)
                registrationY = 0;

            this.ShowTraversingCameraImage(newTraversingCameraImageIndex, registrationY);
            // The timestamp is updated even when the frame was skipped for a held lock.
            this.lastDisplayUtcTime = utcNow;
        }
    }

    // Causes problems with performance optimization in TubeHardware where the MethodImplAttribute
    // is used. Since this method is only called when a new image is ready for display and less than
    // MaxFps (e.g. 25Hz) passed, performance loss is not an issue.
    // Videos show slowdowns with e.g. 85fps. This "NoInlining" change should fix this.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowTraversingCameraImage(int newTraversingCameraImageIndex, int registrationY)
    {
        // The event is raised off the UI thread. Dispatcher.Invoke re-enters this method on the UI
        // thread and blocks the raising thread until the copy is done.
        if (this.Dispatcher.CheckAccess())
        {
            // A timeout of 0 means a buffer slot held by a writer is not waited for. The frame is
            // skipped and a warning is logged instead.
            if (tsMemory.Instance.TraversingCameraImageReaderWriterLockSlims[newTraversingCameraImageIndex].TryEnterReadLock(0))
            {
                var initialWidth = this.imageWriteableBitmap.PixelWidth;
                var initialHeight = this.imageWriteableBitmap.PixelHeight;

                // Zoom enlarges the displayed element, not the bitmap. For example, 1280 × 2.0
                // gives a width of 2560.
                var width = (int)(initialWidth * this.m_EagleViewViewWindowSettings.AoiZoom);
                var height = (int)(initialHeight * this.m_EagleViewViewWindowSettings.AoiZoom);
                var registrationOffsetY = registrationY * this.m_EagleViewViewWindowSettings.AoiZoom;

                // The zoom centre is a fraction of the zoomed size. A ZoomCenterX of 0.25 at width
                // 2560 gives a left margin of -640. The zoomed registration offset moves the image
                // further up.
                var left = -this.m_EagleViewViewWindowSettings.ZoomCenterX * width;
                var top = -this.m_EagleViewViewWindowSettings.ZoomCenterY * height - registrationOffsetY;

                try
                {
                    var image = tsMemory.Instance.TraversingCameraImages[newTraversingCameraImageIndex];
                    var memoryPtr = image.MemoryPtr;

                    // WritePixels reads imageSize bytes from the buffer pointer, so the buffer
                    // must hold at least one full frame.
                    this.imageWriteableBitmap.WritePixels(this.sourceRect, memoryPtr, this.imageSize, this.imageStride);

                    this.TraversingCameraInfo.Text = tsTCProductionData.Instance.NumberOfImagesSinceLastReference.ToString();
                }
                finally
                {
                    // The read lock is released even if the copy or the text update throws.
                    tsMemory.Instance.TraversingCameraImageReaderWriterLockSlims[newTraversingCameraImageIndex].ExitReadLock();
                }

                // Layout changes touch only UI elements, so they run after the buffer lock is
                // released.
                this.TraversingCameraImage.Width = width;
                this.TraversingCameraImage.Height = height;
                this.TraversingCameraImage.Margin = new Thickness(left, top, 0, 0);
            }
            else
            {
                log.Warn("Traversing camera image with index {0} can't belocked and processed inside TraversingCameraWindowWPF.ShowTraversingCameraImage", newTraversingCameraImageIndex);
            }
        }
        else
        {
            this.Dispatcher.Invoke(() =>
            {
                this.ShowTraversingCameraImage(newTraversingCameraImageIndex, registrationY);
            });
        }
    }

    #endregion

    #region Events

    private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove returns only after the mouse button is released, so the lines below see the
        // final position.
        this.DragMove();
        this.KeepWindowInScreenBoundaries();

        var settings = this.m_EagleViewViewWindowSettings;

        settings.ViewLocationX = (int)(this.Left - this.LeftOffset);
        settings.ViewLocationY = (int)this.Top;

        SystemProvider.Instance.RaiseTCLiveWindowPositionChangedEvent();
    }

    #endregion

    #region Helper methods

    private void KeepWindowInScreenBoundaries()
    {
        var rectangle = nqPresentation.SecondaryMonitorRectangle;

        // This clamps the window so it stays wholly inside the secondary monitor. For example,
        // with Left 1920, Right 3840 and Width 800, Left is held between 1920 and 3040.
        this.Left = Math.Max(rectangle.Left, Math.Min(rectangle.Right - this.Width, this.Left));
        this.Top = Math.Max(rectangle.Top, Math.Min(rectangle.Bottom - this.Height, this.Top));
    }
    #endregion

    protected override void OnClosing(CancelEventArgs e)
    {
        // Cancelling and hiding keeps this instance alive, so it can be shown again with its
        // bitmap.
        e.Cancel = true;
        this.Hide();
    }
}
