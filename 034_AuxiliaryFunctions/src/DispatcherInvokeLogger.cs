/*
 * Hooks a dispatcher's OperationPosted event and logs, for each operation posted from a thread
 * other than the one named threadName, the first stack frame outside System code, two listed types
 * and this class's own Log method. Each distinct frame is logged the first time it occurs and then
 * on every tenth occurrence, with its count.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace AuxiliaryFunctions
{
  public class DispatcherInvokeLogger
  {
    private static Logger log = LogManager.GetCurrentClassLogger();

    #region Members
    private System.Text.RegularExpressions.Regex m_StackTraceExclusion;
    private string m_ThreadName;
    private Dictionary<string, int> m_Invokes = new Dictionary<string, int>();
    #endregion
    #region Konstruktoren, Destruktoren
    /// <summary>
    /// Dieser Konstruktor erstellt eine neue Instanz von <see cref="T:DispatcherInvokeLogger"/>.
    /// </summary>
    public DispatcherInvokeLogger(Dispatcher dispatcher, string threadName)
    {
      m_ThreadName = threadName;
      // Regex-escaped full name of this Log method, so its own frame is skipped.
      string exclude = (GetType().FullName+".Log").Replace(".", @"\.");
      // Matching lines are skipped so that the first remaining frame is the code that posted the
      // operation.
      m_StackTraceExclusion = new System.Text.RegularExpressions.Regex(@"^.*?( System\.| JalbeNix\.Utils\.Invoker| TubeHardware\.SimulationSettingsWindow| "+exclude+").*$");
      dispatcher.Hooks.OperationPosted += Log;
    }

    private void Log(object sender, DispatcherHookEventArgs e)
    {
      var thread = System.Threading.Thread.CurrentThread;
      var dedicatedThreadName = thread.Name;
      // Posts made from the dispatcher's own thread are not logged.
      if (dedicatedThreadName != m_ThreadName)
      {
        if (string.IsNullOrWhiteSpace(dedicatedThreadName))
          dedicatedThreadName = "Unknown";
        var props = string.Empty;
        // Builds a label such as "Unknown (ThreadPool,Background)".
        if (thread.IsThreadPoolThread)
          props = "ThreadPool";
        if (thread.IsBackground)
        {
          if (props.Length!=0)
            props += ",";
          props += "Background";
        }
        if (props.Length != 0)
          props = " (" + props + ")";
        dedicatedThreadName += props;
        foreach (var line in Environment.StackTrace.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
        {
          if (m_StackTraceExclusion.IsMatch(line))
            continue;
          lock (m_Invokes)
          if (m_Invokes.ContainsKey(line))
          {
            var count = ++m_Invokes[line];
            // Repeat calls are silent except on every tenth, for example the 10th and 20th, which
            // log the count.
            if (count % 10 != 0)
              break;
            log.Info($"UI Invoke from {dedicatedThreadName} to {m_ThreadName}: {line} called {count} times");
          }
          else
          {
            m_Invokes.Add(line, 1);
            log.Info($"UI Invoke from {dedicatedThreadName} to {m_ThreadName}: {line}");
          }
          // Only the first frame that is not excluded is counted or logged.
          break;
        }
      }
    }
    #endregion
  }
}
