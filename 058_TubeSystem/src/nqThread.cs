/*
 * Wraps a Thread so the owning factory can count how many of its threads are running a body. The
 * optional stop callback runs on the same thread after the body. nqThread sets the creator's
 * SynchronizationContext on the new thread before the body and before the stop callback. The
 * termination helpers join with a timeout; a thread that does not end in time is logged and
 * reported through CrashDiagnostic.NotifyAndTerminate.
 */
using System;
using System.Threading;
using NLog;
using JalbeNix.ServiceRegistry;

namespace TubeSystem
{
    public abstract class nqBaseThread
    {
        static private Logger log = LogManager.GetCurrentClassLogger();
        protected Thread _thread;
        protected nqThreadFactory _threadFactory;
        protected ThreadStart _threadBody;
        protected ThreadStart _threadStop;
        /// <summary>
        /// Taken from the factory's counter, so it is unique only among threads from the same
        /// factory.
        /// </summary>
        public readonly int uniqueSequencyID;
        /// <summary>
        /// Null once TerminateThread has cleared the wrapped thread. The other members then throw
        /// NullReferenceException.
        /// </summary>
        public ThreadState? ThreadState { get { return (_thread != null) ? _thread.ThreadState : (ThreadState?)null; } }
        protected nqBaseThread(int factoryUniqueSequencyID, nqThreadFactory threadFactory, ThreadStart threadBody, ThreadStart threadStop)
        {
            uniqueSequencyID = factoryUniqueSequencyID;
            _threadFactory = threadFactory;
            _threadBody = threadBody;
            _threadStop = threadStop;
            _thread = new Thread(BaseThreadBody);
        }
        protected void BaseThreadBody()
        {
            // Counted from inside the new thread, so a created but unstarted thread is not
            // counted.
            _threadFactory.IncrementRunningThreadCount();
            try
            {
                _threadBody();
                // The stop callback is skipped if the body throws, but the finally block still
                // lowers the running count.
                if (_threadStop != null)
                    _threadStop();
            }
            finally
            {
                _threadFactory.DecrementRunningThreadCount();
            }
        }
        public void Start() { _thread.Start(); }
        public void Join() { _thread.Join(); }
        public bool IsAlive { get { return _thread.IsAlive; } }
        public string Name {
            get { return _thread.Name; }
            set { _thread.Name = value; }
        }
        public ThreadPriority Priority {
            get { return _thread.Priority; }
            set { _thread.Priority = value; }
        }
        public bool IsBackground {
            get { return _thread.IsBackground; }
            set { _thread.IsBackground = value; }
        }
        /// <summary>
        /// Returns true when the thread did not end within the timeout, and false when it ended or
        /// was null. The reference is cleared in both cases.
        /// </summary>
        protected internal static bool TL_TerminateThread(ref Thread thread, int timeout)
        {
            bool eReturnValue = true;
            if(thread != null)
            {
                eReturnValue = thread.Join( timeout );
                if(!eReturnValue)
                {
                    string message = String.Format( "{0} ({1}) is not reacting.", thread.Name, thread.ManagedThreadId );
                    log.Warn(message);
                    try
                    {
                        // Throwing and catching gives the exception a stack trace before it is
                        // passed to NotifyAndTerminate.
                        throw new TimeoutException(message);
                    }
                    catch (Exception ex)
                    {
                        CrashDiagnostic.NotifyAndTerminate(ex, message);
                    }
                }
                thread = null;
            }
            return !eReturnValue;
        }
        public static bool TerminateThread(ref nqThread thread, int timeout)
        {
            bool eReturnValue = false;
            if (thread != null)
            {
                // The wrapped field is passed by reference, so the nqThread object loses its
                // Thread, and the caller's variable is cleared as well.
                eReturnValue = TL_TerminateThread( ref thread._thread, timeout );
                thread = null;
            }
            return eReturnValue;
        }
    }

    public class nqThread : nqBaseThread
    {
        protected internal nqThread(nqThreadFactory aThreadFactory, SynchronizationContext aUI, int aUniqueSequencyID, nqThreadBody aThreadBody)
            : base(aUniqueSequencyID, aThreadFactory, () => { SynchronizationContext.SetSynchronizationContext( aUI ); aThreadBody( aUniqueSequencyID ); }, null) {}
        protected internal nqThread(nqThreadFactory aThreadFactory, SynchronizationContext aUI, int aUniqueSequencyID, nqThreadBody aThreadBody, nqThreadStop aThreadStop)
            : base(aUniqueSequencyID, aThreadFactory, () => { SynchronizationContext.SetSynchronizationContext( aUI ); aThreadBody( aUniqueSequencyID ); }, () => { SynchronizationContext.SetSynchronizationContext( aUI ); aThreadStop( aUniqueSequencyID ); }) {}
    }
}
