namespace Brilato.Core
{
    using TubeContracts.Infrastructure;

    /// <summary>
    /// Machine statistics (ServiceType.Statistics).
    /// </summary>
    public interface IStatisticsService : IService
    {
        double AverageMachineSpeed_m_per_sec { get; }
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
    }
}
