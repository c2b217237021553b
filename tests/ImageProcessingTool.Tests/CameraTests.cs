using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using Native.Tests;
using TubeContracts.Configuration;
using Xunit;

namespace ImageProcessingTool.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// The camera thread reads the service registry and the settings from its own thread. Under
        /// the test runner both are per thread, so the instances of the test thread are made the
        /// shared ones, as in the program.
        /// </summary>
        private static void ShareRegistries(bool share)
        {
            var registry = typeof(ServiceExtensions).Assembly.GetType("JalbeNix.ServiceRegistry.ServiceRegistry");
            registry.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, share ? registry.GetProperty("Instance").GetValue(null) : null);
            var settings = typeof(SettingsService);
            settings.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, share ? settings.GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) : null);
        }

        /// <summary>
        /// The simulation camera (051, beside the test program, its image in SimuCam) as the one
        /// stripe camera of the hardware settings, through the vision interface.
        /// </summary>
        [BufferFact]
        public void CameraThreadStartsWithTheSimulationCamera()
        {
            TestProgram.StartAsEntryAssembly();
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ipt041_" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                Directory.CreateDirectory("SimuCam");
                using (var bitmap = new Bitmap(256, 64, PixelFormat.Format32bppArgb))
                    bitmap.Save(Path.Combine("SimuCam", "SC00000001.png"), ImageFormat.Png);
                Program.RegisterServices();
                ((CameraSettings)ServiceExtensions.Settings[SettingsType.Camera]).VisionInterfaceEnabled = true;
                ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).CameraSerialNumbers[0] = "SC00000001";
                var stripeCamera = (StripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera];
                stripeCamera.StripeCameraSensorWidthPX = 256;
                stripeCamera.StripeCameraSensorHeightPX = 64;
                ShareRegistries(true);

                // The cameras are listed only once the camera thread has started.
                Assert.Equal("SC00000001", Assert.Single(Camera.Cameras).SerialNumber);
                Camera.ExitAllCameras();
            }
            finally
            {
                ShareRegistries(false);
                Environment.CurrentDirectory = old;
            }
        }
    }
}
