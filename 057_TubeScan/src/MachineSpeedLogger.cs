/*
 * Watches camera events to log machine start, stop, pause and resume and the machine speed, and
 * publishes the speed to the factory service. Initialize looks up four services and only then
 * wires the handlers and starts a timer. Each timer tick logs the speed while the machine runs.
 * Each acquired line logs the speed again when it leaves a band around the last logged value, and
 * also drives a two-state detector for sudden drops that counts a machine stop and can pop up a
 * message. The properties tune these thresholds and raise change notification.
 */
namespace TubeScan
{
  using System;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;
  using System.Windows.Threading;
  using NLog;
  using JalbeNix.ServiceRegistry;
  using JalbeNix.Signaling.Interface;
  using TubeContracts.Configuration;
  using TubeContracts.Enums;
  using TubeContracts.Hardware;
  using TubeContracts.Infrastructure;

  /// <summary>
  /// Service that implements periodic logging of the machine's speed.
  /// It only logs a message when the speed changes by a factor defined
  /// by the service's setting.
  /// </summary>
  [StoreIn(TubeContracts.IO.StoreIn.System)]
  internal class MachineSpeedLogger : IInitializableSettings, INotifyPropertyChanged
  {
    public System.Collections.Generic.IEnumerable<SettingsType> Types
    {
      get
      {
        return new[] { SettingsType.SpeedLogger };
      }
    }

    /// <summary>
    /// Created with the object, so its ticks run on the dispatcher of the creating thread; only
    /// Initialize starts it.
    /// </summary>
    DispatcherTimer m_Timer = new DispatcherTimer();
    private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    private bool m_Running;
    /// <summary>
    /// Last logged speed in the camera's unit, which is multiplied by 60 for m/min; it is set to
    /// zero on a stop, so any positive speed logs next.
    /// </summary>
    private double m_LastSpeed;
    /// <summary>
    /// WaitingForMinSpeed lasts until the speed exceeds the warn speed; SpeedReached lasts while
    /// drops are being watched.
    /// </summary>
    private enum WarnState { WaitingForMinSpeed, SpeedReached }
    private WarnState m_WarnState;

    /// <summary>
    /// Non-negative tick count in milliseconds at which the drop baseline was last taken.
    /// </summary>
    private int m_lastMeasureTime;
    private double m_LastWarnSpeed;
    private MessageHandle m_Message;

    /// <summary>
    /// The empty handler keeps the event non-null, so NotifyPropertyChange can call Invoke without
    /// a check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = new PropertyChangedEventHandler((a, b) => { });
    private int m_LogIntervalSeconds = 60;
    private int m_SpeedLogChangeThresholdPercent = 20;
    /// <summary>
    /// These defaults match the 20 percent default: 1 - 0.2 and 1 + 0.2.
    /// </summary>
    private double m_LowerThreshold = 0.8;
    private double m_UpperThreshold = 1.2;

    private int m_SpeedWarnChangeThresholdPercent = 40;
    /// <summary>
    /// 0.6 equals 1 - 40/100, matching the default warn percentage.
    /// </summary>
    public double m_LowerWarnThreshold = 0.6;
    /// <summary>
    /// The warn speed is kept in metres per second; 100/60 is 100 m/min.
    /// </summary>
    private double m_WarnSpeedMperS = 100.0/60.0;

    private int m_WarnInterval = 60; // check interval in ms

    /// <summary>
    /// Gets a value indicating whether this object was fully initialized.
    /// </summary>
    public bool Initialized
    {
      get
      {
        return m_CameraInfoService != null
        && m_StatusMessageService != null
        && m_SignalQueueSettings != null
        && m_FactoryService != null;
      }
    }

    /// <summary>
    /// Initializes this object.
    /// </summary>
    public void Initialize()
    {
      // Once all four services are known, further calls return here, so the handlers are
      // subscribed only once.
      if (Initialized)
      {
        return;
      }
      m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] 
        as ICameraInfoService;
      m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] 
        as IStatusMessageService;
      m_SignalQueueSettings = ServiceExtensions.Settings[SettingsType.SignalQueue]
        as ISignalQueueSettings;
      m_FactoryService = ServiceExtensions.Services[ServiceType.Factory]
        as IFactoryService;

      // Handlers and the timer are set up only if every lookup gave a non-null service of the
      // expected type; otherwise a later call repeats the lookups.
      if (Initialized)
      {
        m_CameraInfoService.AcquiredLine += (info) => OnLineAcquired(info);
        m_CameraInfoService.MachineStopped += (arg1, arg2) => OnMachineStopped(arg1, arg2);
        m_CameraInfoService.CameraPaused += (arg1, arg2) => OnMachinePaused(arg1, arg2);
        m_CameraInfoService.CameraResumed += (arg1, arg2) => OnMachineResumed(arg1, arg2);
        m_Timer.Tick += (arg1, arg2) => OnTimer(arg1, arg2);
        m_Timer.Interval = TimeSpan.FromSeconds(LogIntervalSeconds);
        m_Timer.Start();
      }
    }

    private void OnMachineResumed(object sender, CameraStripeEventArgs args)
    {
      // Converts the camera signal line to a repeat position for the log text.
      var signalLine = m_SignalQueueSettings.SignalLineToRepeat(args.Info.SignalLine);
      log.Info("Camera resumed at: {0:0.0}", signalLine);
    }

    private void OnMachinePaused(object sender, CameraStripeEventArgs args)
    {
      var signalLine = m_SignalQueueSettings.SignalLineToRepeat(args.Info.SignalLine);
      log.Info("Camera paused at: {0:0.0}", signalLine);
    }

    private void OnTimer(object sender, EventArgs e)
    {
      if (m_Running)
      {
        // CurrentSpeed times 60 gives m/min, and the factory value is stored in tenths, e.g.
        // 150.25 m/min is stored as 1502.
        var speed = m_CameraInfoService.CurrentSpeed * 60;
        m_FactoryService[FactoryData.Speed] = (long)(speed * 10);
        log.Info("Machine speed: {0:0.00} m/min", speed);
      }
    }

    private void OnMachineStopped(object sender, CameraStripeEventArgs args)
    {
      // The stop is logged only for the first stop after running; clearing m_LastSpeed makes the
      // next acquired line log its speed as a change.
      if (m_Running)
      {
        var signalLine = m_SignalQueueSettings.SignalLineToRepeat(args.Info.SignalLine);
        log.Info("Machine stopped at: {0:0.0}", signalLine);
      }
      m_Running = false;
      m_LastSpeed = 0;
    }

    private void OnLineAcquired(CameraStripeInfo info)
    {
      // The first acquired line after a stop, or after start-up, marks the machine as running,
      // which also enables the timer log.
      if (!m_Running)
      {
        var signalLine = m_SignalQueueSettings.SignalLineToRepeat(info.SignalLine);
        log.Info("Machine started at: {0:0.0}", signalLine);
        m_Running = true;
      }

      // log every change in speed beyond the configured threshold
      var speed = m_CameraInfoService.CurrentSpeed; 
      // Logs when the speed leaves the band around the last logged speed, e.g. last 2.0 with the
      // default thresholds logs below 1.6 or above 2.4; the band then moves to the new speed.
      if (speed < m_LowerThreshold * m_LastSpeed
        || speed > m_UpperThreshold * m_LastSpeed)
      {
        m_LastSpeed = speed;
        log.Info("Machine speed changed: {0:0.00} m/min", speed * 60);
        // Same tenths-of-m/min unit as the timer: speed times 60 times 10.
        m_FactoryService[FactoryData.Speed] = (long)(speed * 600);
      }

      // count sudden drops
      switch (m_WarnState)
      {
        case WarnState.WaitingForMinSpeed:
          if (speed > m_WarnSpeedMperS)
          {
            m_WarnState = WarnState.SpeedReached;
            // Masking with int.MaxValue clears the sign bit so the tick count is never negative.
            m_lastMeasureTime = Environment.TickCount & int.MaxValue;
            m_LastWarnSpeed = speed;
          }
          break;
        case WarnState.SpeedReached:
          var now = Environment.TickCount & int.MaxValue;
          // After the check interval the baseline is refreshed, or the detector resets if the
          // speed fell under the warn speed, so drops are judged only against a baseline younger
          // than the interval.
          if (m_lastMeasureTime + m_WarnInterval < now)
          {
            if (speed < m_WarnSpeedMperS)
            {
              m_WarnState = WarnState.WaitingForMinSpeed;
            }
            else
            {
              m_LastWarnSpeed = speed;
              m_lastMeasureTime = now;
            }
          }
          else if (speed < m_LastWarnSpeed * m_LowerWarnThreshold)
          {
            // Inside the interval, falling below baseline times m_LowerWarnThreshold counts as a
            // sudden stop, e.g. baseline 3.0 at 0.6 warns below 1.8; the reset makes one drop
            // count once.
            log.Warn("Machine speed dropped suddenly");
            m_WarnState = WarnState.WaitingForMinSpeed;
            m_FactoryService[FactoryData.MachineStops] += 1;
            // Show message box?
            if (m_EnableWarnMessageBox)
            {
              // The previous popup is closed first so repeated drops do not stack messages.
              m_StatusMessageService.CloseMessage(m_Message);
              m_Message = m_StatusMessageService.PopupMessage("Machine speed dropped suddenly.");
            }
          }
          break;
        default:
          break;
      }
    }

    private ICameraInfoService m_CameraInfoService;
    private IStatusMessageService m_StatusMessageService;
    private ISignalQueueSettings m_SignalQueueSettings;
    private IFactoryService m_FactoryService;
    private bool m_EnableWarnMessageBox;

    /// <summary>
    /// Gets or sets the log interval in seconds.
    /// </summary>
    public int LogIntervalSeconds
    {
      get
      {
        return m_LogIntervalSeconds;
      }
      set
      {
        if (value != m_LogIntervalSeconds)
        {
          m_LogIntervalSeconds = value;
          // A running timer takes the new interval at once.
          m_Timer.Interval = TimeSpan.FromSeconds(value);
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the maximal allowed relative change of speed to
    /// log new speed. In percent.
    /// </summary>
    public int SpeedLogChangeThresholdPercent
    {
      get
      {
        return m_SpeedLogChangeThresholdPercent;
      }
      set
      {
        if (value != m_SpeedLogChangeThresholdPercent)
        {
          m_SpeedLogChangeThresholdPercent = value;
          // E.g. 25 percent gives a band from 0.75 to 1.25 times the last logged speed.
          m_LowerThreshold = 1.0 - value / 100.0;
          m_UpperThreshold = 1.0 + value / 100.0;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the minimal allowed relative change of speed to
    /// not consider this a sudden drop. In percent.
    /// </summary>
    public int SpeedWarnChangeThresholdPercent
    {
      get
      {
        return m_SpeedWarnChangeThresholdPercent;
      }
      set
      {
        if (value != m_SpeedWarnChangeThresholdPercent)
        {
          m_SpeedWarnChangeThresholdPercent = value;
          // E.g. 40 percent gives 0.6, so falling under 60 percent of the baseline warns.
          m_LowerWarnThreshold = 1.0 - value / 100.0;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the warn check interval in milliseconds.
    /// </summary>
    public int WarnCheckIntervalMillis
    {
      get
      {
        return m_WarnInterval;
      }
      set
      {
        if (value != m_WarnInterval)
        {
          m_WarnInterval = value;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets the warn speed in m/min
    /// </summary>
    public double WarnSpeedMperMin
    {
      get
      {
        // The value is stored in m/s, and both get and set convert by a factor of 60.
        return m_WarnSpeedMperS * 60;
      }
      set
      {
        if (value != m_WarnSpeedMperS * 60)
        {
          m_WarnSpeedMperS = value / 60;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to popup a warning message box.
    /// </summary>
    public bool EnableWarnMessageBox
    {
      get
      {
        return m_EnableWarnMessageBox;
      }
      set
      {
        if (value != m_EnableWarnMessageBox)
        {
          m_EnableWarnMessageBox = value;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters pass no argument.
    /// </summary>
    public void NotifyPropertyChange([CallerMemberName] string propertyName = "") 
      => this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
