/*
 * Runs queued actions on background threads that get an adjustable priority, or falls back to
 * other ways of running them. A pool of its own is used only when the maximum thread count is
 * non-zero and either own threads are forced or the priority is not Normal. Such a pool starts
 * with one thread and grows lazily: after a worker finishes an action and work is still queued, it
 * tries to add a thread, up to the maximum. Workers consume one shared blocking queue until
 * Dispose cancels them. Each worker then removes itself from the thread list, and Dispose waits
 * for every listed worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Threadpool with adjustable thread priority
    /// </summary>
    public class PrioThreadPool : IDisposable
    {
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private ThreadPriority m_Prio;
        private readonly int m_MaxThreadCount = 0;
        private string m_Name;
        private BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private List<System.Threading.Thread> m_Threads = new List<System.Threading.Thread>();
        private CancellationTokenSource m_Cancellation = new CancellationTokenSource();
        private readonly bool m_ForceOwnThreads;
        private bool UseOwnPool => m_MaxThreadCount != 0 && (m_ForceOwnThreads || m_Prio != ThreadPriority.Normal);

        public PrioThreadPool(ThreadPriority prio, string name, bool forceOwnThreads = false, int maxThreadCount = -1)
        {
            m_ForceOwnThreads = forceOwnThreads;
            m_Name = name;
            m_Prio = prio;
            if (maxThreadCount < 0)
                m_MaxThreadCount = 2 * Environment.ProcessorCount / 3; // leave some extra space
            else
                m_MaxThreadCount = maxThreadCount;

            if (UseOwnPool)
                CreateThread();
        }

        private void CreateThread()
        {
            bool success = false;
            System.Threading.Thread thread;
            try
            {
                // A zero timeout means a caller that finds the list locked simply skips creating a
                // thread, so growth is opportunistic and never blocks a worker.
                Monitor.TryEnter(m_Threads, 0, ref success);
                if (!success || m_Threads.Count >= m_MaxThreadCount)
                    return;
                thread = new System.Threading.Thread(Dequeue)
                {
                    Priority = m_Prio,
                    IsBackground = true,
                    Name = $@"{m_Name}_{m_Threads.Count}"
                };
                m_Threads.Add(thread);
                thread.Start();
            }
            finally
            {
                if (success)
                    Monitor.Exit(m_Threads);
            }
        }

        public void SetPriority(ThreadPriority prio)
        {
            if (prio == m_Prio) return;
            m_Prio = prio;
            // Switching away from Normal can turn an unthreaded pool into an own pool, so the
            // first worker is started here.
            if (UseOwnPool && m_Threads.Count == 0)
            {
                CreateThread();
            }

            lock (m_Threads)
            {
                foreach (var thread in m_Threads)
                {
                    // A failure on one thread is swallowed, so the remaining threads still get the
                    // new priority.
                    try
                    {
                        thread.Priority = prio;
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void Run(Action action)
        {
            if (UseOwnPool)
            {
                m_Queue.Add(action);
            }
            else if (m_MaxThreadCount != 0)
            {
                // With Normal priority and no forcing, the shared .NET thread pool runs the action
                // and the priority is not applied.
                Task.Run(action);
            }
            else
            {
                action();
            }
        }

        private void Dequeue()
        {
            var ctok = m_Cancellation.Token;
            try
            {
                // Blocks while the queue is empty and ends by throwing OperationCanceledException
                // once Dispose cancels the token; that exception is treated as a normal exit.
                foreach (var action in m_Queue.GetConsumingEnumerable(ctok))
                {
                    action();
                    if (m_Threads.Count < m_MaxThreadCount && m_Queue.Count > 0)
                        CreateThread();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                log.Error(e, @"Error executing task.");
                // Rethrowing ends this worker; the finally below still removes it, so the count
                // again reflects only live workers.
                throw;
            }
            finally
            {
                lock (m_Threads)
                    m_Threads.Remove(System.Threading.Thread.CurrentThread);
            }
        }

        public void Dispose()
        {
            List<System.Threading.Thread> threads;
            // Cancel and snapshot together under the lock, then join outside it, because each
            // exiting worker needs this lock in its finally to remove itself, and joining while
            // holding the lock would deadlock.
            lock (m_Threads)
            {
                m_Cancellation.Cancel();
                threads = new List<System.Threading.Thread>(m_Threads);
            }

            foreach (var thread in threads)
            {
                // Waits for a running action to finish; queued actions that have not started are
                // not run.
                thread.Join();
            }
        }
    }
}
