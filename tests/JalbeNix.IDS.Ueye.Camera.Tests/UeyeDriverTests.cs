/*
 * Checks the uEye driver when the SDK has no camera and no native API library. The camera service
 * then lists no drivers or devices. The loader and the Camera constructor throw, with the model
 * and serial in the message. The AOI calculator centres an area on even rows. The calculator is
 * built by reflection from the driver assembly and reads camera settings through SettingsProxy, a
 * RealProxy that answers only the members it needs; the last test feeds it the image acquisition
 * settings from the service registry.
 */
using System;
using System.Drawing;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.IDS.Ueye;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Services;
using JalbeNix.Vision.Settings;
using TubeContracts.Configuration;
using Xunit;

namespace JalbeNix.IDS.Ueye.Tests
{
    /// <summary>
    /// Here the uEye SDK is the stand-in under stubs/uEyeDotNet: no camera is attached and the native
    /// API library (uEye_api_64.dll) is not installed.
    /// </summary>
    public class UeyeDriverTests
    {
        [Fact]
        public void CameraServiceSkipsTheDriverWithoutTheUeyeApi()
        {
            // StartAsEntryAssembly comes before the CameraService is built, so an entry assembly,
            // whose folder holds the driver dll, exists when drivers are looked for.
            TestProgram.StartAsEntryAssembly();
            var service = new CameraService();

            // The driver is found but not installed, because the native API library is absent, so
            // the service lists neither it nor any device.
            Assert.False(DeviceLoader.Instance.IsInstalled);
            Assert.Empty(service.AvailableDrivers);
            Assert.Empty(service.GetAttachedDevices());
            service.Unregister();
        }

        [Fact]
        public void LoaderListsNoCameraAndRefusesToOpenOrSizeOne()
        {
            var loader = DeviceLoader.Instance;
            ICameraSettingsProxy proxy = new ProxySettings();

            Assert.Empty(loader.GetAttachedDevices());
            // Even with no device listed, LoadDevice still tries to open the given serial and
            // throws, naming both model and serial from the AttachedDeviceInfo.
            var error = Assert.Throws<UeyeCameraException>(() => loader.LoadDevice(new AttachedDeviceInfo("4103012345", "UI325xLE-C"), DeviceUsage.Stripe, null, null, ref proxy));
            Assert.Equal("Failed to open UI325xLE-C camera with serial number 4103012345", error.Message);
            // GetSensorSize throws ArgumentException for a serial that is not among the attached
            // devices.
            Assert.Throws<ArgumentException>(() => loader.GetSensorSize("4103012345"));
        }

        [Fact]
        public void OpeningACameraThatIsNotAttachedFailsWithItsSerial()
        {
            ICameraSettingsProxy proxy = new ProxySettings();

            // The constructor wraps the failure to open in UeyeCameraException and keeps the
            // underlying error as InnerException.
            var error = Assert.Throws<UeyeCameraException>(() => new Camera(0, "4103012345", null, ref proxy));
            Assert.Equal("Failed to open camera with serial number '4103012345'!", error.Message);
            Assert.NotNull(error.InnerException);
        }

        /// <summary>Camera settings with only what the AOI calculator reads.</summary>
        private class SettingsProxy : RealProxy
        {
            /// <summary>
            /// The AOI traces use 1600 × 1200: each AOI spans the full 1600 width and is placed on
            /// the 1200 rows.
            /// </summary>
            public readonly Size SensorSize = new Size(1600, 1200);
            public bool MirrorUpDown;
            public IAoiSettings AoiSettings;

            public SettingsProxy() : base(typeof(ICameraSettings)) { }

            public override IMessage Invoke(IMessage msg)
            {
                // Every call on the transparent proxy arrives here as a method message, with
                // property getters and setters named get_ and set_.
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName)
                {
                    case "get_SensorSize": result = SensorSize; break;
                    case "get_SensorShift": result = Point.Empty; break;
                    case "get_MirrorUpDown": result = MirrorUpDown; break;
                    case "get_MirrorLeftRight": result = false; break;
                    case "get_AoiSettings": result = AoiSettings; break;
                    // The setter stores the value so a test can read back the IAoiSettings the
                    // calculator assigns.
                    case "set_AoiSettings": AoiSettings = (IAoiSettings)call.InArgs[0]; break;
                    // Any other member throws, so a test fails if the calculator reads more than
                    // these properties.
                    default: throw new NotSupportedException(call.MethodName);
                }
                // The ReturnMessage carries the result and no out arguments; for the setter the
                // result stays null.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Theory]
        [InlineData(false, 548, 104, 1)] // unmirrored: lines skipped at the top (wanted top 549, even hardware top 548)
        [InlineData(true, 548, 102, 0)]  // mirrored: the expansion line goes above the wanted top, nothing to skip at the bottom
        public void AoiIsCentredOnEvenRowsWithOneExpansionLine(bool mirrorUpDown, int top, int height, int linesToSkip)
        {
            var fake = new SettingsProxy { MirrorUpDown = mirrorUpDown };
            var settings = (ICameraSettings)fake.GetTransparentProxy();
            // UeyeAoiCalculator is looked up by name in the driver assembly and built through
            // Activator, with the settings as its constructor argument.
            var calculator = (AoiCalculator)Activator.CreateInstance(typeof(DeviceLoader).Assembly.GetType("JalbeNix.IDS.Ueye.UeyeAoiCalculator"), settings);

            // Unmirrored trace: 101 lines centred on 1200 rows give top 549, and the even top is
            // 548. One shift line plus one expansion line make 103, made even to 104, and the
            // shift line is reported as skipped.
            var aoi = calculator.Calculate(101, 0, out var skipped);

            // AoiSettings starts null in the fake, so this expansion size of 1 comes from settings
            // the calculator set through set_AoiSettings.
            Assert.Equal(1, fake.AoiSettings.ExpansionSize);
            Assert.Equal(new Rectangle(0, top, 1600, height), aoi);
            Assert.Equal(linesToSkip, skipped);
        }

        [Fact]
        public void OnAStripeCameraTheAoiExpandsByTheImageAcquisitionSettingsExpansion()
        {
            SettingsService.Register();
            new NullStorageService().Register();
            var stripeCamera = new StripeCameraSettings();
            stripeCamera.Register();
            new ImageAcquisitionSettings().Register();
            // The uninitialized services are the assertion message, so a failed Initialize names
            // them.
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            // This is set after Initialize, and the expected height of 106 uses it, so the value
            // on the stripe camera settings reaches the calculator through the ImageAcquisition
            // settings.
            stripeCamera.AoiExpansionSize = 3;
            var fake = new SettingsProxy();
            var calculator = (AoiCalculator)Activator.CreateInstance(typeof(DeviceLoader).Assembly.GetType("JalbeNix.IDS.Ueye.UeyeAoiCalculator"), fake.GetTransparentProxy());
            // As StripeCameraControl.LoadCamera sets it on a loaded stripe camera.
            fake.AoiSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IAoiSettings;

            // Top 549 rounded to 548 (shift 1): 101 + 3 + 1 lines, made even.
            Assert.Equal(new Rectangle(0, 548, 1600, 106), calculator.Calculate(101, 0, out _));
        }
    }
}
