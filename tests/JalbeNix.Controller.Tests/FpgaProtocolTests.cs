/*
 * Drives the V2, V3 and simulation controllers made by ControllerFactory against a
 * RecordingWriter, which records each written frame and read request and answers reads from its
 * reply queue. V2 tests compare raw two-byte frames. V3 tests compare frames as low-byte-first
 * words: setters such as stripe height and trigger frequency appear as the value, the value with
 * 0x8000 set, then 0x0000, while DirectIO writes are one word. Queued replies decide whether V3
 * detects read support, and that changes ReadRegister, FlashData and the timing minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.V3;
using Xunit;

namespace JalbeNix.Controller.Tests
{
    public class FpgaProtocolTests
    {
        private static byte[] F(params int[] b) => b.Select(x => (byte)x).ToArray();

        [Fact]
        public void V2_SendsTwoByteFramesOfStripeHeightAndIoByte()
        {
            var bus = new RecordingWriter();
            var fpga = ControllerFactory.CreateInstance(bus, FPGAVersion.V2);

            fpga.SetStripeHeight(300);                                      // low 8 bits: 44
            fpga.SetIO(IOPins.Out1 | IOPins.Out2);                         // defect 0x01 + inspection active 0x10
            fpga.SetDuration(TimeRegister.BackLight1, false, TimeSpan.FromTicks(1000)); // device 2, 100 µs
            fpga.SetGlobalTrigger(false);                                   // trigger disable 0x20

            // Each frame pairs the stripe height low byte with the current IO byte. The stripe
            // height frame carries 0 and SetIO makes it 0x11. SetDuration sends two frames that
            // differ only in bit 0, after which the 0x11 frame is sent again. Disabling the
            // trigger adds 0x20, giving 0x31.
            Assert.Equal(new[] { F(44, 0), F(44, 0x11), F(4, 0x7A), F(4, 0x7B), F(44, 0x11), F(44, 0x31) }, bus.Written);
            Assert.False(fpga.ReadSupported);
            Assert.Equal(-1, fpga.ReadRegister(AddressNames.Revision));
        }

        [Fact]
        public void V2_SameOutputsAreNotResentAndTriggerBitsDoNotRaiseIOChanged()
        {
            var bus = new RecordingWriter();
            var fpga = ControllerFactory.CreateInstance(bus, FPGAVersion.V2);
            var changes = new List<IOPins>();
            fpga.IOChanged += changes.Add;

            fpga.SetStripeHeight(0);                                        // sent as at least 1
            fpga.SetIO(IOPins.Out3);
            fpga.SetIO(IOPins.Out3);
            fpga.SetIO(IOPins.Out3 | (IOPins)0x28);

            // Only the stripe height frame and the first Out3 frame are written. Repeating Out3,
            // or adding the bits 0x28 to it, writes nothing and raises IOChanged just once.
            Assert.Equal(new[] { F(1, 0), F(1, 0x02) }, bus.Written);
            Assert.Equal(new List<IOPins> { IOPins.Out3 }, changes);
        }

        /// <summary>
        /// Queues a reply only when canRead, so the read made while the V3 instance is created
        /// either succeeds or fails. Writes made during creation are cleared so that each test sees
        /// only its own frames.
        /// </summary>
        private static (RecordingWriter, ICachedFPGACommunication) V3(bool canRead)
        {
            var bus = new RecordingWriter();
            if (canRead)
            {
                bus.Replies.Enqueue(F(0, 0));                               // DirectIO probe answered
            }
            var fpga = ControllerFactory.CreateInstance(bus, FPGAVersion.V3);
            bus.Written.Clear();
            return (bus, fpga);
        }

        [Fact]
        public void V3_SendsRegisterWordsLowByteFirstThenStrobedThenRestoresIo()
        {
            var (bus, fpga) = V3(true);

            Assert.Equal(1200, fpga.SetTriggerFrequency(1200));
            Assert.Equal(300, fpga.SetStripeHeight(300));
            fpga.SetDuration(TimeRegister.FrontLight, true, TimeSpan.FromTicks(1000));
            fpga.SetIO(IOPins.Out2);
            fpga.SetGlobalTrigger(false);

            // The first three frames, seen as bytes, show the low byte going first: 0x6002 is sent
            // as 0x02, 0x60.
            Assert.Equal(new[] { F(0x02, 0x60), F(0x02, 0xE0), F(0, 0) }, bus.Written.Take(3));
            Assert.Equal(new[]
            {
                0x6002, 0xE002, 0x0000,                 // software trigger divider 2400/1200
                0x0800 | 300, 0x8800 | 300, 0x0000,     // stripe height register A0
                0x4000 | 125, 0xC000 | 125, 0x0000,     // front light EV duration, 100 µs * 1.25
                0x0010,                                 // DirectIO Signal1 (Out2)
                0x0410,                                 // bit 10: global trigger disabled
            }, bus.Words());
            Assert.True(fpga.ReadSupported);
            // With a read reply at creation, the minimum duration is 80 ticks (8 µs); without one
            // it is zero.
            Assert.Equal(TimeSpan.FromTicks(80), fpga.TimingsCalculator.MinDuration);
        }

        [Fact]
        public void V3_CpModeMirrorsDefectIntoSignal7AndRaisesStripeHeightOneToTwo()
        {
            var (bus, fpga) = V3(true);

            fpga.SetCPMode(true);
            Assert.Equal(2, fpga.SetStripeHeight(1));
            fpga.SetIO(IOPins.Out1);

            // The CP mode write is the strobed 0x1010 triple. Stripe height 1 is sent as 2
            // (0x0802), and Out1, which alone would be 0x0001, goes out as 0x0081.
            Assert.Equal(new[] { 0x1010, 0x9010, 0x0000, 0x0802, 0x8802, 0x0000, 0x0081 }, bus.Words());
        }

        [Fact]
        public void V3_TriggerFrequencyIsClampedAndZeroSwitchesItOff()
        {
            var (bus, fpga) = V3(true);

            Assert.Equal(V3FpgaCommunication.MAX_SW_TRIGGER_FREQUENCY, fpga.SetTriggerFrequency(5000));
            Assert.Equal(V3FpgaCommunication.MIN_SW_TRIGGER_FREQUENCY, fpga.SetTriggerFrequency(1));
            Assert.Equal(0, fpga.SetTriggerFrequency(0));

            // Each call writes one strobed triple. 5000 is clamped to the maximum with divider
            // 0x01, 1 is raised to the minimum with divider 0xFF, and 0 writes divider 0x00.
            Assert.Equal(new[] { 0x6001, 0xE001, 0, 0x60FF, 0xE0FF, 0, 0x6000, 0xE000, 0 }, bus.Words());
        }

        [Fact]
        public void V3_ReadRegisterSkipsRepliesForOtherRegistersAndRetries()
        {
            var (bus, fpga) = V3(true);
            bus.ReadRequests.Clear();
            bus.Replies.Enqueue(F(0x34, 0x12));                 // encoder data, not the register
            bus.Replies.Enqueue(F(0x05, 0x68));                 // Revision register, unstrobed

            // The first reply, 0x1234, is skipped. The second, whose high byte 0x68 matches the
            // first byte of the request, is returned whole as 0x6805.
            Assert.Equal(0x6805, fpga.ReadRegister(AddressNames.Revision));
            // One read request is sent for each reply tried, so two attempts give two identical
            // requests.
            Assert.Equal(new[] { F(0x68, 0x80), F(0x68, 0x80) }, bus.ReadRequests);
        }

        [Fact]
        public void V3_WithoutReadReplyReportsNoReadSupportAndZeroMinimum()
        {
            var (bus, fpga) = V3(false);

            Assert.False(fpga.ReadSupported);
            Assert.Equal(-1, fpga.ReadRegister(AddressNames.Revision));
            Assert.Equal(TimeSpan.Zero, fpga.TimingsCalculator.MinDuration);
        }

        [Fact]
        public void V3_FlashAnnouncesBlockCrcThenSendsPaddedBlock()
        {
            var (bus, fpga) = V3(true);
            var data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            // The 20 data bytes plus 12 bytes of 0xFF make a 32-byte block, equal to the writer's
            // MaxPackageLen.
            var block = data.Concat(Enumerable.Repeat((byte)0xFF, 12)).ToArray();
            bus.Replies.Enqueue(F(0x20, 0x70));                 // WriteData: ReadyForTransfer
            bus.Replies.Enqueue(F(0, 0));                       // answer to the block transfer
            bus.Replies.Enqueue(F(0x00, 0x70));                 // WriteData: SuccessfullyWritten

            Assert.True(fpga.FlashData(data, out _));

            int crc = Crc8.crc_8(block, 0, block.Length, 0);
            // The block is announced with a strobed word carrying its CRC-8, followed by a strobed
            // 0x7000. The three replies are used in queue order: ready, the block answer, then
            // success.
            Assert.Equal(new[] { 0x7100 | crc, 0xF100 | crc, 0x7000, 0xF000 }, bus.Words());
            // The block itself goes out as a read request, so it is the last request recorded.
            Assert.Equal(block, bus.ReadRequests.Last());
        }

        [Fact]
        public void V3_FlashWithoutRegisterReadsReportsFailure()
        {
            var (_, fpga) = V3(false);

            Assert.False(fpga.FlashData(new byte[] { 1, 2, 3 }, out _));
        }

        [Fact]
        public void Simulation_NeedsNoBusAndReportsFlushedPinChanges()
        {
            var fpga = ControllerFactory.CreateInstance(null, FPGAVersion.Simulation);
            var changes = new List<IOPins>();
            fpga.IOChanged += changes.Add;

            fpga.PinCache.PullUp(IOPins.Out5 | IOPins.Out1);
            fpga.Flush();
            fpga.PinCache.PullDown(IOPins.Out1);
            fpga.Flush();
            fpga.Flush();

            // Each Flush after a pin change raises IOChanged with the full pin state. The third
            // Flush follows no change and raises nothing.
            Assert.Equal(new List<IOPins> { IOPins.Out5 | IOPins.Out1, IOPins.Out5 }, changes);
            Assert.Equal(123.4, fpga.SetTriggerFrequency(123.4));
            Assert.Equal(0.8, fpga.TimingsCalculator.FlashDurationIncrementInMicrons);
        }
    }
}
