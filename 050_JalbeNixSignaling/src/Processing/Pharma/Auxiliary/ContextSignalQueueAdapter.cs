/*
 * Exposes a PharmaReverseStrategy's own queue through the ISignalQueueInternal interface and
 * forwards most calls unchanged to context.Queue. Consumer handling differs. RegisterConsumer
 * hands back the context's existing ConsumerID rather than creating one. RegisteredConsumers and
 * UnregisterConsumer throw NotSupportedException. GetNextSignal always returns null. The Queue
 * property is read again on every call, so the adapter follows whatever queue the context
 * currently holds.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;
using System;
using System.Collections.Generic;
using TubeContracts.Enums;

namespace JalbeNix.Signaling.Processing.Pharma.Auxiliary
{
    class ContextSignalQueueAdapter : ISignalQueueInternal
    {
        /// <summary>
        /// Each forwarding member dereferences this, so a null context makes those members throw
        /// NullReferenceException.
        /// </summary>
        private PharmaReverseStrategy m_context;

        public ContextSignalQueueAdapter(PharmaReverseStrategy context)
        {
            m_context = context;
        }

        public int Count
        {
            get
            {
                return m_context.Queue.Count;
            }
        }

        public uint RegisteredConsumers
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public bool IsEmpty
        {
            get
            {
                return m_context.Queue.IsEmpty;
            }
        }

        public void Add(ISignal signal)
        {
            m_context.Queue.Add(signal);
        }

        public ISignal CreateSignal(int repeat, int image, SignalTypes types)
        {
            return m_context.Queue.CreateSignal(repeat, image, types);
        }

        public ISignal CreateImmediateSignal(SignalTypes types)
        {
            return m_context.Queue.CreateImmediateSignal(types);
        }

        public ISignal[] GetSignals(int repeat, int count = 1)
        {
            return m_context.Queue.GetSignals(repeat, count);
        }

        public void Remove(SignalTypes types)
        {
            m_context.Queue.Remove(types);
        }

        public void RemoveAll()
        {
            m_context.Queue.RemoveAll();
        }

        public void Remove(double to)
        {
            m_context.Queue.Remove(to);
        }

        public InspectionSignal[] RemoveConsumed()
        {
            return m_context.Queue.RemoveConsumed();
        }

        public InspectionSignal[] GetSignals(double to, uint consumer, out InspectionSignal next, bool consumeSkipped = true)
        {
            return m_context.Queue.GetSignals(to, consumer, out next, consumeSkipped);
        }

        public InspectionSignal[] GetStartedSignals(uint consumer)
        {
            return m_context.Queue.GetStartedSignals(consumer);
        }

        public uint RegisterConsumer()
        {
            // Every caller receives the context's ConsumerID, and no new consumer bit is
            // allocated.
            return m_context.ConsumerID;
        }

        public void UnregisterConsumer(uint flag)
        {
            throw new NotSupportedException();
        }

        public InspectionSignal GetNextSignal(InspectionSignal current, uint consumer)
        {
            // Returns null whatever current and consumer are, without asking the queue.
            return null;
        }
    }
}
