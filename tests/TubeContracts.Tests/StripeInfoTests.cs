/*
 * Writes a stop record without an end time and then a pause record with one, and reads both back;
 * the stop record must read exactly the bytes it wrote, or the pause record would not decode to
 * its type and end time.
 */
using System;
using System.IO;
using TubeContracts.Hardware;
using Xunit;

namespace TubeContracts.Tests
{
    public class StripeInfoTests
    {
        [Fact]
        public void StopWithoutEndTime_KeepsTheNextRecordOfTheLogReadable()
        {
            var end = new DateTime(2024, 5, 6, 7, 8, 9);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            new StripeInfo(StripeInfoType.MachineWasStopped, -1).BinaryWrite(writer);
            new StripeInfo(StripeInfoType.CameraWasPaused, -1, end).BinaryWrite(writer);

            stream.Position = 0;
            var reader = new BinaryReader(stream);
            new StripeInfo().BinaryRead(reader);
            var paused = new StripeInfo();
            paused.BinaryRead(reader);

            Assert.Equal((StripeInfoType.CameraWasPaused, (object)end), (paused.InfoType, paused.Data));
        }
    }
}
