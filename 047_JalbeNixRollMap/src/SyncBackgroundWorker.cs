/*
 * A BackgroundWorker whose DoWork handlers run repeatedly on one long-lived loop, once per Trigger
 * call, instead of once per RunWorkerAsync. After each run it reports progress, so ProgressChanged
 * reaches the thread that started the worker when that thread has a synchronization context. Pause
 * parks the loop between runs until Resume. Close pauses, cancels both the token and the worker,
 * then resumes, so the parked loop wakes, sees the cancellation and exits with Result true.
 */
using System.ComponentModel;
using System.Threading;

namespace JalbeNix.RollMap
{
    public class SyncBackgroundWorker : BackgroundWorker
    {
        private volatile bool m_Pause = false;
        /// <summary>
        /// Captured from the thread that constructs the worker. It is null if that thread has no
        /// synchronization context.
        /// </summary>
        protected readonly internal SynchronizationContext UI = SynchronizationContext.Current;
        /// <summary>
        /// Auto-reset, so several Trigger calls made before the loop wakes collapse into a single
        /// run.
        /// </summary>
        AutoResetEvent areNewDataOrCancel = new AutoResetEvent(false);
        AutoResetEvent arePauseReached = new AutoResetEvent(false);
        AutoResetEvent areResume = new AutoResetEvent(false);
        // Set while the loop is parked or after it has exited, when no loop is there to acknowledge a pause.
        ManualResetEvent mreNotListening = new ManualResetEvent(false);
        CancellationTokenSource cts = new CancellationTokenSource();

        public SyncBackgroundWorker()
            : base()
        {
            WorkerSupportsCancellation = true;
            // Needed because OnDoWork calls ReportProgress, which throws InvalidOperationException
            // when progress reporting is off.
            WorkerReportsProgress = true;
        }
        public void Close()
        {
            Pause();
            cts.Cancel();
            CancelAsync();
            Resume();
        }
        public void Trigger()
        {
            areNewDataOrCancel.Set();
        }
        public bool Completed { get; set; }
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            Completed = true;
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            CancellationToken cCt = cts.Token;
            WaitHandle[] wait = new WaitHandle[] { areNewDataOrCancel, cCt.WaitHandle };
            while(true)
            {
                WaitHandle.WaitAny(wait);
                if (m_Pause)
                {
                    m_Pause = false;
                    arePauseReached.Set();
                    mreNotListening.Set();
                    // Parked here until Resume. Cancellation is checked only after waking, so a
                    // cancel issued during a pause takes effect when Resume is called.
                    areResume.WaitOne();
                    mreNotListening.Reset();
                }
                if (CancellationPending || cCt.IsCancellationRequested)
                {
                    e.Result = true;
                    break;
                }
                base.OnDoWork(e);
                ReportProgress(1,null);
            }
            mreNotListening.Set();
            Completed = false;
        }
        public void Pause()
        {
            // Blocks until the running loop acknowledges; returns at once when there is no loop to
            // acknowledge: not started, already parked, or exited.
            if (!IsBusy)
                return;
            m_Pause = true;
            areNewDataOrCancel.Set();
            WaitHandle.WaitAny(new WaitHandle[] { arePauseReached, mreNotListening });
            m_Pause = false;
        }
        public void Resume()
        {
            areResume.Set();
        }
    }
}
