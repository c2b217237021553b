// Test code: a camera driver plug-in with two simulated cameras, found by CameraService through
// its DynamicLoader like the real *.Camera.dll drivers (uEye, mvIMPACT, SimuCam).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.DriverContracts;
using JalbeNix.Vision.Enums;

namespace TestDriver.Camera
{
    /// <summary>
    /// A driver loader that reports two simulated cameras, TD-1 and TD-2, both of model TestCam,
    /// and builds a TestDevice for whichever one the caller picks.
    /// </summary>
    public class TestDeviceLoader : IDriverDeviceLoader
    {
        /// <summary>
        /// A single shared instance.
        /// </summary>
        public static TestDeviceLoader Instance { get; } = new TestDeviceLoader();

        public string SettingsDirectory { get; set; }
        /// <summary>
        /// Reports the file version of this test assembly as the installed driver version.
        /// </summary>
        public FileVersionInfo InstalledDriverVersion => FileVersionInfo.GetVersionInfo(typeof(TestDeviceLoader).Assembly.Location);
        public string Name => "TestDriver";
        public bool IsInstalled => true;

        /// <summary>
        /// showAllDevices is not used; every call returns the same two devices.
        /// </summary>
        public IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false)
        {
            return new[] { new AttachedDeviceInfo("TD-1", "TestCam"), new AttachedDeviceInfo("TD-2", "TestCam") };
        }

        /// <summary>
        /// Usage, overload settings, suffix and proxySettings are not used, and proxySettings is
        /// left as passed in; each call returns a new device.
        /// </summary>
        public IAcquisitionDevice LoadDevice(AttachedDeviceInfo deviceInfo, DeviceUsage deviceUsage, IOverloadHandlerSettings overloadHandlerSettings, string settingsFileSuffix, ref ICameraSettingsProxy proxySettings)
        {
            return new TestDevice(deviceInfo.SerialNumber, deviceInfo.Model);
        }

        /// <summary>
        /// Every serial number gets the same 2048 by 64 sensor size.
        /// </summary>
        public Size GetSensorSize(string serial) => new Size(2048, 64);
    }

    /// <summary>
    /// A camera that only carries its serial number, model and two events; every other member
    /// returns a fixed default, does nothing or throws NotSupportedException, so it never delivers
    /// images.
    /// </summary>
    public class TestDevice : IAcquisitionDevice
    {
        public TestDevice(string serial, string model) { SerialNumber = serial; Model = model; }

        /// <summary>Called by the tests (through reflection) to simulate a driver error.</summary>
        public void RaiseError(string errorCode, int errorId) => CameraErrorOccurred(SerialNumber, CameraErrorType.CaptureError, errorCode, errorId);

        public string SerialNumber { get; }
        public string Model { get; }
        /// <summary>
        /// Both events start with an empty handler, so RaiseError can invoke CameraErrorOccurred
        /// when nothing has subscribed.
        /// </summary>
        public event Action<string, CameraErrorType, string, int> CameraErrorOccurred = delegate { };
        public event Action<DeviceStatus> DeviceStatusChanged = delegate { };
        public void ExitCamera() { }
        public void Dispose() { }

        public int DeviceID => 0;
        public long MissedFrames => 0;
        public Version CurrentDriverVersion => new Version(1, 0);
        public DeviceType DeviceType => default(DeviceType);
        public ICameraIO CameraIO => null;
        public IAcquisitionStatistics Statistics => null;
        public ICameraSettings Settings => null;
        public IDeviceDefinitions DeviceDefinitions => null;
        public bool DeviceStarted => false;
        public bool IsGrayScale => false;
        public bool UseUsb => false;
        public void InitializeImageMemory(int numberOfBuffers, int imageBufferHeight) { }
        public void UnlockAllBuffers() { }
        public void SetTimeout(TimeSpan duration) { }
        public AcquisitionResult WaitForImage(TimeSpan duration, out ICameraStripe stripe) => throw new NotSupportedException();
        public void StartDevice() { }
        public void StopDevice() { }
        public II2C CreateI2cObject(byte i2cDeviceAddress) => throw new NotSupportedException();
        public void NotifyDeviceStatusChanged(DeviceStatus status) { }
        public void RefreshOverloadHandler() { }
    }
}
