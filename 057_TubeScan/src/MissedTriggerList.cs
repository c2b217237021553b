namespace TubeScan
{
  using System.Collections.Generic;
  using NLog;
  using Brilato.Core;

  /// <summary>
  /// Container for missed triggers.
  /// </summary>
  internal class MissedTriggerList
  {
    LinkedList<CamLineCounters> m_MissedTriggers = new LinkedList<CamLineCounters>();
    private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    private object m_Sync;

    /// <summary>
    /// Initializes a new instance of the <see cref="MissedTriggerList"/> class.
    /// </summary>
    public MissedTriggerList()
    {
      // Add and Remove both lock on the list's own SyncRoot.
      m_Sync = ((System.Collections.ICollection)m_MissedTriggers).SyncRoot;
    }

    /// <summary>
    /// Adds new missed triggers to the back of the linked list.
    /// </summary>
    /// <param name="missedTriggers">The missed triggers.</param>
    public void Add(CamLineCounters missedTriggers)
    {
      lock (m_Sync)
      {
        m_MissedTriggers.AddLast(missedTriggers);
      }
      log.Warn("Detected missed triggers: {0}", missedTriggers);
    }

    /// <summary>
    /// Returns a value indicating if the missed triggers intersect the given area.
    /// </summary>
    /// <param name="startLine">The start line.</param>
    /// <param name="height">The height.</param>
    /// <returns>True iff. the missed triggers intersect the given area.</returns>
    public bool IntersectMissing(long startLine, long height)
    {
      // The scan assumes entries are ordered by Start, so it stops at the first one starting at or
      // after the end of the area.
      lock (m_Sync)
      {
      var current = m_MissedTriggers.First;
      if (current == null)
      {
        return false;
      }
      // stop is exclusive; a start of 100 and a height of 50 checks lines 100 up to 149.
      long stop = startLine + height;
      do
      {
        if (current.Value.Start < stop)
        {
          if (current.Value.IntersectMissing(startLine, stop))
          {
            return true;
          }
          current = current.Next;
        }
        else
        {
          return false;
        }
      }
      while (current != null);
      return false;
      }
    }

    /// <summary>
    /// Removes elements with a stop line before the given line.
    /// </summary>
    /// <param name="line">The stop line.</param>
    public void Remove(long line)
    {
      // Only entries from the front are removed, up to the first one whose Stop reaches the given
      // line, so an earlier-ending entry behind it stays.
      var current = m_MissedTriggers.First;
      while (current != null)
      {
        if (current.Value.Stop >= line)
        {
          break;
        }
        var last = current;
        current = current.Next;
        lock (m_Sync)
        {
          m_MissedTriggers.Remove(last);
        }
      }
    }
  }
}
