using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using Xunit;

namespace JalbeNix.Vision.Tests
{
    public class DelayedWriterTests
    {
        /// <summary>Hardware settings; only MinSignalLengthMicros is read by the writer.</summary>
        private class PlacementSettings : ISettings, IPlacementSettings
        {
            private int m_minSignalLengthMicros;
            public IEnumerable<SettingsType> Types => new[] { SettingsType.Hardware };
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            public int MinSignalLengthMicros
            {
                get { return m_minSignalLengthMicros; }
                set { m_minSignalLengthMicros = value; PropertyChanged(this, new PropertyChangedEventArgs(nameof(MinSignalLengthMicros))); }
            }

            public int CameraToDefect { get; set; }
            public long CameraToDefectLines => 0;
            public double CameraToDefectRepeats => 0;
            public int CameraToTarget { get; set; }
            public long CameraToTarget_lines => 0;
            public double CameraToTarget_repeats => 0;
            public double QLinkRewinderSyncOffset => 0;
            public double RepeatHeight => 0;
            public int HoldBeforeStop_mm { get; set; }
            public int ResumeAfterStart_mm { get; set; }
            public int ResumeAfterStart_repeats => 0;
            public int DefectSignalDuration_stripes { get; set; }
            public double LineHeight => 0;
            public int AlarmSignalDuration_ms => 0;
            public int AlarmSignalDuration_s { get; set; }
            public int SignalDurationLines => 0;
            public int MaxSpeed_mpmin { get; set; }
            public int DecelTime_s { get; set; }
            public double DecelerationDistance_mm => 0;
            public double SlowDownSpeed_mpmin { get; set; }
            public int SlowDownDistance_mm { get; set; }
            public int StartSlowDownDistance_mm { get; set; }
            public int StartReinspectionBeforeDefect_repeats { get; set; }
            public bool PharmaSlowDownAtFirstDefect { get; set; }
            public bool PharmaStopInspectionAtFirstDefect { get; set; }
            public bool PharmaAccelerateOnReverse { get; set; }
            public int DefectRepeatAccumulation { get; set; }
            public double QLinkDefectOffsetRepeats { get; set; }
            public int NewStopSignalOnlyAfterMachineStopDistanceLimit_mm { get; set; }
            public bool NewStopSignalOnlyAfterMachineStop { get; set; }
            public bool UseBrakingCurve { get; set; }
            public int PharmaForwardReverseRepeats { get; set; }
            public bool ClearSlowDownOnRisingFinalStop => false;
            public void SubscribeToRewinder() { }
        }

        [Fact]
        public void WritesKeepTheConfiguredMinimumGapAndFollowSettingChanges()
        {
            var settings = new PlacementSettings { MinSignalLengthMicros = 1000000 };
            settings.Register();
            var written = new List<byte[]>();
            var times = new List<long>();
            var writer = new DelayedWriter(data => { written.Add(data); times.Add(Stopwatch.GetTimestamp()); });
            // The gap is kept between the writer's own counter reads; 1 ms is left for the calls around it.
            var minGap = 999 * Stopwatch.Frequency / 1000;

            writer.Write(new byte[] { 1 });
            writer.Write(new byte[] { 2 });
            writer.Write(new byte[] { 3 });

            Assert.Equal(new byte[] { 1, 2, 3 }, written.ConvertAll(d => d[0]));
            Assert.True(times[1] - times[0] >= minGap && times[2] - times[1] >= minGap);

            settings.MinSignalLengthMicros = 0;
            writer.Write(new byte[] { 4 });
            Assert.True(times[3] - times[2] < minGap);
        }
    }
}
