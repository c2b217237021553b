/*
 * Records three frames from two cameras through the shared CameraStreamWriter and checks the raw
 * files it writes. Each frame fills both stripes with a byte that encodes camera and frame,
 * switches the writer's LED-code option and records. The writer is then stopped and the unmanaged
 * stripes are freed. Last, the files are read back pixel by pixel.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TubeSystem.CameraLiveStream;
using Xunit;

namespace TubeSystem.Tests
{
    public class CameraStreamWriterTests
    {
        private const int Width = 256, Lines = 16, Skip = 2;

        private static uint Pixel(byte[] file, int record, int x, int y) => BitConverter.ToUInt32(file, ((record * Lines + y) * Width + x) * 4);

        [Fact]
        public void Recording_WritesOneRawFilePerCamera_WithLineNumberAndLedStateDrawnIntoTheFirst()
        {
            Isolated.Run(() =>
            {
                string dir = Isolated.NewFolder("stream");
                // Each stripe holds Skip lines more than the 16 lines a written record keeps.
                var stripes = Enumerable.Range(0, 2).Select(_ => Marshal.AllocHGlobal((Lines + Skip) * Width * 4)).ToArray();
                var writer = CameraStreamWriter.Instance;
                try
                {
                    Assert.True(writer.Start(Width, 2, dir, nqLineNumberDraw.CreateDefault(true), nqSyncLedStateDraw.CreateDefault(true)));
                    for (int record = 0; record < 3; record++)
                    {
                        for (int camera = 0; camera < 2; camera++)
                        {
                            // The fill byte is 0x10 * (camera + 1) + frame: 0x10 for camera 0 in
                            // frame 0, 0x22 for camera 1 in frame 2.
                            var fill = Enumerable.Repeat((byte)(0x10 * (camera + 1) + record), (Lines + Skip) * Width * 4).ToArray();
                            Marshal.Copy(fill, 0, stripes[camera], fill.Length);
                        }
                        // Only frames with a bad LED code are wanted from the second frame on.
                        writer.options = record == 0 ? nqCameraWriterEaVOptions.cwoEaVRecordNotEavOrUndefinedOrAll : nqCameraWriterEaVOptions.cwoEaVRecordWithBadLedCodeOnly;
                        /// <summary>
                        /// Only frame 2 reports a sync LED error, so under the bad-code option
                        /// frame 1 is left out.
                        /// </summary>
                        writer.Record(stripes, Lines, Skip, 123456789012 + record, 42, syncLedsStateError: record == 2);
                    }
                }
                finally
                {
                    // The writer is one shared instance, so its option is put back before any
                    // other code uses it.
                    writer.options = nqCameraWriterEaVOptions.cwoEaVRecordNotEavOrUndefinedOrAll;
                    Assert.True(writer.Stop());
                    foreach (var stripe in stripes)
                        Marshal.FreeHGlobal(stripe);
                }

                byte[] camera0 = File.ReadAllBytes(Path.Combine(dir, "Simulation 0.raw"));
                byte[] camera1 = File.ReadAllBytes(Path.Combine(dir, "Simulation 1.raw"));
                // Frames 0 and 2 were written, frame 1 (good LED code) was left out.
                Assert.Equal(2 * Lines * Width * 4, camera0.Length);
                // Camera 1's file is just the fills of frames 0 and 2, with nothing drawn into it.
                Assert.Equal(Enumerable.Repeat((byte)0x20, Lines * Width * 4).Concat(Enumerable.Repeat((byte)0x22, Lines * Width * 4)), camera1);

                const uint white = 0xFFFFFFFF, red = 0xFFFF0000, black = 0xFF000000;
                // The first digit of the line number is a "1": right segment lit, left segment dark.
                Assert.Equal((white, black), (Pixel(camera0, 0, 74 + 4, 2), Pixel(camera0, 0, 74, 2)));
                // The LED state "42" is drawn in red once its code is bad: "4" has no top segment.
                Assert.Equal((black, red), (Pixel(camera0, 1, 178 + 1, 2), Pixel(camera0, 1, 178, 2)));
                // A pixel away from the drawn digits keeps camera 0's frame-0 fill.
                Assert.Equal(0x10101010u, Pixel(camera0, 0, 200, 12));
            });
        }
    }
}
