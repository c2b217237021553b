/*
 * Limits how often one message is logged: the first call logs at once, and later calls within the
 * interval are only counted, keeping the newest exception and arguments. A one-shot timer, started
 * by the first counted call, writes a summary with the count when the interval has passed. A call
 * arriving after m_NextLog logs directly instead, including any pending count.
 */
using NLog;
using System;

namespace AuxiliaryFunctions
{
  /// <summary>
  /// Deprecated: Use <seealso cref="DuplicateSkippingErrorLogger"/>
  /// </summary>
  public class DelayedErrorLog
  {
    private readonly LogLevel m_LogLevel;
    private readonly string m_Message;
    /// <summary>
    /// Ten seconds unless the constructor that takes an interval replaces it.
    /// </summary>
    private readonly TimeSpan m_ErrorLogInterval = new TimeSpan(0, 0, 10);

    private int m_ErrorCounter;
    private DateTime m_NextLog = DateTime.MinValue;
    private DateTime m_LastLog = DateTime.MinValue;
    private DateTime m_FirstLog = DateTime.MinValue;
    private Exception m_Exception;
    private object[] m_Objects;

    private SingleShotTimer m_Timer = new SingleShotTimer();
    private Logger m_Log;

    public DelayedErrorLog(Logger log, LogLevel level, string message)
    {
      m_Log = log;
      m_LogLevel = level;
      m_Message = message;
      m_Timer.Elapsed += OnTimer;
    }

    private void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
    {
      if (m_ErrorCounter > 0)
      {
        var countMessage = $"Message occurred {m_ErrorCounter} times (last at {m_LastLog}) since {m_FirstLog}: ";
        m_ErrorCounter = 0;
        m_NextLog = DateTime.Now.Add(m_ErrorLogInterval);
        // The next summary window starts at the most recent suppressed call.
        m_FirstLog = m_LastLog;
        m_Log.Log(m_LogLevel, m_Exception, countMessage + m_Message, m_Objects);
      }
    }

    public DelayedErrorLog(Logger log, LogLevel level, string message, TimeSpan logInterval)
      : this(log, level, message)
    {
      m_ErrorLogInterval = logInterval;
    }

    public void Log(Exception ex, params object[] objs)
    {
      m_LastLog = DateTime.Now;
      // MinValue means nothing has been logged yet.
      if (m_NextLog == DateTime.MinValue)
      {
        m_NextLog = m_LastLog.Add(m_ErrorLogInterval);
        m_FirstLog = m_LastLog;
        m_Log.Log(m_LogLevel, ex, m_Message, objs);
      }
      else
      {
        if (m_NextLog > m_LastLog)
        {
          ++m_ErrorCounter;
          m_Exception = ex;
          m_Objects = objs;
          // Example with a 10 s interval and calls at 0, 2 and 4 s: 0 logs, 2 and 4 are counted,
          // and the timer armed at 2 fires at 12 with "2 times (last at 4)".
          if (m_ErrorCounter == 1)
          {
            m_Timer.Fire(m_ErrorLogInterval);
          }
        }
        else
        {
          // Adding 1 counts the current call together with the suppressed ones.
          var countMessage = m_ErrorCounter > 0
            ? $"Message occurred {m_ErrorCounter + 1} times since {m_FirstLog}: "
            : string.Empty;
          m_ErrorCounter = 0;
          m_NextLog = m_LastLog.Add(m_ErrorLogInterval);
          m_FirstLog = m_LastLog;
          m_Log.Log(m_LogLevel, ex, countMessage + m_Message, objs);
        }
      }
    }

    public void Log(params object[] objs)
    {
      Log(null, objs);
    }
  }
}
