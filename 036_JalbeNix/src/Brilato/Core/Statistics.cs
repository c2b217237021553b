namespace Brilato.Core
{
    using TubeContracts.Infrastructure;

    /// <summary>
    /// Machine statistics (ServiceType.Statistics): the camera lines processed by the repeat
    /// processing against those delivered, and the machine speed.
    /// </summary>
    public interface IStatisticsService : IService, IStatisticsInputService
    {
        /// <summary>
        /// Camera lines the repeat processing has finished.
        /// </summary>
        long ProcessedLines { get; }

        /// <summary>
        /// Camera lines processed since the last reset of that counter.
        /// </summary>
        long CurrentLastProcessedLines { get; }

        new long LinesWaitingForBeeingProcessed { get; set; }

        /// <summary>
        /// Camera lines delivered but not processed yet.
        /// </summary>
        long LineLag { get; }

        /// <summary>
        /// The processing lags so far behind that the ring buffer may be overwritten.
        /// </summary>
        bool SystemOverloaded { get; }

        /// <summary>
        /// The lag LED of the main window is lit.
        /// </summary>
        bool LEDSet { get; set; }

        void RepeatProcessed(int lines);

        void ResetCurrentLastProcessedLinesCounters();
    }

    /// <summary>
    /// Counts fed by the stripe camera thread.
    /// </summary>
    public interface IStatisticsInputService
    {
        /// <summary>
        /// Camera lines the master camera has delivered since the counters were last reset.
        /// </summary>
        long AccumulatedMasterLines { get; }

        long LinesWaitingForBeeingProcessed { get; }

        double AverageMachineSpeed_m_per_sec { get; }

        /// <summary>
        /// A grab cycle of the stripe cameras was stored.
        /// </summary>
        void NewStripeArrived(CamLineCounters stripe);

        /// <summary>
        /// The cameras (re)start: the delivered lines are counted again from the processed ones.
        /// </summary>
        void SynchroniseStatisticCounters(int numberOfStripeCameras);

        void ResetAverageMachineSpeedStatistic();
    }
}
