/*
 * Keeps line counters that several threads update. Delivered stripe lines and processed repeat
 * lines are added with Interlocked operations. The speed measurement keeps its own line count
 * together with a stopwatch under a lock, so both are reset and read as a pair. The lag between
 * delivered and processed lines is checked against the ring buffer size in the inspection
 * settings.
 */
using System;
using System.Diagnostics;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace Brilato.Core.Services
{
    /// <summary>
    /// Counts the camera lines the stripe cameras deliver and those the repeat processing has
    /// finished, and measures the machine speed from the delivered lines over time.
    /// </summary>
    public class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// Guards m_SpeedLines and m_SpeedWatch together, so a speed reading never pairs a
        /// restarted watch with an old line count.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Runs from construction, so the first average covers the time since the service was
        /// created unless it is reset.
        /// </summary>
        private readonly Stopwatch m_SpeedWatch = Stopwatch.StartNew();
        private long m_SpeedLines;
        private long m_AccumulatedMasterLines;
        private long m_ProcessedLines;
        /// <summary>
        /// Grows with each processed repeat, like m_ProcessedLines, but only this counter is zeroed
        /// by ResetCurrentLastProcessedLinesCounters.
        /// </summary>
        private long m_CurrentLastProcessedLines;
        private long m_LinesWaitingForBeeingProcessed;

        public StatisticsService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.Statistics;

        public long AccumulatedMasterLines => System.Threading.Interlocked.Read(ref m_AccumulatedMasterLines);

        public long ProcessedLines => System.Threading.Interlocked.Read(ref m_ProcessedLines);

        public long CurrentLastProcessedLines => System.Threading.Interlocked.Read(ref m_CurrentLastProcessedLines);

        public long LinesWaitingForBeeingProcessed
        {
            get { return System.Threading.Interlocked.Read(ref m_LinesWaitingForBeeingProcessed); }
            set { System.Threading.Interlocked.Exchange(ref m_LinesWaitingForBeeingProcessed, value); }
        }

        /// <summary>
        /// Example: 12000 delivered and 9000 processed lines give a lag of 3000.
        /// </summary>
        public long LineLag => AccumulatedMasterLines - ProcessedLines;

        /// <summary>
        /// The lag reaches half the ring buffer: stripes not processed yet may be overwritten.
        /// </summary>
        public bool SystemOverloaded => LineLag > ((IInspectionSettings)ServiceExtensions.Settings[SettingsType.Inspection]).StripedBitmapRingBufferLines / 2;

        public bool LEDSet { get; set; }

        /// <summary>
        /// Camera lines per second over the time since the last reset, times the line height.
        /// </summary>
        public double AverageMachineSpeed_m_per_sec
        {
            get
            {
                lock (m_Lock)
                {
                    var seconds = m_SpeedWatch.Elapsed.TotalSeconds;
                    var millimetresPerLine = ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).StripeCameraResolutionMM;
                    // Example: 20000 lines at 0.1 mm per line over 4 seconds give 20000 * 0.1 /
                    // 1000 / 4 = 0.5 m/s. A zero elapsed time returns 0 instead of dividing by it.
                    return seconds <= 0 ? 0 : m_SpeedLines * millimetresPerLine / 1000.0 / seconds;
                }
            }
        }

        public void NewStripeArrived(CamLineCounters stripe)
        {
            System.Threading.Interlocked.Add(ref m_AccumulatedMasterLines, stripe.Length);
            lock (m_Lock)
            {
                m_SpeedLines += stripe.Length;
            }
        }

        public void RepeatProcessed(int lines)
        {
            System.Threading.Interlocked.Add(ref m_ProcessedLines, lines);
            System.Threading.Interlocked.Add(ref m_CurrentLastProcessedLines, lines);
        }

        public void SynchroniseStatisticCounters(int numberOfStripeCameras)
        {
            // Sets the delivered count to the processed count, so LineLag starts again from 0.
            System.Threading.Interlocked.Exchange(ref m_AccumulatedMasterLines, ProcessedLines);
            LinesWaitingForBeeingProcessed = 0;
        }

        public void ResetAverageMachineSpeedStatistic()
        {
            lock (m_Lock)
            {
                m_SpeedLines = 0;
                // Restart zeros the elapsed time together with the line count.
                m_SpeedWatch.Restart();
            }
        }

        public void ResetCurrentLastProcessedLinesCounters()
        {
            System.Threading.Interlocked.Exchange(ref m_CurrentLastProcessedLines, 0);
        }
    }
}
