using NLog;
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

namespace AuxiliaryFunctions
{
  /// <summary>
  /// Runs a window of type T on its own STA thread with its own dispatcher. The constructor returns
  /// only once the window is visible.
  /// </summary>
  public class DispatcherWindowThread<T> where T : Window, new()
  {
    private static int s_ThreadIndex = 0;
    private static object s_Lock = new object();
    private static Logger log = LogManager.GetCurrentClassLogger();

    private T m_Window;
    private System.Threading.Thread m_Thread;
    /// <summary>
    /// One auto-reset event serves three handshakes in turn: dispatcher ready, window shown, window
    /// visible. Each Set is matched by exactly one WaitOne, so their order must stay.
    /// </summary>
    private AutoResetEvent m_DispatcherReadyEvent = new AutoResetEvent(false);
    private Dispatcher m_WindowDispatcher;
    private Action<T> m_OnCreation;
    private const DispatcherPriority m_Prio = DispatcherPriority.Send;
    private int m_ThreadIndex;

    public T Window => m_Window;

    /// <summary>
    /// Erstellt eine neue Instanz von <see cref="DispatcherWindowThread"/>. Erstellt einen eigenen Thread sowie dessen <see cref="Dispatcher"/>, welcher <typeparamref name="T"/> enthält und darüber mit diesem synchronisiert wird.
    /// </summary>
    /// <param name="name">Eindeutiger Name</param>
    /// <param name="onCreation">Optionale Funktion, welche nach der Erstellung des <see cref="Window"/> in dem anderen Thread aufgerufen wird.</param>
    public DispatcherWindowThread(string name, Action<T> OnCreation = null)
    {
      lock (s_Lock)
      {
        m_ThreadIndex = ++s_ThreadIndex;
      }

      m_OnCreation = OnCreation;
      StartThread(name);
      LoadWindow();
      WaitForVisibility();
    }

    private void StartThread(string name)
    {
      /* Erstellung eines Threads im Single Threaded Apartment mit einer WPF Application. */

      m_Thread = new System.Threading.Thread(() =>
      {
        m_WindowDispatcher = Dispatcher.CurrentDispatcher;
        if (CommandLineParser.Arguments.Instance["LogUIInvokes"].IsSet)
          new DispatcherInvokeLogger(Dispatcher.CurrentDispatcher, m_Thread.Name);
        // Must come before Dispatcher.Run, which does not return until shutdown, so the creating
        // thread can go on using m_WindowDispatcher.
        m_DispatcherReadyEvent.Set();
        // Run jumps into the dispatcher loop => very important == DONT JOIN THE THREAD HERE
        Dispatcher.Run();
      });
      m_Thread.SetApartmentState(ApartmentState.STA);
      m_Thread.Name = $"{name}_{m_ThreadIndex}_Thread";
      // Background thread, so an open window does not keep the process alive.
      m_Thread.IsBackground = true;
      m_Thread.Start();

      // 4.3) We wait for the just spawned thread to initialize its dispatcher object and expose it through the previously polled property:
      m_DispatcherReadyEvent.WaitOne();
    }

    private System.DateTime m_LastAction = DateTime.MaxValue;
    private readonly TimeSpan m_MaxIdleTime = TimeSpan.FromSeconds(15);
    public bool LastActionTimedOut => DateTime.Now.Subtract(m_LastAction) >= m_MaxIdleTime;

    public bool IsAlive
    {
      get {
        if (m_Thread == null)
          return false;
        return m_Thread.IsAlive;
      }
    }

    private void LoadWindow()
    {
      // Here we do cross thread sharing code by providing the other thread with a Action delegate pointing to the method that we want to be executed within the context of it:
      // Creates the new Window Object within the Thread also referencing it for the ui side
      m_WindowDispatcher.InvokeAsync(() =>
      {
        m_Window = new T();
        m_OnCreation?.Invoke(m_Window);
        ElementHost.EnableModelessKeyboardInterop(m_Window);
        m_Window.Show();
        m_DispatcherReadyEvent.Set();
      });
      m_DispatcherReadyEvent.WaitOne();
    }

    private void WaitForVisibility()
    {
      m_WindowDispatcher.InvokeAsync(() => CheckVisibility());
      m_DispatcherReadyEvent.WaitOne();
    }

    /// <summary>
    /// Polls every 10 ms via re-queued dispatcher calls instead of blocking, so the dispatcher can
    /// go on processing and show the window.
    /// </summary>
    private void CheckVisibility()
    {
      if (m_Window.IsVisible)
      {
        m_DispatcherReadyEvent.Set();
      }
      else
      {
        System.Threading.Thread.Sleep(10);
        m_WindowDispatcher.InvokeAsync(() => CheckVisibility());
      }
    }

    public void Close()
    {
      if (!IsAlive)
        return;

      var wnd = m_Window;
      if (wnd != null)
      {
        wnd.Closed += OnWindowClosed;
        wnd.Dispatcher.InvokeAsync(() =>
        {
          wnd.Close();
        }, DispatcherPriority.Normal);
        // Shutdown runs at Background priority, below the Normal close call queued above, so the
        // window is closed before the dispatcher stops.
        wnd.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
      }
    }

    private void OnWindowClosed(object sender, EventArgs e)
    {
      m_Window = null;
    }
  }
}
