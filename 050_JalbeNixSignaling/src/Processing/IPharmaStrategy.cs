using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;

namespace JalbeNix.Signaling.Processing
{
    /// <summary>
    /// The context shared by pharma states: the pins, the linked slow-down and final-stop
    /// strategies, and the queue consumer.
    /// </summary>
    internal interface IPharmaStrategy
    {
        IPharmaStrategyState CurrentState { get; set; }

        NLog.Logger Log{ get; }

        // Current stop signal.
        InspectionSignal StopSignal { get; set; }

        // The signal queue
        ISignalQueueInternal Queue { get; }

        // SlowDown IO
        IIOStrategy SlowDownPin { get; }

        // FinalStop IO
        IIOStrategy FinalStopPin { get; }

        // Reverse IO
        IIOStrategy ReversePin { get; }

        // Our FinalStop strategy
        ISignalStrategy AssociatedFinalStop { get; }

        // Our SlowDown strategy
        ISignalStrategy AssociatedSlowDown { get; }

        // The consumer in the queue
        uint ConsumerID { get; }
        
        /// <summary>
        /// Called when the machine stops, with the signals reached and the signals started at that
        /// point.
        /// </summary>
        int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals);
    }
}
