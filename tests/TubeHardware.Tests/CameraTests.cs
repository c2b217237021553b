/*
 * Checks three hardware pieces against fakes and plain objects: the two I2C writers, which send
 * their bytes through the camera's WriteOverSerialBus; the OverwriteCameraResult command, which
 * turns status names into a result code and capture flags held in the static CameraResults; and
 * IDSCameraSettings, which keeps per-camera gain values.
 */
using System;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using Xunit;
using static TubeHardware.nqEyeStatus;

namespace TubeHardware.Tests
{
    public class CameraTests
    {
        [Fact]
        public void I2CWriters_SendTheDataToTheIOExpanderOfTheirCamera()
        {
            Isolated.Run(() =>
            {
                // The settings answer 0x1234 as the register address; only the fixed writer's call
                // carries it, while the traversing writer uses 0x20000000.
                Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("I2CRegisterAddress", 0x1234);
                Isolated.InitializeServices();
                var fixedCam = Fake.Of(typeof(InqEye));
                var traversingCam = Fake.Of(typeof(InqEye));

                new I2CWriter((InqEye)fixedCam.Proxy).Write(new byte[] { 1, 2 });
                new TraversingI2CWriter((InqEye)traversingCam.Proxy).Write(new byte[] { 3 });

                // The fakes record each call as a string, the data bytes in hex joined by dashes:
                // the fixed writer uses sptI2C at 0x40, the traversing one sptI2CxCP at 0x42.
                Assert.Equal(new[] { "WriteOverSerialBus(sptI2C, 0x40, 0x1234, False, 01-02, 0, False)" }, fixedCam.Calls);
                Assert.Equal(new[] { "WriteOverSerialBus(sptI2CxCP, 0x42, 0x20000000, False, 03, 0, False)" }, traversingCam.Calls);
            });
        }

        [Fact]
        public void I2CWriter_ThrowsWithTheCodeWhenTheCameraRefusesTheWrite()
        {
            // The fake camera answers -1 to every write, and the writer puts that code into the
            // exception's message.
            var cam = Fake.Of(typeof(InqEye)).Answer("WriteOverSerialBus()", -1);
            var error = Assert.Throws<Exception>(() => new TraversingI2CWriter((InqEye)cam.Proxy).Write(new byte[] { 3 }));
            Assert.Equal("Error writing to I2C: -1", error.Message);
        }

        [Fact]
        public void OverwriteCameraResult_ForcesTheResultAndTheNamedCaptureStatusFlags()
        {
            using (var command = new OverwriteCameraResultCommand())
            {
                // The first name picks the result, which reads back as 3; the later names are ORed
                // in as capture flags, and "unknown" is skipped while the reply stays "result:
                // true".
                Assert.Equal("result: true", command.Execute(null, "OverwriteCameraResult", "IS_CAPTURE_STATUS IS_CAP_STATUS_DEV_TIMEOUT unknown IS_CAP_STATUS_USB_TRANSFER_FAILED"));
                Assert.Equal((3, nqEyeStatusFlags.IS_CAP_STATUS_DEV_TIMEOUT | nqEyeStatusFlags.IS_CAP_STATUS_USB_TRANSFER_FAILED), OverwriteCameraResultCommand.CameraResults);
            }
        }

        [Fact]
        public void OverwriteCameraResult_TakesFlagsOnlyWithCaptureStatus_AndKeepsTheLastResultOnAnUnknownName()
        {
            using (var command = new OverwriteCameraResultCommand())
            {
                // With a result other than IS_CAPTURE_STATUS the flag names are dropped:
                // IS_TIMED_OUT reads back as 122 with IS_CAP_STATUS_NONE.
                command.Execute(null, "OverwriteCameraResult", "IS_TIMED_OUT IS_CAP_STATUS_DEV_TIMEOUT");
                Assert.Equal((122, nqEyeStatusFlags.IS_CAP_STATUS_NONE), OverwriteCameraResultCommand.CameraResults);

                // An unknown result name replies "result: false" and leaves the previous pair
                // (122, IS_CAP_STATUS_NONE) in place.
                Assert.Equal("result: false", command.Execute(null, "OverwriteCameraResult", "IS_BROKEN"));
                Assert.Equal((122, nqEyeStatusFlags.IS_CAP_STATUS_NONE), OverwriteCameraResultCommand.CameraResults);
            }
        }

        [Fact]
        public void IDSCameraSettings_KeepsGainsPerCameraIndex_PaddedTo16Cameras()
        {
            var settings = new IDSCameraSettings();
            // Setting index 2 and index 1 still gives arrays of 16 entries, padded with false and
            // 0 respectively.
            settings.SetGainBoost(2, true);
            settings.SetMasterGain(1, 7);

            Assert.Equal(new[] { false, false, true }, settings.GetGainBoosts().Take(3));
            Assert.Equal(16, settings.GetGainBoosts().Length);
            Assert.Equal(new[] { 0, 7 }.Concat(new int[14]), settings.GetMasterGains());
        }
    }
}
