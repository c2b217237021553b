using NLog;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AuxiliaryFunctions
{
  /// <summary>
  /// Single worker thread that runs queued items. An item is dropped when its successor reports
  /// that it may replace it.
  /// </summary>
  public class DuplicateSkippingWorker
  {
    private static Logger log = LogManager.GetCurrentClassLogger();

    #region Instance Members

    /// <summary>Gets or sets the poll intervall for the worker thread in ms.</summary>
    /// <value>Poll intervall in ms.</value>
    public int PollIntervallMS { get; set; }

    private System.Threading.Thread m_Thread;
    private string m_Name;
    private BlockingCollection<IDuplicateSkippableQueueItem> m_Queue = new BlockingCollection<IDuplicateSkippableQueueItem>();
    private CancellationTokenSource m_CancelToken = new CancellationTokenSource();

    #endregion

    #region Constructor

    public DuplicateSkippingWorker(string name)
    {
      if (name == null)
        throw new ArgumentNullException(nameof(name));
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("must not be empty", nameof(name));
      m_Name = name;
    }

    #endregion

    #region Instance Methods

    /// <summary>Starts the update thread if it is not already running.</summary>
    /// <returns>True if the thread was started.</returns>
    public bool Start()
    {
      if (m_Thread == null)
      {
        // Creates a new token source so a worker can be started again after Stop.
        m_CancelToken = new CancellationTokenSource();
        var token = m_CancelToken.Token;
        m_Thread = new System.Threading.Thread(() => { Work(token); });
        m_Thread.Priority = ThreadPriority.Normal;
        m_Thread.Name = m_Name;
        m_Thread.IsBackground = true;
        m_Thread.Start();
        return true;
      }
      return false;
    }

    /// <summary>Signals the worker thread to shutdown.</summary>
    public void Stop()
    {
      if (m_Thread != null)
      {
        // Stop only cancels the token. The thread exits at its next Take or loop check. Items
        // still queued stay for a later Start.
        m_CancelToken.Cancel();
        m_CancelToken = null;
        m_Thread = null;
      }
    }

    public void Add(IDuplicateSkippableQueueItem item)
    {
      m_Queue.Add(item);
    }

    /// <summary>Worker thread. Executes the queued items, skipping those that may be superseded by their successor.</summary>
    private void Work(CancellationToken cancelToken)
    {
      try
      {
        int skips = 0;
        while (!cancelToken.IsCancellationRequested)
        {
          var item = m_Queue.Take(cancelToken);
          IDuplicateSkippableQueueItem next = null;
          while (m_Queue.TryTake(out next))
          {
            // Collapses a run of replaceable items to the last one. The first item that breaks the
            // run has already been dequeued, so it is executed right after the current item to
            // keep it from being lost.
            if (!item.CanGotoNext(next))
            {
              break;
            }
            item = next;
            next = null;
            ++skips;
          }
          try
          {
            try
            {
              item.Execute();
            }
            catch (Exception ex)
            {
              log.Warn(ex, "Couldn't execute item");
            }
            // The one after the first one executes after the first one execution is completed,
            // also when the first one failed
            next?.Execute();
            // Pauses between batches, not between single items; zero or a negative value means no
            // pause.
            if (PollIntervallMS > 0)
            {
              System.Threading.Thread.Sleep(PollIntervallMS);
            }
          }
          catch (Exception ex)
          {
            log.Warn(ex, "Couldn't execute item");
          }
        }
      }
      catch (OperationCanceledException ex)
      {
        if (ex.CancellationToken.IsCancellationRequested)
        {
          log.Info("DuplicateSkippingWorker " + m_Name + " Update Thread was stopped.");
        }
        else
        {
          log.Error(ex, "DuplicateSkippingWorker " + m_Name + " Update Thread was stopped.");
        }
      }
    }

    #endregion
  }
}
