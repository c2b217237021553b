/*
 * Two xUnit tests that write into real native pixel buffers, so they run only where
 * PresentationCore loads. Each body runs on its own thread through Isolated.Run. It registers fake
 * settings and services with canned answers and calls Isolated.InitializeServices before the code
 * under test reads them. The first test saves a reference bitmap into the config directory and
 * reads back the gains that WhiteBalanceSettings writes into a 2×1 buffer. The second fills a ring
 * buffer bright and then dark, fires acquired lines at CameraInfoService, and checks its stripe
 * and signal-line counts.
 */
using System.Drawing;
using System.IO;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using Native;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    /// <summary>
    /// Jobs that go through ExclusiveNativeBuffer (needs WPF, so they are skipped under Mono).
    /// </summary>
    public class BufferTests
    {
        /// <summary>
        /// BufferFact sets Skip when the PresentationCore type cannot be resolved, so the test is
        /// reported as skipped rather than failing to load ExclusiveNativeBuffer.
        /// </summary>
        [BufferFact]
        public void WhiteBalance_TurnsTheCamerasReferenceImageIntoGainsOfAverageTimesMultiplierByPixel()
        {
            Isolated.Run(() =>
            {
                // Settings registered without any Answer return type defaults for every member,
                // except Initialized, which the fake answers as true.
                Fake.Settings(SettingsType.WebViewing, typeof(IWebViewingSettings));
                Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting));
                // The divider 4 turns the multiplier into 16, and the averages 200, 100 and 50 are
                // the numerators of the red, green and blue gains: for example, red gain = 200 ×
                // 16 / red value.
                Fake.Settings(SettingsType.StripeCamera, typeof(IStripeCameraSettings)).Answer("WhiteBalanceShiftDivider", 4)
                    .Answer("WhiteBalRedAverage", 200).Answer("WhiteBalGreenAverage", 100).Answer("WhiteBalBlueAverage", 50);
                Isolated.InitializeServices();
                // Model M1 and serial S1 form the reference file name saved below.
                var camera = Fake.Of(typeof(IAcquisitionDevice)).Answer("Model", "M1").Answer("SerialNumber", "S1");
                using (var reference = new Bitmap(2, 1))
                {
                    // Pixel 0 is exactly one half of the averages, so each channel's gain comes
                    // out at 32. Pixel 1 has a red of 1, which drives its red gain to 3200 and so
                    // into the 255 cap.
                    reference.SetPixel(0, 0, Color.FromArgb(100, 50, 25));
                    reference.SetPixel(1, 0, Color.FromArgb(1, 255, 200));
                    // The bitmap is saved and disposed before CalculateWhiteBalanceBuffer looks
                    // for WhiteBalance_<Model>_Stripe_<Serial>.bmp in the config directory that
                    // Isolated.Run set.
                    reference.Save(Path.Combine(AuxiliaryFunctions.IO.Directories.PathConfig, "WhiteBalance_M1_Stripe_S1.bmp"));
                }
                var settings = WhiteBalanceSettings.Instance;
                using (var buffer = new ExclusiveNativeBuffer("WhiteBalance", 2, 1))
                {
                    settings.CalculateWhiteBalanceBuffer((IAcquisitionDevice)camera.Proxy, buffer, settings.Multiplier);

                    // Multiplier 128 >> (7 - 4) = 16: 200*16/100, 100*16/50, 50*16/25 = 32 each;
                    // gains are capped at 255 and rounded (3200/1, 1600/255 = 6.3, 800/200 = 4).
                    Assert.Equal(new uint[] { 0x202020, 0xFF0604 }, new[] { Pixel(buffer, 0), Pixel(buffer, 1) });
                }
            });
        }

        /// <summary>
        /// Reads pixel x as one 32-bit word from the native memory. The expected 0xFF0604 shows red
        /// in bits 16–23, green in 8–15 and blue in 0–7.
        /// </summary>
        private static unsafe uint Pixel(ExclusiveNativeBuffer buffer, int x) => ((uint*)buffer.MemoryPtr.ToPointer())[x];

        [BufferFact]
        public void PharmaMode_ADarkStripeCountsTheSignalLinesBackwards()
        {
            Isolated.Run(() =>
            {
                // The fill values 255 and 0 used below lie on either side of this threshold of 50.
                Fake.Settings(SettingsType.FlashOffDetection, typeof(IFlashOffDetectionSettings)).Answer("BlackThreshold", 50);
                Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting)).Answer("CameraStripeHeight_lines", 8)
                    .Answer("StripeWidthTotalNumberOfUsedPixels", 64);
                // Pharma rewind handling is the mode whose backward signal-line counting this test
                // checks.
                Fake.Settings(SettingsType.IOControl, typeof(IIOControlSettings)).Answer("RewindHandling", RewindHandling.Pharma);
                Fake.Settings(SettingsType.StripeCamera, typeof(IStripeCameraSettings));
                Fake.Settings(SettingsType.Placement, typeof(IPlacementSettings));
                var status = Fake.Service(ServiceType.StatusMessage, typeof(IStatusMessageService));
                Fake.Service(ServiceType.Inspection, typeof(IInspectionService)).Answer("RepeatLines", 100.0);
                // Statistics is built with Fake.Of and registered by hand because it needs three
                // interfaces, which Fake.Service does not offer.
                var statistics = Fake.Of(typeof(IStatisticsService), typeof(IInitializableService), typeof(IStatisticsInputService))
                    .Answer("ServiceType", ServiceType.Statistics).Answer("AccumulatedMasterLines", 8L);
                ((IService)statistics.Proxy).Register();
                var service = new CameraInfoService();
                Isolated.InitializeServices();
                using (var ring = new ExclusiveNativeBuffer("Ring", 64, 16, 4, true))
                {
                    // The service reads stripe pixels through tsMemory.Instance, so the ring must
                    // be installed there before any line is fired.
                    tsMemory.Instance = new tsMemory { StripedBitmapRingBuffer = ring };

                    // Two bright stripes followed by one dark one. Each fired line adds an 8-line
                    // stripe, so the camera line ends at 3 × 8 = 24.
                    ring.Fill(255);
                    service.FireAcquiredLine(0, 0, new StripeInfo[0]);
                    service.FireAcquiredLine(0, 0, new StripeInfo[0]);
                    ring.Fill(0);
                    service.FireAcquiredLine(0, 0, new StripeInfo[0]);

                    Assert.Equal(24, service.LastCameraStripe.StopCameraLine);
                    // The signal line stops at 8 instead of 24, and the status fake records a
                    // Reversing message.
                    Assert.Equal(8, service.LastCameraStripe.SignalLine);
                    Assert.False(service.LastCameraStripe.Flashed);
                    // The fake prints ints of 9 or less in decimal, so the argument 5 appears as
                    // "5" and not in hex.
                    Assert.Contains("SetText(Reversing, 5)", status.Calls);
                    // Camera line 20 lies in the backward region from line 16: 15 + 17 - 20.
                    Assert.Equal(12, service.QuerySignalLine(20));
                }
            });
        }
    }
}
