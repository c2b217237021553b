/*
 * Describes a camera that acquisition code drives. Image memory is set up with a buffer count and
 * a buffer height, the device is started and stopped, and each WaitForImage call hands back a
 * stripe through an out parameter together with an AcquisitionResult. Status changes and errors
 * are pushed out through two events. I/O, statistics, settings and hardware definitions are
 * exposed as separate sub-objects, and CreateI2cObject builds an I2C accessor bound to this
 * device.
 */
using System;
using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Contracts
{
    public interface IAcquisitionDevice : IDisposable
    {
        void InitializeImageMemory(int numberOfBuffers, int imageBufferHeight);

        string SerialNumber { get; }
        string Model { get; }
        int DeviceID { get; }
         long MissedFrames { get; }
        Version CurrentDriverVersion { get; }
        DeviceType DeviceType { get; }
        void UnlockAllBuffers();
        void SetTimeout(TimeSpan duration);
        /// <summary>
        /// The AcquisitionResult separates success from a timeout, a skipped frame, an overload and
        /// an error that needs a camera restart, so callers can act before they touch the stripe.
        /// </summary>
        AcquisitionResult WaitForImage(TimeSpan duration, out ICameraStripe stripe);
        void StartDevice();
        void StopDevice();
        void ExitCamera();
        II2C CreateI2cObject(byte i2cDeviceAddress);

        ICameraIO CameraIO { get; }
        IAcquisitionStatistics Statistics { get; }
        ICameraSettings Settings { get; }
        IDeviceDefinitions DeviceDefinitions { get; }

        event Action<DeviceStatus> DeviceStatusChanged;
        event Action<string, CameraErrorType, string, int> CameraErrorOccurred;
        void NotifyDeviceStatusChanged(DeviceStatus status);

        void RefreshOverloadHandler();

        bool DeviceStarted { get; }
        bool IsGrayScale { get; }
        bool UseUsb { get; }
    }
}
