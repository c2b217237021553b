/*
 * A queue that never holds anything. It reports a count of zero, no consumers and IsEmpty as true.
 * It ignores every add, remove and unregister call and hands out consumer ID 0.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;
using TubeContracts.Enums;

namespace JalbeNix.Signaling.Processing.Pharma.Auxiliary
{
    class NullSignalQueue : ISignalQueueInternal
    {
        public uint RegisterConsumer()
        {
            return 0;
        }

        public uint RegisteredConsumers
        {
            get { return 0; }
        }

        public int Count
        {
            get { return 0; }
        }

        public bool IsEmpty
        {
            get { return true; }
        }

        public void Add(ISignal signal)
        {
        }

        public ISignal CreateSignal(int repeat, int image, SignalTypes types)
        {
            // Signal creation yields null, so callers must check the result before using it.
            return null;
        }

        public ISignal CreateImmediateSignal(SignalTypes types)
        {
            return null;
        }

        public InspectionSignal[] GetSignals(double to, uint consumer, out InspectionSignal next, bool consumeSkipped)
        {
            next = null;
            // Both the returned array and next are null here, not empty, so callers must
            // null-check before iterating.
            return null;
        }

        public ISignal[] GetSignals(int repeat, int count = 1)
        {
            return null;
        }

        public void Remove(double to)
        {
        }

        public void Remove(SignalTypes types)
        {
        }

        public void RemoveAll()
        {
        }

        public InspectionSignal[] RemoveConsumed()
        {
            // Unlike GetSignals, RemoveConsumed and GetStartedSignals return empty arrays, so
            // their results can be iterated directly.
            return new InspectionSignal[] { };
        }

        public void UnregisterConsumer(uint flag)
        {
        }

        public InspectionSignal[] GetStartedSignals(uint consumer)
        {
            return new InspectionSignal[0];
        }

        public InspectionSignal GetNextSignal(InspectionSignal current, uint consumer)
        {
            return null;
        }
    }
}
