/*
 * Tests of the controller path. ControllerConfigurator is built over two InqEye fakes whose
 * serial-bus writes are recorded as call strings. Other tests cover IOControlService pin handling
 * with a simulation controller and I2CConnector packet buffering over the Bus test double.
 * Configure registers hardware, storage and illumination settings, creates the IOControlService,
 * initializes the registry, and only then builds the configurator, so configuration frames are
 * already in the master fake's Calls. MasterFrames parses those strings, relying on Fake.Show
 * printing byte arrays as hyphenated hex and taking the fifth comma-separated field as the frame
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brilato.Core.InspectionConfig;
using JalbeNix.ServiceRegistry;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.Controller;
using JalbeNix.Controller.Contracts;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeHardware;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// A V2 controller on the master camera's bus and the traversing controller on the
        /// traversing camera's bus, as InitCameras builds them without VISION. The camera fakes
        /// record what goes over their serial bus.
        /// </summary>
        private static ControllerConfigurator Configure(out Fake master, out Fake traversing, out IOControlService io, StrobeIlluminationSettings strobe = null)
        {
            // FirmwareRevision 2 gives V2 frames. The encoder resolution of 0.1 mm per full pulse
            // gives the millimetre values checked later: 100 full pulses is 10.0 mm.
            Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("FirmwareRevision", 2).Answer("ControllerMultiplier", 1)
                .Answer("TraversingCamera_EncoderResolution_mm", 0.1);
            // The illumination settings the programs register, loaded from (empty) system storage.
            var storage = Fake.Of(typeof(IStorage)).Proxy;
            Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage);
            (strobe ?? new StrobeIlluminationSettings()).Register();
            new EagleViewIlluminationSettings().Register();
            Fake.Settings(SettingsType.ImageAcquisition, typeof(IImageAcquisitionSettings));
            Fake.Settings(SettingsType.EagleViewCameraImage, typeof(IEagleViewCameraImage)).Answer("Stabilization", Fake.Of(typeof(IImageStabilization)).Proxy);
            io = new IOControlService();
            Isolated.InitializeServices();
            master = Fake.Of(typeof(InqEye));
            traversing = Fake.Of(typeof(InqEye));
            // The traversing camera comes first and the master second. The stripe height is 300.
            return new ControllerConfigurator((InqEye)traversing.Proxy, (InqEye)master.Proxy, false, 300);
        }

        /// <summary>The data of each V2 frame written to the I/O expander of the master camera.</summary>
        private static List<string> MasterFrames(Fake master) =>
            master.Calls.Where(c => c.StartsWith("WriteOverSerialBus(sptI2C, 0x40")).Select(c => c.Split(',')[4].Trim()).ToList();

        [Fact]
        public void ControllerConfigurator_SetsUpTheMasterControllerWithStripeHeightAndOutput1()
        {
            Isolated.Run(() =>
            {
                var configurator = Configure(out var master, out _, out var io);

                // V2 frames: low 8 bits of the stripe height (300 -> 0x2C), then the output byte.
                Assert.Equal("2C-01", MasterFrames(master).Last());
                // Out1 matches the output byte 01 of the last master frame.
                Assert.Equal(IOPins.Out1, io.CurrentOutputs);
                Assert.Equal(string.Empty, configurator.ControllerInfoText);
            });
        }

        [Fact]
        public void UpdateIllumination_SendsTheFlashOfAnEnabledLightAndZeroForADisabledOne()
        {
            Isolated.Run(() =>
            {
                // The front light is enabled with 1000 ticks (100 µs). The UV light gets a
                // duration but stays disabled, so its frames must carry zero.
                var configurator = Configure(out var master, out _, out _, new StrobeIlluminationSettings
                {
                    FrontLightEnabled = true, FrontLightFlashDuration = TimeSpan.FromTicks(1000), UVLightFlashDuration = TimeSpan.FromTicks(1000)
                });
                // Drops the frames sent during configuration. The filter below also skips any
                // stripe-height frames starting with 2C.
                master.Calls.Clear();

                configurator.UpdateIllumination(IlluminationDevice.FrontLight, false);
                configurator.UpdateIllumination(IlluminationDevice.UVLight, false);

                // V2 duration frames (device << 1, duration * 1.25 | normal-mode bit), unstrobed
                // then strobed: the front light with 100 µs, the disabled UV light with 0 µs.
                Assert.Equal(new[] { "00-7A", "00-7B", "02-02", "02-03" }, MasterFrames(master).Where(f => !f.StartsWith("2C")));
            });
        }

        [Fact]
        public void TriggerOffset_IsHalvedLessTwoInHalfResolution_AndKeptBelowTheDistanceBetweenImages()
        {
            Isolated.Run(() =>
            {
                var configurator = Configure(out _, out var traversing, out _);
                var offsets = new List<int>();
                // Records the half-resolution pulses each offset update reports.
                configurator.NotifyUpdateTriggerOffset += (full, pulses) => offsets.Add(pulses);

                configurator.SendDistanceBetweenImages_FullEncoderPulses(100, ResetTriggerOffsetControl.tocResetToZero);
                configurator.SendTriggerOffset_FullEncoderPulses(60);
                configurator.SendTriggerOffset_FullEncoderPulses(200);

                // Distance 100 / 2 - 2 = 48; reset: 0 -> 1; 60 -> 28; 200 -> 98 is clamped to 46.
                Assert.Equal(48, configurator.CurrentDistanceBetweenImages_EncoderPulses);
                Assert.Equal(new[] { 1, 28, 46 }, offsets);
                // The millimetre values convert the half-resolution pulses back to full pulses:
                // (48 + 2) × 2 = 100 × 0.1 mm = 10.0 mm, and (46 + 2) × 2 = 96 × 0.1 mm = 9.6 mm.
                Assert.Equal(10.0, ((nqIHardwareInfo)configurator).CurrentDistanceBetweenImages_mm, 6);
                Assert.Equal(9.6, ((nqIHardwareInfo)configurator).CurrentCurrentTriggerOffset_mm, 6);
                // Trigger offset instruction (0x2000 | offset) on the traversing camera's bus.
                Assert.Contains(traversing.Calls, c => c.Contains(", 0x42,") && c.Contains("2E-20"));
            });
        }

        [Fact]
        public void ShorterDistanceBetweenImages_PullsAnOffsetThatIsNoLongerBelowIt_UnderTheNewDistance()
        {
            Isolated.Run(() =>
            {
                var configurator = Configure(out _, out _, out _);
                // 200 full pulses give a distance of 98, and the offset of 100 gives 100 / 2 − 2 =
                // 48.
                configurator.SendDistanceBetweenImages_FullEncoderPulses(200, ResetTriggerOffsetControl.tocResetToZero);
                configurator.SendTriggerOffset_FullEncoderPulses(100);
                Assert.Equal(48, configurator.CurrentTriggerOffset_EncoderPulses);

                // The new distance equals the offset (48): the offset must go below it.
                configurator.SendDistanceBetweenImages_FullEncoderPulses(100, ResetTriggerOffsetControl.tocDontChange);

                // With the distance now 48, the offset is pulled to 46: two below the distance,
                // the same bound as the clamp in the previous test.
                Assert.Equal(46, configurator.CurrentTriggerOffset_EncoderPulses);
            });
        }

        [Fact]
        public void IOControlService_SetsResetsAndClearsPinsOutsideTheIgnoreMask()
        {
            Isolated.Run(() =>
            {
                // No controller is set yet, so the first calls hit the no-controller path.
                Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings));
                var io = new IOControlService();
                Isolated.InitializeServices();
                var triggerDisabled = new List<bool>();
                io.TriggerDisabledChanged += triggerDisabled.Add;

                // Without a controller the calls do nothing and hand back their input.
                Assert.Equal(300, io.SetStripeHeight(300));
                Assert.Equal(-1, io.ReadRegister(JalbeNix.Controller.V3.AddressNames.Revision));

                // The simulation controller is created without a bus (null), and the pin calls
                // below then take effect.
                io.SetController(ControllerFactory.CreateInstance(null, FPGAVersion.Simulation));
                io.SetIO(IOPins.Out1 | IOPins.Out3 | IOPins.Out5);
                // Calling SetIO with Out3 and the flags (false, true) removes Out3 and keeps the
                // other outputs.
                io.SetIO(IOPins.Out3, false, true);
                Assert.Equal(IOPins.Out1 | IOPins.Out5, io.CurrentOutputs);

                // Out5 is in the ignore mask, so ClearIO leaves it set while clearing everything
                // else.
                io.SetClearIOIgnoreMask(IOPins.Out5);
                io.ClearIO();
                Assert.Equal(IOPins.Out5, io.CurrentOutputs);

                io.SetGlobalTrigger(false);
                io.SetGlobalTrigger(true);
                // The event reports the inverted value: turning the global trigger off reports
                // true, and turning it on reports false.
                Assert.Equal(new[] { true, false }, triggerDisabled);
            });
        }

        /// <summary>
        /// An II2CWriter double that records every write, answers reads from queued replies and
        /// counts resets. MaxPackageLen 4 makes the connector flush in 4-byte packets.
        /// </summary>
        private class Bus : II2CWriter
        {
            public readonly List<byte[]> Written = new List<byte[]>();
            public readonly Queue<byte[]> Replies = new Queue<byte[]>();
            public int Resets;

            public void Write(byte[] data) => Written.Add(data);
            /// <summary>
            /// The request bytes are ignored; the read is answered from the reply queue as a plain
            /// read.
            /// </summary>
            public bool Read(byte[] request, out byte[] response) => Read(out response);
            public bool Read(out byte[] response, int len = 2)
            {
                // An empty queue yields null, and Read then returns false.
                response = Replies.Count > 0 ? Replies.Dequeue() : null;
                return response != null;
            }
            public void Reset() => Resets++;
            public object SyncObject { get; } = new object();
            public int MaxPackageLen => 4;
        }

        [Fact]
        public void I2CConnector_SendsFullPacketsAtOnceAndHandsReadBytesOutOneByOne()
        {
            var bus = new Bus();
            bus.Replies.Enqueue(new byte[] { 7, 8 });
            using (var connector = new I2CConnector(bus))
            {
                // The appends run while holding the bus's SyncObject.
                lock (bus.SyncObject)
                {
                    foreach (byte b in new byte[] { 1, 2, 3, 4, 5 })
                    {
                        connector.AppendByte(b);
                    }
                    // The fifth byte waits for the next flush.
                    Assert.Equal(new[] { "01-02-03-04" }, bus.Written.Select(b => BitConverter.ToString(b)));
                }

                // The two reply bytes come out one per call. The third call finds no reply,
                // returns false and leaves 0.
                Assert.True(connector.HasByte(out byte first));
                Assert.True(connector.HasByte(out byte second));
                Assert.False(connector.HasByte(out byte none));
                Assert.Equal((7, 8, 0), (first, second, none));
                // One Reset has been counted by the time the reads are done.
                Assert.Equal(1, bus.Resets);
            }
        }
    }
}
