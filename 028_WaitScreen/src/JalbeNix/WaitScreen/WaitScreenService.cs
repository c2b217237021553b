/*
 * Registers itself as the wait-screen service and keeps each open wait window in a lock-guarded
 * dictionary keyed by its DispatcherThread ID. The constructor opens the startup splash, unless
 * the NoSplash argument selects the fake. It also starts a two-second timer that prunes dead
 * threads and closes windows that have been idle too long. Callers reach a window through the ID
 * returned by RegisterWaitScreen or RegisterHourGlass; unknown or already closed IDs are ignored.
 * Closing runs on a pool thread, so the caller does not wait for the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using JalbeNix.WaitScreen.Facades;
using JalbeNix.WaitScreen.Resources;
using TubeContracts.Infrastructure;

namespace JalbeNix.WaitScreen
{
    public class WaitScreenService : IService, IWaitScreenService
    {
        public ServiceType ServiceType => ServiceType.WaitScreen;

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public IWaitScreen Splash { get; private set; }

        private DispatcherTimer m_TimeOut;
        private readonly TimeSpan m_MaxTerminationTime = TimeSpan.FromSeconds(5.0);
        private readonly Dictionary<int, DispatcherThread> m_WaitScreens;
        private readonly object m_Lock = new object();

        public WaitScreenService(string appName)
        {
            m_WaitScreens = new Dictionary<int, DispatcherThread>(10);

            // Registration happens before any screen is created, so it also occurs in NoSplash
            // mode.
            this.Register();

            if (AuxiliaryFunctions.CommandLineParser.Arguments.Instance["NoSplash"].IsSet)
            {
                Splash = new SplashScreenFake();
                return;
            }

            // Creating the window blocks until it is visible; the facade then wraps the returned
            // ID.
            Splash = new SplashScreen(CreateWaitScreen(string.Format(Translations.STARTING, appName)));

            // A DispatcherTimer ticks on the thread that constructed the service, which needs a
            // running dispatcher. The NoSplash path returns earlier and starts no timer.
            m_TimeOut = new System.Windows.Threading.DispatcherTimer();
            m_TimeOut.Interval = TimeSpan.FromMilliseconds(2000);
            m_TimeOut.Tick += TimeOut_Tick;
            m_TimeOut.Start();
        }

        public int RegisterWaitScreen(string message)
        {
            return CreateWaitScreen(message);
        }

        public int RegisterHourGlass()
        {
            return CreateHourGlass();
        }

        public void ReportProgress(int id, string message)
        {
            // The lock is held across the synchronous cross-thread Invoke, so a slow window delays
            // other callers and the timer.
            lock (m_Lock)
            {
                DispatcherThread waitScreen;
                if (m_WaitScreens.TryGetValue(id, out waitScreen))
                    waitScreen.SetProgressMessage(message);
            }
        }

        public void ShowAttentionMessage(int id, string message)
        {
            lock (m_Lock)
            {
                DispatcherThread waitScreen;
                if (m_WaitScreens.TryGetValue(id, out waitScreen))
                    waitScreen.ShowAttentionMessage(message);
            }
        }

        public void CloseWaitScreen(int id)
        {
            Task.Run(() =>
            {
                // Polls TryEnter every 10 ms instead of blocking; lockTaken records ownership for
                // the Monitor.Exit below.
                bool lockTaken = false;
                while (true)
                {
                    Monitor.TryEnter(m_Lock, ref lockTaken);

                    if (lockTaken)
                        break;

                    Thread.Sleep(10);
                }


                DispatcherThread waitScreen;
                if (m_WaitScreens.TryGetValue(id, out waitScreen))
                {
                    // The entry is removed before Close, so later calls for this ID find nothing
                    // and return quietly.
                    m_WaitScreens.Remove(id);
                    waitScreen.Close();
                }

                Monitor.Exit(m_Lock);
            });
        }

        private void TimeOut_Tick(object sender, EventArgs e)
        {
            lock (m_Lock)
            {
                // Iterates over a copy of the keys because entries are removed inside the loop.
                foreach (var id in m_WaitScreens.Keys.ToArray())
                {
                    var waitScreen = m_WaitScreens[id];

                    if (!waitScreen.IsAlive)
                    {
                        m_WaitScreens.Remove(id);
                        log.Info("WaitScreen thread with ID {0} properly terminated.", waitScreen.ID);
                        // Ends this tick after one dead entry is removed. The remaining entries,
                        // including timed-out ones, wait for the next tick two seconds later.
                        break;
                    }

                    // True when the window has been idle 15 seconds or more since its last
                    // message. A window that never received a message never times out here.
                    if (waitScreen.LastActionTimedOut)
                    {
                        m_WaitScreens.Remove(id);
                        waitScreen.Close();
                        log.Info("Trying to terminate WaitScreen thread with ID {0} due to time out.", waitScreen.ID);
                    }
                }
            }
        }

        private int CreateWaitScreen(string message)
        {
            // The message also names the thread, so a message "Loading" gives a thread named
            // "Loading_Thread".
            var splashDispatch = new DispatcherThread(() => new Splash(message), message);

            // Only the insert is locked; the blocking constructor above runs outside the lock, so
            // creating a window does not hold up other callers.
            lock (m_Lock)
                m_WaitScreens.Add(splashDispatch.ID, splashDispatch);

            log.Info("Created WaitScreen '{0}' with thread ID {1}.", message, splashDispatch.ID);
            return splashDispatch.ID;
        }

        private int CreateHourGlass()
        {
            // Same as CreateWaitScreen, but passes isSplash false and uses the fixed "HourGlass"
            // text as both the message and the thread name.
            var splashDispatch = new DispatcherThread(() => new Splash("HourGlass", false), "HourGlass");

            lock (m_Lock)
                m_WaitScreens.Add(splashDispatch.ID, splashDispatch);

            log.Info("Created HourGlass-Splash with thread ID {0}.", splashDispatch.ID);
            return splashDispatch.ID;
        }
    }
}
