using System.Diagnostics;
using System.Threading;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace TubeCalibration.Services
{
    /// <summary>
    /// Counts the camera lines the stripe cameras deliver and measures the web speed from them.
    /// The calibration tool inspects no repeats, so no line is ever processed or waiting.
    /// </summary>
    class StatisticsService : IStatisticsService
    {
        private readonly object m_Lock = new object();
        private readonly Stopwatch m_SpeedWatch = Stopwatch.StartNew();
        private long m_SpeedLines;
        private long m_AccumulatedMasterLines;
        private long m_ProcessedLines;
        private long m_CurrentLastProcessedLines;

        public StatisticsService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.Statistics;

        public long AccumulatedMasterLines => Interlocked.Read(ref m_AccumulatedMasterLines);

        public long ProcessedLines => Interlocked.Read(ref m_ProcessedLines);

        public long CurrentLastProcessedLines => Interlocked.Read(ref m_CurrentLastProcessedLines);

        public long LinesWaitingForBeeingProcessed { get; set; }

        public long LineLag => 0;

        public bool SystemOverloaded => false;

        public bool LEDSet { get; set; }

        /// <summary>
        /// Camera lines per second since the last reset, times the line height.
        /// </summary>
        public double AverageMachineSpeed_m_per_sec
        {
            get
            {
                lock (m_Lock)
                {
                    var seconds = m_SpeedWatch.Elapsed.TotalSeconds;
                    var millimetresPerLine = ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).StripeCameraResolutionMM;
                    return seconds <= 0 ? 0 : m_SpeedLines * millimetresPerLine / 1000.0 / seconds;
                }
            }
        }

        public void NewStripeArrived(CamLineCounters stripe)
        {
            Interlocked.Add(ref m_AccumulatedMasterLines, stripe.Length);
            lock (m_Lock)
            {
                m_SpeedLines += stripe.Length;
            }
        }

        public void RepeatProcessed(int lines)
        {
            Interlocked.Add(ref m_ProcessedLines, lines);
            Interlocked.Add(ref m_CurrentLastProcessedLines, lines);
        }

        public void SynchroniseStatisticCounters(int numberOfStripeCameras)
        {
            Interlocked.Exchange(ref m_AccumulatedMasterLines, ProcessedLines);
        }

        public void ResetAverageMachineSpeedStatistic()
        {
            lock (m_Lock)
            {
                m_SpeedLines = 0;
                m_SpeedWatch.Restart();
            }
        }

        public void ResetCurrentLastProcessedLinesCounters()
        {
            Interlocked.Exchange(ref m_CurrentLastProcessedLines, 0);
        }
    }
}
