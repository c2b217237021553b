using System;
using System.Threading;

namespace TubeSystem
{
    /// <summary>
    /// Base for the per-role thread factories. Each CreateThread call takes the next sequence
    /// number under a lock, captures the caller's SynchronizationContext, and applies the
    /// subclass's name, priority and background flag. The threads are returned unstarted.
    /// nqBaseThread updates the running count under the same lock as each thread enters and leaves
    /// its body.
    /// </summary>
    public abstract class nqThreadFactory
    {
        protected int threadID;
        protected string threadName;
        /// <summary>
        /// If a subclass does not set this, it stays at default(ThreadPriority), which is Lowest.
        /// </summary>
        protected ThreadPriority threadPriority;
        protected bool threadIsBackground;

        private Object locker = new Object();
        public int runningThreadsCount;

        public nqThread CreateThread(nqThreadBody threadBody)
        {
            lock (locker)
            {
                ++threadID;
                // SynchronizationContext.Current is null on a thread without a context, and the
                // new thread then gets null as well.
                return new nqThread( this, System.Threading.SynchronizationContext.Current, threadID, threadBody ) {
                    Name = threadName,
                    Priority = threadPriority,
                    IsBackground = threadIsBackground
                };
            }
        }
        public nqThread CreateThread(nqThreadBody threadBody, nqThreadStop stop)
        {
            lock (locker)
            {
                ++threadID;
                return new nqThread( this, System.Threading.SynchronizationContext.Current, threadID, threadBody, stop ) {
                    Name = threadName,
                    Priority = threadPriority,
                    IsBackground = threadIsBackground
                };
            }
        }
        protected internal void IncrementRunningThreadCount()
        {
            lock (locker)
            {
                ++runningThreadsCount;
            }
        }
        protected internal void DecrementRunningThreadCount()
        {
            lock (locker)
            {
                --runningThreadsCount;
            }
        }
        /// <summary>
        /// Reads the field without taking the lock.
        /// </summary>
        public int RunningThreadsCount { get { return runningThreadsCount; } }
    }
}
