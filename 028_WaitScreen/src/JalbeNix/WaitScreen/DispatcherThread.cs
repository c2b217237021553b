/*
 * Runs one WPF window on its own background STA thread with its own dispatcher, so the window
 * stays responsive while the caller's thread is busy. The constructor blocks through three
 * handshakes on one auto-reset event: the thread publishing its dispatcher, the window being
 * created and shown, and the window reporting loaded and visible. Message methods marshal
 * synchronously onto that dispatcher and stamp the time of the last action, which the idle check
 * compares with a 15-second limit. Close drops the window reference, then queues the close and a
 * dispatcher shutdown that ends the thread.
 */
using System.Threading;
using System.Windows.Threading;
using TubeWpfControls;

namespace JalbeNix.WaitScreen
{
    public class DispatcherThread
    {
        private const DispatcherPriority m_Prio = DispatcherPriority.Send;

        private Thread m_Thread;
        private Dispatcher m_SplashDispatcher;

        /// <summary>
        /// Written on the window thread in LoadSplash and read from callers' threads. Close sets it
        /// to null, so a message call that arrives while the thread is still alive reaches the
        /// InvalidOperationException branch.
        /// </summary>
        private volatile CleanWindow m_Splash;
        public CleanWindow Window => m_Splash;

        /// <summary>
        /// Reused for every startup handshake. Each WaitOne consumes exactly one Set because the
        /// event auto-resets, so the three waits in the constructor must stay in this order.
        /// </summary>
        private AutoResetEvent m_DispatcherReadyEvent = new AutoResetEvent(false);

        private static int s_ThreadIndex = 0;
        private static readonly object s_Lock = new object();
        private int m_ThreadIndex;
        public int ID => m_ThreadIndex;

        /// <summary>
        /// MaxValue keeps LastActionTimedOut false until the first message, because Now minus
        /// MaxValue is negative.
        /// </summary>
        private System.DateTime m_LastAction = System.DateTime.MaxValue;
        private readonly System.TimeSpan m_MaxIdleTime = System.TimeSpan.FromSeconds(15);
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public DispatcherThread(System.Func<CleanWindow> create, string name)
        {
            // The lock gives concurrent constructors distinct IDs: the first instance gets 1 and
            // the next gets 2.
            lock (s_Lock)
                m_ThreadIndex = ++s_ThreadIndex;

            StartThread(name);
            LoadSplash(create);
            WaitForVisibility();
        }

        private void StartThread(string name)
        {
            m_Thread = new Thread(() => Run());
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.Name = name + "_Thread";
            m_Thread.IsBackground = true;
            m_Thread.Start();

            // Blocks until Run has stored m_SplashDispatcher; without this wait, LoadSplash would
            // use a null dispatcher.
            m_DispatcherReadyEvent.WaitOne();
        }

        /// <summary>
        /// True once 15 or more seconds have passed since the last SetProgressMessage or
        /// ShowAttentionMessage.
        /// </summary>
        public bool LastActionTimedOut
            => System.DateTime.Now.Subtract(m_LastAction) >= m_MaxIdleTime;
        public bool IsAlive
            => m_Thread == null ? false : m_Thread.IsAlive;

        private void LoadSplash(System.Func<CleanWindow> create)
        {
            m_SplashDispatcher.InvokeAsync(new System.Action(() =>
            {
                m_Splash = create.Invoke();
                m_Splash.Show();
                // Signals only after Show, so the constructor does not continue until the window
                // exists.
                m_DispatcherReadyEvent.Set();
            }));

            m_DispatcherReadyEvent.WaitOne();
        }

        private void WaitForVisibility()
        {
            m_SplashDispatcher.InvokeAsync(new System.Action(() => WaitForVisibility_impl()));
            m_DispatcherReadyEvent.WaitOne();
        }

        private void Run()
        {
            m_SplashDispatcher = Dispatcher.CurrentDispatcher;

            m_DispatcherReadyEvent.Set();
            // Pumps messages until the BeginInvokeShutdown in Close stops it, which lets the
            // background thread exit.
            Dispatcher.Run();
        }

        private void WaitForVisibility_impl()
        {
            // While the window is not yet loaded and visible, the method requeues itself at
            // Background priority, behind layout and render work, and polls until both conditions
            // hold.
            if (m_Splash.IsLoaded && m_Splash.IsVisible)
            {
                m_DispatcherReadyEvent.Set();
                return;
            }

            m_SplashDispatcher.InvokeAsync(new System.Action(() => WaitForVisibility_impl()), DispatcherPriority.Background);
        }

        internal void SetProgressMessage(string message)
        {
            if (!IsAlive)
                return;

            if (m_Splash is Splash splash)
            {
                // Invoke blocks the caller until the text is set, and Send priority puts the call
                // ahead of queued work.
                splash.Dispatcher.Invoke(() => splash.SetProgressMessage(message), m_Prio);
            }
            else
                throw new System.InvalidOperationException("No splash window");

            m_LastAction = System.DateTime.Now;
        }

        internal void ShowAttentionMessage(string message)
        {
            if (!IsAlive)
                return;

            if (m_Splash is Splash splash)
            {
                splash.Dispatcher.Invoke(() => splash.ShowAttentionMessage(message), m_Prio);
            }
            else
                throw new System.InvalidOperationException("No splash window");

            m_LastAction = System.DateTime.Now;
        }

        public void Close()
        {
            if (!IsAlive)
                return;

            var splash = m_Splash;
            if (splash != null)
            {
                m_Splash = null;
                // The close is queued at Normal priority and the shutdown at Background, so the
                // window closes before the dispatcher stops.
                splash.Dispatcher.InvokeAsync(() => splash.Close(), DispatcherPriority.Normal);
                splash.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            }
        }
    }
}
