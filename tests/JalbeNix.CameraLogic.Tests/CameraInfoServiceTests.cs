/*
 * Tests of CameraInfoService as the Service helper builds it. The helper registers fake settings,
 * a status-message fake, an inspection fake that answers repeat data, and a hand-registered
 * statistics fake that answers the machine speed. It then constructs the service and initializes
 * the registry. One test fires acquired lines and checks the camera line, signal line, repeat,
 * speed and the start and stop events. The other adds stripe infos for two line ranges and checks
 * how queries find them and drop them.
 */
using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    public class CameraInfoServiceTests
    {
        /// <summary>
        /// The service as the program initializes it, with 8-line stripes and the last inspected
        /// repeat 2 starting at camera line 0, 10 lines long.
        /// </summary>
        private static CameraInfoService Service(RewindHandling rewindHandling = RewindHandling.Rewind)
        {
            Fake.Settings(SettingsType.FlashOffDetection, typeof(IFlashOffDetectionSettings));
            Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting)).Answer("CameraStripeHeight_lines", 8);
            Fake.Settings(SettingsType.IOControl, typeof(IIOControlSettings)).Answer("RewindHandling", rewindHandling);
            Fake.Settings(SettingsType.StripeCamera, typeof(IStripeCameraSettings));
            Fake.Settings(SettingsType.Placement, typeof(IPlacementSettings));
            Fake.Service(ServiceType.StatusMessage, typeof(IStatusMessageService));
            Fake.Service(ServiceType.Inspection, typeof(IInspectionService)).Answer("RepeatLines", 10.0)
                .Answer("LastInspectedRepeat", new InspectedRepeatInfo { RepeatIndex = 2, CameraLine = 0 });
            // AverageMachineSpeed_m_per_sec of 2.5 is the value CurrentSpeed is expected to
            // report.
            var statistics = Fake.Of(typeof(Brilato.Core.IStatisticsService), typeof(IInitializableService), typeof(Brilato.Core.IStatisticsInputService))
                .Answer("ServiceType", ServiceType.Statistics).Answer("AverageMachineSpeed_m_per_sec", 2.5);
            ((IService)statistics.Proxy).Register();
            var service = new CameraInfoService();
            Isolated.InitializeServices();
            return service;
        }

        [Fact]
        public void FireAcquiredLine_AdvancesCameraAndSignalLinesPerStripeAndMissedTrigger_AndStartsTheMachineOnce()
        {
            Isolated.Run(() =>
            {
                var service = Service();
                var started = new List<long>();
                var stopped = new List<long>();
                service.MachineStarted += (s, e) => started.Add(e.Info.StopCameraLine);
                service.MachineStopped += (s, e) => stopped.Add(e.Info.StopCameraLine);

                service.FireAcquiredLine(0, 1000, new StripeInfo[0]);
                service.FireAcquiredLine(1, 3000, new StripeInfo[0]);

                // MachineStarted fired only once across both calls.
                Assert.Equal(new long[] { 8 }, started);
                Assert.Equal(24, service.LastCameraStripe.StopCameraLine);
                Assert.Equal(24, service.LastCameraStripe.SignalLine);
                // Repeat 2 plus 24 lines of 10-line repeats.
                Assert.Equal(4.4, service.MaxCameraRepeat, 6);
                Assert.Equal(2.5, service.CurrentSpeed);

                Assert.True(service.FireMachineStopped());
                Assert.False(service.FireMachineStopped());
                Assert.Equal(new long[] { 24 }, stopped);
                Assert.False(service.MachineRunning);
            });
        }

        [Fact]
        public void StripeInfos_CoverTheLinesTheyWereAddedFor_AndAreDroppedOnceQueriedPast()
        {
            Isolated.Run(() =>
            {
                var service = Service();
                // The infos cover lines [0,8) and [8,16).
                service.AddStripeInfos(0, 8, new[] { new StripeInfo(StripeInfoType.TimeOut, 0) });
                service.AddStripeInfos(8, 8, new[] { new StripeInfo(StripeInfoType.MissedTrigger, 0) });

                // [4,8) overlaps the TimeOut range. [8,16) touches only the MissedTrigger range.
                Assert.True(service.HasStripeInfos(4, 4, StripeInfoType.TimeOut));
                Assert.False(service.HasStripeInfos(8, 8, StripeInfoType.TimeOut));
                Assert.Single(service.GetStripeInfos(0, 10));
                Assert.Equal(StripeInfoType.MissedTrigger, Assert.Single(service.GetStripeInfos(8, 8)).InfoType);
                Assert.Empty(service.GetStripeInfos(0, 8));
            });
        }
    }
}
