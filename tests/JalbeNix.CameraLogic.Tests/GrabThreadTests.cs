/*
 * An end-to-end test of the stripe grab thread over the SimuCam driver. AppSettings swaps the
 * configuration system's appSettings so the driver finds a temporary folder holding one 256×64
 * image named after the camera serial. The driver assembly is loaded from beside the test assembly
 * and put into CameraService by reflection. ShareRegistries makes the test thread's registry and
 * settings instances the shared ones so the stripe thread reads the same fakes. The test
 * initializes cameras, starts the thread, waits for PAUSED, switches to STARTED, collects three
 * frames, stops, and checks exposure, AOI height, line counters and stripe infos.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brilato.Core;
using JalbeNix.CameraLogic.CameraControl;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.DriverContracts;
using JalbeNix.Vision.Services;
using JalbeNix.Vision.Settings;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeHardware;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    /// <summary>
    /// The SimuCam driver takes its folder from the program's app settings, which the test host's
    /// configuration does not have: the configuration system is wrapped to answer them.
    /// </summary>
    internal class AppSettings : IInternalConfigSystem
    {
        /// <summary>
        /// Every section other than appSettings is answered by this wrapped configuration system.
        /// </summary>
        private readonly IInternalConfigSystem m_Inner;
        private readonly NameValueCollection m_AppSettings;

        private AppSettings(IInternalConfigSystem inner, NameValueCollection appSettings)
        {
            m_Inner = inner;
            m_AppSettings = appSettings;
        }

        public static void Use(NameValueCollection appSettings)
        {
            // Reading AppSettings once makes ConfigurationManager create its configuration system,
            // so the static field read below is set.
            _ = ConfigurationManager.AppSettings;
            // Both field names are tried, because the private field is named differently across
            // System.Configuration builds.
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)
                ?? typeof(ConfigurationManager).GetField("s_configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var inner = (IInternalConfigSystem)field.GetValue(null);
            // If an earlier Use already wrapped the system, the wrapper replaces it around the
            // same inner one, so repeated calls do not stack wrappers.
            field.SetValue(null, new AppSettings(inner is AppSettings wrapped ? wrapped.m_Inner : inner, appSettings));
        }

        public object GetSection(string configKey) => configKey == "appSettings" ? m_AppSettings : m_Inner.GetSection(configKey);

        public void RefreshConfig(string sectionName) => m_Inner.RefreshConfig(sectionName);

        public bool SupportsUserConfig => m_Inner.SupportsUserConfig;
    }

    public class GrabThreadTests
    {
        /// <summary>
        /// The program's grab thread class: records the frames the stripe thread hands on and
        /// releases their stripes, as TubeScan's subclass does once it has copied them.
        /// </summary>
        private class GrabThread : uEyeThreadClass
        {
            /// <summary>
            /// The stripe thread adds frames while the test thread counts and reads them, hence the
            /// locks.
            /// </summary>
            public readonly List<CamLineCounters> Frames = new List<CamLineCounters>();

            public GrabThread() : base(null)
            {
            }

            protected override void doEventCameraFrame(CamLineCounters lineInfo)
            {
                // Entries of GetStripes can be null; each non-null stripe is unlocked with the
                // name "test" before its counters are stored.
                foreach (var stripe in lineInfo.GetStripes())
                {
                    stripe?.Unlock("test");
                }
                lock (Frames)
                {
                    Frames.Add(lineInfo);
                }
            }

            protected override void doEventTraversingCameraThreadInitialized() { }
            protected override void doEventTraversingCameraThreadFinished() { }
            protected override void doEventTraversingCameraFrame(IntPtr lastImage) { }
            protected override double GetCurrentSpeed_m_per_sec() => 0;
            protected override double GetMinSpeedMissedTriggerDetect_m_per_sec() => 1;

            public int FrameCount
            {
                get { lock (Frames) return Frames.Count; }
            }
        }

        /// <summary>
        /// Polls every 20 ms and fails the test once 20 seconds have passed without the condition
        /// holding.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The stripe thread reads the service registry and the settings from its own thread. Under
        /// the test runner both are per thread, so for this test the instances of the test thread
        /// are made the shared ones.
        /// </summary>
        private static void ShareRegistries(bool share)
        {
            // The registry type is not public, so it is looked up by name in the ServiceExtensions
            // assembly.
            var registry = typeof(ServiceExtensions).Assembly.GetType("JalbeNix.ServiceRegistry.ServiceRegistry");
            // Instance read on the test thread returns that thread's registry. Storing it in
            // s_instance shares it, and storing null undoes that.
            registry.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, share ? registry.GetProperty("Instance").GetValue(null) : null);
            var settings = typeof(SettingsService);
            settings.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, share ? settings.GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) : null);
        }

        [Fact]
        public void VisionGrabThread_LoadsTheSimuCamCamera_AndDeliversStripesWithLineCountersUntilStopped()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "JalbeNix.CameraLogic.Tests", "SimuCam")).FullName;
            AppSettings.Use(new NameValueCollection { ["SimuCamEnabled"] = "true", ["SimuCamDirectory"] = dir });
            using (var bitmap = new Bitmap(256, 64, PixelFormat.Format32bppArgb))
            {
                // The file is named after the serial SC00000001, and its 256×64 size matches the
                // sensor width and height answered below.
                bitmap.Save(Path.Combine(dir, "SC00000001.png"), ImageFormat.Png);
            }

            Isolated.Run(() =>
            {
                Fake.Settings(SettingsType.Camera, typeof(TubeContracts.Hardware.ICameraSettings)).Answer("UseVision", true)
                    .Answer("CameraThreadPriority", ThreadPriority.Normal);
                Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("NumberOfStripeCamerasExpected", 1)
                    .Answer("FullNumberOfCamerasExpected", 1).Answer("CameraSerialNumbers", new[] { "SC00000001" }).Answer("FirmwareRevision", 2);
                // The stripe height of 16 is both the AOI height and the per-frame line advance
                // asserted later.
                Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting)).Answer("CameraStripeHeight_lines", 16)
                    .Answer("GetDigitalGain()", 1.0);
                var stripeSettings = Fake.Settings(SettingsType.StripeCamera, typeof(IStripeCameraSettings)).Answer("WaitForNextImageMasterCameraTimeout_ms", 300)
                    .Answer("StripeCameraSensorHeightPX", 64).Answer("StripeCameraSensorWidthPX", 256);
                // Exposure trace: 995 ticks (99.5 µs) rounds up to 100 µs (1000 ticks), and the
                // 50-tick offset makes 1050. The UV duration of 3000 ticks is left out because
                // only the front light is enabled.
                Fake.Settings(SettingsType.StrobeIllumination, typeof(IIlluminationSettings)).Answer("FrontLightEnabled", true)
                    .Answer("FrontLightFlashDuration", TimeSpan.FromTicks(995)).Answer("ExposureTimeOffset", TimeSpan.FromTicks(50))
                    .Answer("UVLightFlashDuration", TimeSpan.FromTicks(3000));
                Fake.Settings(SettingsType.EagleViewIllumination, typeof(IIlluminationSettings));
                Fake.Settings(SettingsType.EagleViewCameraImage, typeof(IEagleViewCameraImage));
                Fake.Settings(SettingsType.Roll, typeof(IRollSettings));
                // Acquisition settings also implement IAoiSettings, so they are built with Fake.Of
                // and registered by hand.
                var acquisition = Fake.Of(typeof(IImageAcquisitionSettings), typeof(ISettings), typeof(IAoiSettings)).Answer("Types", new[] { SettingsType.ImageAcquisition });
                ((ISettings)acquisition.Proxy).Register();
                ((ISettings)new CameraDeviceSettings()).Register();
                new NullStorageService().Register();
                Fake.Service(ServiceType.CameraStatus, typeof(ICameraStatusService));
                Fake.Service(ServiceType.EnhancedZoneInspection, typeof(IEnhancedZoneInspectionService));
                // The camera-info fake is kept to check that the grab thread hands itself over
                // through SetCameraThread.
                var cameraInfo = Fake.Service(ServiceType.CameraInfo, typeof(ICameraInfoProvider));
                new IOControlService();
                // The program finds the camera drivers beside itself; here the SimuCam driver is
                // the one copied beside the test assembly.
                var driver = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(typeof(GrabThreadTests).Assembly.Location), "JalbeNix.SimuCam.Camera.dll"))
                    .GetType("JalbeNix.SimuCam.StripeCamera.DeviceLoader").GetProperty("Instance").GetValue(null);
                var cameraService = new CameraService();
                // Replaces the service's device loaders with only the SimuCam loader.
                typeof(CameraService).GetField("m_deviceLoaders", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(cameraService, new[] { (IDriverDeviceLoader)driver });
                Isolated.InitializeServices();

                // Sharing happens before the grab thread is created, and the finally block always
                // sets the fields back to null.
                ShareRegistries(true);
                try
                {
                    var grab = new GrabThread();
                    grab.InitCameras(new Dictionary<byte, SerialPortType>(), 1000, (TubeContracts.Hardware.ICameraSettings)ServiceExtensions.Settings[SettingsType.Camera],
                        (IHardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware], 0, 32, 0, 0, 0, 0, 2, false, false, 16, 0, new[] { 0 }, 0, 16,
                        out _, false, false, new int[1], new bool[1], 0, 0, 0, false, false, false, 0, 0, 0, 0, 0);

                    var camera = StripeCameraControl.Instance.GetCamera("SC00000001");
                    // With one expected stripe camera, the loaded camera is also the master.
                    Assert.Same(camera, StripeCameraControl.Instance.Master);
                    // Exposure: the enabled front light's flash, rounded up to 100 µs, plus the
                    // 5 µs offset; the disabled UV light does not count.
                    Assert.Equal(TimeSpan.FromTicks(1050), camera.Settings.ExposureTime);
                    Assert.Equal(16, camera.Settings.Aoi.Height);

                    grab.StartCameraThread();
                    // The thread first reaches PAUSED, and frames are only delivered after the
                    // switch to STARTED.
                    WaitFor(() => grab.GetCurrentStripeCameraState() == uEyeThreadState.PAUSED);
                    grab.ChangeStripeCameraStateSync(uEyeThreadState.STARTED, true);
                    WaitFor(() => grab.FrameCount >= 3);

                    // Stops the thread and reports through stripeStopped whether the stripe thread
                    // ended.
                    grab.StopCameraThread(out _, out bool stripeStopped, false);

                    Assert.True(stripeStopped);
                    Assert.Equal(uEyeThreadState.STOPPED, grab.GetCurrentStripeCameraState());
                    // Frames whose first stripe is null are skipped before the first three are
                    // taken.
                    var frames = grab.Frames.Where(f => f.GetStripes()[0] != null).Take(3).ToList();
                    // Each stripe advances the camera lines by the stripe height.
                    Assert.Equal(new long[] { 0, 16, 32 }, frames.Select(f => f.Start));
                    Assert.All(frames, f => Assert.Equal(16, f.Length));
                    // The first delivered frame carries CameraWasPaused, because it follows the
                    // paused state.
                    Assert.Contains(frames[0].StripeInfos, i => i.InfoType == StripeInfoType.CameraWasPaused);
                    Assert.Contains("SetCameraThread(JalbeNix.CameraLogic.Tests.GrabThreadTests+GrabThread)", cameraInfo.Calls);
                    // No cameras remain registered in StripeCameraControl after the thread has
                    // stopped.
                    Assert.Empty(StripeCameraControl.Instance.Cameras);
                }
                finally
                {
                    ShareRegistries(false);
                }
            });
        }
    }
}
