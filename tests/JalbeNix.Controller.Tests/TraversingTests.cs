/*
 * Checks that the traversing camera from ControllerFactory sends each value as a word without and
 * then with the 0x8000 clock bit. It also checks that a value needing more than 13 bits is
 * rejected before anything is written.
 */
using System;
using System.Linq;
using JalbeNix.Controller.Contracts;
using Xunit;

namespace JalbeNix.Controller.Tests
{
    public class TraversingTests
    {
        [Fact]
        public void Traversing_SendsInstructionWithoutThenWithClockBit()
        {
            var bus = new RecordingWriter();
            var camera = ControllerFactory.CreateTraversing(bus, FPGAVersion.V3);

            camera.SetTriggerOffset(100);
            camera.SetDistanceBetweenImages(TraversingConstants.MaxHardwareEncoderImpulsesFullResolutionMode);
            // live LED location drops calibration mode; BackLight2 has no bit
            camera.ConfigureSpecialModes(true, true, false, true, TimeRegister.FrontLight | TimeRegister.BackLight2);

            // The offset 100 appears as 0x64 in 0x2064 and the maximum distance as 0x1FFF. The
            // mode word carries 0x51, the same value SpecialModes reports.
            Assert.Equal(new[] { 0x2064, 0xA064, 0x1FFF, 0x9FFF, 0x4051, 0xC051 }, bus.Words());
            Assert.Equal(0x51, camera.SpecialModes);
        }

        [Fact]
        public void Traversing_ValueBeyond13BitsIsRejectedAndNothingSent()
        {
            var bus = new RecordingWriter();
            var camera = ControllerFactory.CreateTraversing(bus, FPGAVersion.V3);

            Assert.Throws<Exception>(() => camera.SetDistanceBetweenImages(8192));
            Assert.Empty(bus.Written);
        }
    }
}
