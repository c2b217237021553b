/*
 * CameraService is tested against the test driver that sits beside this test executable, which the
 * constructor of every test makes discoverable. The first test covers driver discovery, the
 * attached devices TD-1 and TD-2, sensor size, and loading and unloading devices. The other two
 * cover error rating: codes are classified by the camera status settings lists, counted per
 * device, used to pick the worst camera and overall level, and reported through CameraError events
 * and error text. Those two set a temporary config path and start CrashDiagnostic first, and undo
 * both at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AuxiliaryFunctions.IO;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Exceptions;
using JalbeNix.Vision.Services;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.Vision.Tests
{
    public class CameraServiceTests
    {
        /// <summary>
        /// The settings put one code in each list: rrLost is an error, DEVHot a warning, rrNote
        /// info, and rrNoise ignored.
        /// </summary>
        private class StatusSettings : ICameraStatusSettings
        {
            public IEnumerable<SettingsType> Types => new[] { SettingsType.CameraStatus };
            public List<string> ErrorEntries { get; set; } = new List<string> { "rrLost" };
            public List<string> WarningEntries { get; set; } = new List<string> { "DEVHot" };
            public List<string> InfoEntries { get; set; } = new List<string> { "rrNote" };
            public List<string> EntriesToIgnore { get; set; } = new List<string> { "rrNoise" };
            public bool ResetButtonIsVisible { get; set; }
            public event PropertyChangedEventHandler PropertyChanged = delegate { };
        }

        public CameraServiceTests()
        {
            // This must run before any CameraService is created, so that the driver next to the
            // entry assembly is found.
            TestProgram.StartAsEntryAssembly();
        }

        private static IAcquisitionDevice Load(CameraService service, string serial)
        {
            ICameraSettingsProxy proxy = null;
            // The settings proxy passed by reference starts as null and is not read back.
            return service.LoadDevice(new AttachedDeviceInfo(serial, "TestCam"), DeviceUsage.Stripe, null, null, ref proxy);
        }

        private static void RaiseError(IAcquisitionDevice device, string code)
        {
            // RaiseError is not part of IAcquisitionDevice, so the driver's method is called by
            // reflection with the code and the number 7.
            device.GetType().GetMethod("RaiseError").Invoke(device, new object[] { code, 7 });
        }

        [Fact]
        public void FindsDriverBesideProgramAndLoadsItsDevice()
        {
            var service = new CameraService();

            // Creating the service registers it as the DeviceLoader service; the test unregisters
            // it at the end.
            Assert.Same(service, ServiceExtensions.Services[ServiceType.DeviceLoader]);
            Assert.Equal(new[] { "TD-1", "TD-2" }, service.GetAttachedDevices().Select(d => d.SerialNumber));
            Assert.Empty(service.GetAttachedDevices(false, new List<string> { "Test" }));
            Assert.Equal("TestDriver.Camera.dll", Path.GetFileName(service.AvailableDrivers.Single().FileName));
            var device = Load(service, "TD-2");
            Assert.Equal("TD-2", device.SerialNumber);
            Assert.Same(device, service.Devices.Single());
            Assert.Equal(new Size(2048, 64), service.GetSensorSize("TD-2"));
            // A serial number that no attached device has fails with DeviceLoadFailedException.
            Assert.Throws<DeviceLoadFailedException>(() => Load(service, "TD-9"));

            service.UnloadAllDevices();
            Assert.Empty(service.Devices);
            // Unloading also clears every device's error entries.
            Assert.Empty(service.AllCameraErrors);
            service.Unregister();
        }

        [Fact]
        public void DeviceErrorsAreRatedByStatusListsAndRaiseTheWorstCamera()
        {
            var configDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Directories.SetConfigPath(configDir);
            CrashDiagnostic.Init(false);
            new StatusSettings().Register();
            var service = new CameraService();
            var events = new List<CameraErrorEventArgs>();
            service.CameraError += (s, e) => events.Add(e);
            var cam1 = Load(service, "TD-1");
            var cam2 = Load(service, "TD-2");

            // Every listed code but the ignored one is known before it occurs.
            Assert.Equal(new[] { "rrLost", "DEVHot", "rrNote" }, service.AllCameraErrors["TD-1"].Select(e => e.ErrorCode));
            Assert.Equal(CameraErrorType.CaptureError, service.AllCameraErrors["TD-1"][0].ErrorType);

            // DEVHot twice and rrNoise once: the ignored code adds nothing, so the level stays
            // Warning.
            RaiseError(cam1, "DEVHot");
            RaiseError(cam1, "DEVHot");
            RaiseError(cam1, "rrNoise");
            Assert.Equal(CameraStatusErrorLevel.Warning, service.ErrorLevel);
            Assert.Equal("TD-1", service.WorstCamera);
            // Repeats of a known code raise its Count rather than adding a second entry.
            Assert.Equal(2, service.AllCameraErrors["TD-1"].Single(e => e.ErrorCode == "DEVHot").Count);

            // An info-level code on TD-2 does not outrank TD-1's warning.
            RaiseError(cam2, "rrNote");
            Assert.Equal("TD-1", service.WorstCamera);

            // A code in no list counts as an error and is added on first sight.
            RaiseError(cam2, "rrUnknown");
            Assert.Equal(CameraStatusErrorLevel.Error, service.ErrorLevel);
            Assert.Equal("TD-2", service.WorstCamera);
            Assert.Equal(CameraErrorSeverity.Error, service.AllCameraErrors["TD-2"].Last().Severity);

            // One event per occurrence: two for DEVHot, one each for rrNote and rrUnknown, and
            // none for the ignored rrNoise.
            Assert.Equal("Warning Warning Info Error", string.Join(" ", events.Select(e => e.Severity)));
            var text = service.GetCameraErrorText();
            Assert.Contains("TD-1:", text);
            Assert.Contains("rrUnknown", text);
            // The text names rrUnknown but not the info-level rrNote.
            Assert.DoesNotContain("rrNote", text);
            service.UnloadAllDevices();
            service.Unregister();
            CrashDiagnostic.Stop();
            Directory.Delete(configDir, true);
        }

        [Fact]
        public void DeviceErrorWithoutStatusSettingsCountsAsError()
        {
            // Settings are per thread under tests, so a fresh thread has no camera status settings.
            Exception error = null;
            // Failures inside the thread are caught and checked afterwards, so an assertion
            // failure is reported by the test.
            var thread = new Thread(() =>
            {
                try
                {
                    var configDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                    Directories.SetConfigPath(configDir);
                    CrashDiagnostic.Init(false);
                    var service = new CameraService();
                    var cam = Load(service, "TD-1");

                    RaiseError(cam, "rrLost");
                    Assert.Equal(CameraStatusErrorLevel.Error, service.ErrorLevel);
                    // With no settings, no codes are known in advance, so the raised rrLost is the
                    // device's only entry.
                    Assert.Equal(1, service.AllCameraErrors["TD-1"].Single().Count);
                    service.UnloadAllDevices();
                    service.Unregister();
                    CrashDiagnostic.Stop();
                    Directory.Delete(configDir, true);
                }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            Assert.Null(error);
        }
    }
}
