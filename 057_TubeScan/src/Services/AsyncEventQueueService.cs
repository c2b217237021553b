/*
 * Runs queued actions in arrival order on a single background thread. Enqueue and EnqueueWait add
 * to an unbounded blocking collection that Run drains. Stop closes the collection, so Run finishes
 * the actions still queued and then ends.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using JalbeNix.ServiceRegistry;
using NLog;
using TubeContracts.Infrastructure;

namespace TubeScan.Services
{
    /// <summary>
    /// Runs queued actions one after the other on a background thread, so a caller never waits
    /// for a slow listener. After Stop no action is accepted.
    /// </summary>
    public class AsyncEventQueueService : IAsyncEventQueueService, IService
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly Thread m_Worker;

        public AsyncEventQueueService()
        {
            m_Worker = new Thread(Run) { IsBackground = true, Name = "AsyncEventQueue" };
            m_Worker.Start();
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.AsyncEventQueue;

        public bool Enqueue(Action action)
        {
            try
            {
                // The collection has no bound, so TryAdd fails only after Stop; it then throws,
                // and that is reported as false.
                return m_Queue.TryAdd(action);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Queues the action and waits until it ran.
        /// </summary>
        public bool EnqueueWait(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                // Setting the event in finally releases the waiter even when the action throws.
                // Calling this from inside a queued action waits forever, because the worker is
                // busy running the caller.
                if (!Enqueue(() => { try { action(); } finally { done.Set(); } }))
                {
                    return false;
                }
                done.Wait();
                return true;
            }
        }

        public bool Stop()
        {
            m_Queue.CompleteAdding();
            // Returns false when the remaining actions take longer than five seconds.
            return m_Worker.Join(TimeSpan.FromSeconds(5));
        }

        private void Run()
        {
            foreach (var action in m_Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Catching here keeps the worker alive for the actions that follow.
                    log.Error(e, "Queued action failed.");
                }
            }
        }
    }
}
