using System.Drawing;
using System.Drawing.Imaging;
using Brilato.Core.SystemSettings;
using JalbeNix.PdfValidation.HorizontalDistortion;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.PdfValidation.Tests
{
    public class DistortionServiceTests
    {
        /// <summary>
        /// The service as the program joins it, without calibration data (no stripe cameras listed):
        /// an identity mapping over a 1000 pixel stripe of 0.1 mm per pixel.
        /// </summary>
        private static DistortionService Uncalibrated(DistortionOffsetSettings offsets)
        {
            var service = new DistortionService();
            Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", Fake.Plain(typeof(IStorage)));
            Fake.Service(ServiceType.SerialNumber, typeof(ISerialNumberService));
            Fake.Settings(SettingsType.WebViewing, typeof(IWebViewingSettings));
            Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting)).Answer("StripeWidthTotalNumberOfUsedPixels", 1000);
            Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("StripeCameraResolutionMM", 0.1);
            offsets.Register();
            SettingsService.Register();
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            return service;
        }

        [Fact]
        public void OutsidePositions_AddWallInstallationAndWebOffset_MirrorWhenMeasuredFromTheFront_AndConvertBack()
        {
            Isolated.Run(() =>
            {
                var offsets = new DistortionOffsetSettings { TubeScanWidthMM = 500, SledWallThicknessMM = 10, InstallationOffsetMM = 5, WebOffsetMM = 2 };
                var service = Uncalibrated(offsets);
                Assert.True(service.Calibrated);

                // Pixel 500 of 1000 lies at 499.5 * 0.1 mm inside the sled.
                Assert.Equal(49.95 + 17, service.GetAbsolutePositionOutsideMM(500), 6);
                Assert.Equal(500, service.GetAbsolutePositionOutsidePX(66.95), 6);

                offsets.MeasureFromFront = true;
                Assert.Equal(500 - 20 - 49.95 + 17, service.GetAbsolutePositionOutsideMM(500), 6);
                Assert.Equal(500, service.GetAbsolutePositionOutsidePX(447.05), 6);
                // Past the stripe the pixel is held at the last column.
                Assert.Equal(999, service.GetAbsolutePositionOutsidePX(0), 6);
            });
        }

        [Fact]
        public void Undistort_WritesTheImageIntoTheResult()
        {
            Isolated.Run(() =>
            {
                var service = Uncalibrated(new DistortionOffsetSettings());
                var camera = new Bitmap(1000, 2, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(camera))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 500, 0, 500, 2);
                }

                using (var result = service.Undistort(camera, true, true))
                {
                    Assert.Equal(new Size(1000, 2), result.Size);
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(100, 1).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), result.GetPixel(900, 1).ToArgb());
                    // Both edges of the last column map onto the right edge of the row, whose own
                    // last pixel is copied, not the first pixel of the next row.
                    Assert.Equal(Color.White.ToArgb(), result.GetPixel(999, 0).ToArgb());
                }
            });
        }
    }
}
