/*
 * Extends the public queue with per-consumer bookkeeping: consumers register for a uint ID, fetch
 * signals and started signals by that ID, and consumed signals are removed, alongside removal by
 * position.
 */
using System.Collections.Generic;

using TubeContracts;

using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Signals;

namespace JalbeNix.Signaling.Queue{
    interface ISignalQueueInternal : ISignalQueue{
        bool IsEmpty { get; }

        uint RegisteredConsumers { get; }

        void Remove(double to);

        InspectionSignal[] RemoveConsumed();

        InspectionSignal[] GetSignals(double to, uint consumer, out InspectionSignal next, bool consumeSkipped = true);

        InspectionSignal[] GetStartedSignals(uint consumer);

        uint RegisterConsumer();

        void UnregisterConsumer(uint flag);

        InspectionSignal GetNextSignal(InspectionSignal current, uint consumer);
    }
}
