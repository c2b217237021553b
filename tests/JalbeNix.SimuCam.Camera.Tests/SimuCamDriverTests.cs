/*
 * Tests the simulated stripe camera driver through a CameraService that lists image files in a
 * SimuCam folder as cameras named by serial. The service is created once, lazily, after the test
 * files are written. Open resets the driver's static camera counter by reflection and loads one
 * device. Read copies a stripe's native buffer into bytes, which the tests compare with Pixel, the
 * same formula that painted the images. Each test that loads a device unloads all devices at its
 * end, and the command-line simulation mode runs in its own AppDomain.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AuxiliaryFunctions.CommandLineParser;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Services;
using Xunit;

namespace JalbeNix.SimuCam.Camera.Tests
{
    public class SimuCamDriverTests
    {
        /// <summary>
        /// The gray image is 200 × 300 and the color image 130 × 2100. The tests expect both padded
        /// to a 256-wide sensor, with the color height cut to 2048.
        /// </summary>
        private const int GrayWidth = 200, GrayHeight = 300, ColorWidth = 130, ColorHeight = 2100;

        // The driver reads its folder setting once, so the simulation images are written before it is first loaded.
        private static readonly Lazy<CameraService> s_service = new Lazy<CameraService>(() =>
        {
            TestProgram.StartAsEntryAssembly();
            var dir = Directory.CreateDirectory("SimuCam").FullName; // App.config: SimuCamDirectory=SimuCam
            // Writes two camera images, a serial-named file that holds no image, and a png whose
            // name is not a serial. The listing test expects the first three as cameras and no
            // camera for the readme.
            WriteImage(Path.Combine(dir, "SC00000001.png"), GrayWidth, GrayHeight, true);
            WriteImage(Path.Combine(dir, "SC00000002.png"), ColorWidth, ColorHeight, false);
            File.WriteAllText(Path.Combine(dir, "SC00000003.txt"), "no image");
            File.WriteAllText(Path.Combine(dir, "readme.png"), "not a camera");
            return new CameraService();
        });

        /// <summary>
        /// Each channel value is x + y + 50 × channel, kept to its low byte: Pixel(7, 15, 2) = 122,
        /// and Pixel(199, 299, 0) = 498 − 256 = 242.
        /// </summary>
        private static byte Pixel(int x, int y, int channel) => (byte)(x + y + 50 * channel);

        private static void WriteImage(string file, int width, int height, bool gray)
        {
            // Gray images are 8-bit indexed and color images 32-bit ARGB.
            using (var bitmap = new Bitmap(width, height, gray ? PixelFormat.Format8bppIndexed : PixelFormat.Format32bppArgb))
            {
                if (gray)
                {
                    // The palette is filled with a gray ramp so index i stands for gray level i,
                    // which makes each stored byte the pixel value.
                    var palette = bitmap.Palette;
                    for (var i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
                    bitmap.Palette = palette;
                }
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                // One row buffer of Stride bytes, the row length the bitmap uses in memory, is
                // filled for each row and copied to Scan0 + y × Stride.
                var line = new byte[data.Stride];
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        if (gray) line[x] = Pixel(x, y, 0);
                        else for (var c = 0; c < 4; c++) line[x * 4 + c] = c == 3 ? (byte)255 : Pixel(x, y, c);
                    }
                    Marshal.Copy(line, 0, data.Scan0 + y * data.Stride, line.Length);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(file, ImageFormat.Png);
            }
        }

        /// <summary>The driver numbers the cameras it opens in load order (a static counter), so each test starts it anew.</summary>
        private static IAcquisitionDevice Open(string serial, int camerasOpenedBefore)
        {
            var service = s_service.Value;
            var loaderAssembly = service.AvailableDrivers.Single().FileName;
            // Finds the loaded driver assembly by its file path and writes its static CameraCount.
            // Callers pass 0 when opening the first file and 1 when opening the second.
            AppDomain.CurrentDomain.GetAssemblies().Single(a => !a.IsDynamic && a.Location == loaderAssembly)
                .GetType("JalbeNix.SimuCam.StripeCamera.Camera").GetProperty("CameraCount").SetValue(null, camerasOpenedBefore);
            ICameraSettingsProxy proxy = null;
            return service.LoadDevice(new AttachedDeviceInfo(serial, "Brilato.SimuCam"), DeviceUsage.Stripe, null, null, ref proxy);
        }

        private static byte[] Read(ICameraStripe stripe, int lines, int stride)
        {
            // The caller gives the stride: 256 bytes a line for gray and 256 × 4 for color, the
            // padded sensor width.
            var bytes = new byte[lines * stride];
            Marshal.Copy(stripe.Data, bytes, 0, bytes.Length);
            return bytes;
        }

        [Fact]
        public void FindsOneCameraPerSimulationFileAndReportsItsSensorSize()
        {
            var service = s_service.Value;

            Assert.Equal("JalbeNix.SimuCam.Camera.dll", Path.GetFileName(service.AvailableDrivers.Single().FileName));
            Assert.Equal(new[] { "SC00000001", "SC00000002", "SC00000003" }, service.GetAttachedDevices().Select(d => d.SerialNumber));
            // Width rounded up to a multiple of 128, height at most 2048.
            Assert.Equal(new Size(256, GrayHeight), service.GetSensorSize("SC00000001"));
            Assert.Equal(new Size(256, 2048), service.GetSensorSize("SC00000002"));
            // A file without a supported image extension is listed but has no image.
            Assert.Throws<ArgumentException>(() => service.GetSensorSize("SC00000003"));
        }

        [Fact]
        public void SerialsFollowTheFileNames_WhenTheNumberingHasAGap()
        {
            // Written for this test only and deleted afterwards, so the other tests see the
            // original set of files.
            var file = Path.Combine(Directory.CreateDirectory("SimuCam").FullName, "SC00000005.png");
            WriteImage(file, GrayWidth, GrayHeight, true);
            try
            {
                var serials = s_service.Value.GetAttachedDevices().Select(d => d.SerialNumber).ToList();
                Assert.Contains("SC00000005", serials);
                Assert.DoesNotContain("SC00000004", serials);
                Assert.Equal(new Size(256, GrayHeight), s_service.Value.GetSensorSize("SC00000005"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GrayCameraDeliversAoiHighStripesCyclingThroughTheImage()
        {
            var camera = Open("SC00000001", 0);
            Assert.Equal("SC00000001", camera.SerialNumber);
            Assert.True(camera.IsGrayScale);
            Assert.Equal(DeviceType.Simulation, camera.DeviceType);

            // An AOI of 120 lines is centred on the 300-line sensor: its top is 300 / 2 − 60 = 90.
            camera.Settings.ApplyAoi(120, 0, out var height);
            Assert.Equal(120, height);
            Assert.Equal(new Rectangle(0, GrayHeight / 2 - 60, 256, 120), camera.Settings.Aoi);
            // With two buffers the stripe IDs alternate 0, 1, 0, 1.
            camera.InitializeImageMemory(2, height);
            camera.StartDevice();
            Assert.True(camera.DeviceStarted);

            for (var k = 0; k < 4; k++)
            {
                Assert.Equal(AcquisitionResult.Success, camera.WaitForImage(TimeSpan.FromSeconds(1), out var stripe));
                Assert.Equal(k % 2, stripe.ID);
                var bytes = Read(stripe, height, 256);
                foreach (var i in new[] { 0, 59, 60, 119 })
                {
                    var sourceLine = (k * height + i) % GrayHeight;
                    Assert.Equal(Pixel(0, sourceLine, 0), bytes[i * 256]);
                    Assert.Equal(Pixel(GrayWidth - 1, sourceLine, 0), bytes[i * 256 + GrayWidth - 1]);
                    // Column 255 lies past the 200-pixel image and stays 0.
                    Assert.Equal(0, bytes[i * 256 + 255]);
                }
                stripe.Unlock("test");
            }

            camera.StopDevice();
            Assert.False(camera.DeviceStarted);
            // UnlockAllBuffers frees the buffers; acquisition goes on after a new InitializeImageMemory.
            camera.UnlockAllBuffers();
            camera.InitializeImageMemory(2, height);
            Assert.Equal(AcquisitionResult.Success, camera.WaitForImage(TimeSpan.Zero, out var next));
            Assert.Equal(Pixel(0, 4 * height % GrayHeight, 0), Read(next, 1, 256)[0]);
            next.Unlock("test");
            s_service.Value.UnloadAllDevices();
        }

        [Fact]
        public void AcquisitionGoesOn_WhenImageMemoryIsReinitialisedWithFewerBuffers()
        {
            var camera = Open("SC00000001", 0);
            camera.Settings.ApplyAoi(120, 0, out var height);
            camera.InitializeImageMemory(2, height);
            for (var k = 0; k < 2; k++)
            {
                camera.WaitForImage(TimeSpan.Zero, out var stripe);
                stripe.Unlock("test");
            }

            // After reinitialising with one buffer, the stripe IDs start again at 0.
            camera.InitializeImageMemory(1, height);
            Assert.Equal(AcquisitionResult.Success, camera.WaitForImage(TimeSpan.Zero, out var next));
            Assert.Equal(0, next.ID);
            next.Unlock("test");
            s_service.Value.UnloadAllDevices();
        }

        [Fact]
        public void ColorCameraDeliversOpaqueBgraStripes()
        {
            var camera = Open("SC00000002", 1);
            Assert.Equal("SC00000002", camera.SerialNumber);
            Assert.False(camera.IsGrayScale);

            camera.Settings.ApplyAoi(16, 0, out var height);
            camera.InitializeImageMemory(1, height);
            Assert.Equal(AcquisitionResult.Success, camera.WaitForImage(TimeSpan.Zero, out var stripe));
            var bytes = Read(stripe, height, 256 * 4);
            stripe.Unlock("test");

            // Row 15 begins at byte 15 × 256 × 4, and its pixel 7 should read 22, 72, 122, 255.
            var line = 15 * 256 * 4;
            Assert.Equal(new[] { Pixel(7, 15, 0), Pixel(7, 15, 1), Pixel(7, 15, 2), (byte)255 }, bytes.Skip(line + 7 * 4).Take(4));
            // Beyond the image width the buffer stays black, made opaque.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, bytes.Skip(line + 200 * 4).Take(4));
            s_service.Value.UnloadAllDevices();
        }
        [Fact]
        public void UseSimArgumentListsOneCameraWithTheGivenWidth()
        {
            // Forces the lazy service so the images exist before the other domain reads them.
            Assert.NotNull(s_service.Value); // writes the simulation images
            // The parsed command line stays set for the process, so this runs in its own AppDomain.
            var domain = AppDomain.CreateDomain("usesim", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(StartWithUseSimArgument);
                // The width argument 1000 comes back rounded up to 1024, the next multiple of 128.
                Assert.Equal("SC00000001 {Width=1024, Height=2048}", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the new domain and passes its result back as a string through the domain's
        /// data slot.
        /// </summary>
        private static void StartWithUseSimArgument()
        {
            TestProgram.StartAsEntryAssembly();
            Arguments.Instance.AddArgument(TubeScanArguments.UseSim);
            // The arguments name the gray image file and a width of 1000.
            Arguments.Instance.EvaluateArguments(new[] { "/usesim", "SimuCam/SC00000001.png", "1000" });
            Assert.True(UseSimArg.UseSimulation);
            var service = new CameraService();
            // With the switch set, only one camera is listed, though the folder holds three.
            var serial = service.GetAttachedDevices().Single().SerialNumber;
            AppDomain.CurrentDomain.SetData("result", serial + " " + service.GetSensorSize(serial));
        }
    }
}
