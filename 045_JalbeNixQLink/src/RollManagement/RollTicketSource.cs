/*
 * Wraps each configured ticket source (press, archive or rewinder) as a named collection whose
 * queue type depends on the source kind. RollTicketSources keeps an observable list of these
 * wrappers in step with the source info service: it loads every known source at construction and
 * then follows the service's Added and Removed events. Lookups find a roll by its ID, or a
 * daughter roll by a lane ID. They search one machine's source when its name matches, and
 * otherwise press and rewinder sources in list order. Queues linked to the archived state are
 * skipped. EventsEnabled switches event raising on or off for the wrapped queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using TubeSystem.Workflow;
using TubeSystem.Workflow.DirectoryQueues;

using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using JalbeNix.ServiceRegistry;
using JalbeNix.QLink.RollManagement;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.QLink.RollManagement
{
  public class RollTicketSource : INamedCollection
  {
    /// <summary>
    /// Name is empty when Info is null, and lookups by machine name compare against it.
    /// </summary>
    public string Name => Info != null ? Info.Name : string.Empty;

    public IRollTicketSourceInfo Info { get; private set; }

    public INamedCollection Queue { get; }

    public bool IsPress => Info.IsPress;

    /// <summary>
    /// Forwards straight to the wrapped queue, so the wrapper holds no event state of its own.
    /// </summary>
    public bool EventsEnabled
    {
      get { return Queue.EventsEnabled; }
      set { Queue.EventsEnabled = value; }
    }

    public RollTicketSource(IRollTicketSourceInfo info)
    {
      Info = info;
      // A SourceKind not listed in the cases leaves Queue null.
      switch (info.SourceKind)
      {
        case SourceKind.Press:
          Queue = new EditorRollTicketQueues(info.UNCIPPath, info.Name);
          break;
        case SourceKind.Archive:
          Queue = new WatchingDirectoryQueue(info.UNCIPPath, true, info.Name);
          break;
        case SourceKind.Rewinder:
          Queue = new RewinderRollTicketQueues(info.UNCIPPath, info.Name);
          break;
      }
    }

    public override string ToString()
    {
      if (Info != null)
        return Info.Name;

      return base.ToString();
    }

    public bool Contains(IRollTicket roll)
    {
      return Queue.Contains(roll);
    }
  }

  public class RollTicketSources : IRollTicketSources
  {
    public ObservableCollection<RollTicketSource> Sources { get; private set; } = new ObservableCollection<RollTicketSource>();

    /// <summary>
    /// The setter only reaches sources present when it is called. Sources added later are enabled
    /// by SourceInfoService_Added instead.
    /// </summary>
    public bool EventsEnabled
    {
      set
      {
        foreach (var source in Sources)
          source.EventsEnabled = value;
      }
    }

    /// <summary>
    /// Resolved as a field initializer, so the service is read before the constructor body loads
    /// the initial sources.
    /// </summary>
    private IQLinkRollTicketSourceService m_SourceInfoService = ServiceExtensions.Services[ServiceType.QLinkRollTicketSource] as IQLinkRollTicketSourceService;

    public RollTicketSources()
    {
      foreach (var info in m_SourceInfoService.GetAllSourceInfos())
      {
        Add(info);
      }

      // Handlers are attached only after the initial load. Sources from that load keep whatever
      // event setting their queue starts with.
      m_SourceInfoService.Added += SourceInfoService_Added;
      m_SourceInfoService.Removed += SourceInfoService_Removed;

    }

    /// <summary>
    /// Walks the sources in list order and returns the first ticket found, or null. An archive
    /// source gives its queue's Peek result. A press source checks only its pending and finished
    /// queues, in browse order. Rewinder sources are skipped.
    /// </summary>
    protected IRollTicket GetFirstAvailableRoll()
    {
      IRollTicket roll = null;
      foreach (var queue in Sources)
      {
        switch (queue.Info.SourceKind)
        {
          case SourceKind.Archive:
            {
              roll = ((WatchingDirectoryQueue)queue.Queue).Peek();
            }
            break;

          case SourceKind.Press:
            {
              foreach (var q in ((EditorRollTicketQueues)queue.Queue).BrowsableQueues)
              {
                if (q.LinkedState == RollState.Pending || q.LinkedState == RollState.Finished)
                {
                  roll = q.Peek();
                  if (roll != null)
                    break;
                }
              }
            }
            break;

          case SourceKind.Rewinder:
            {
              // not supported
            }
            break;
        }

        if (roll != null)
        {
          // The first source that yields a ticket ends the scan.
          break;
        }
      }

      return roll;
    }

    public IRollTicket GetRollTicket(string rollID, string machineName, QLinkOperationMode mode)
    {
      RollTicketSource requestedSource = null;

      if (!string.IsNullOrEmpty(machineName))
      {
        // If machineName matches no source, requestedSource stays null and the search falls back
        // to every press and rewinder source.
        requestedSource = Sources.FirstOrDefault(p => p.Name == machineName);
      }


      if (requestedSource == null)
      {
        foreach (var src in Sources)
        {
          if (src.Info.SourceKind == SourceKind.Press || src.Info.SourceKind == SourceKind.Rewinder)
          {
            IRollTicket roll = GetRTicket(src);
            if (roll != null)
            {
              return roll;
            }
          }
        }
        return null;
      }
      else
      {
        return GetRTicket(requestedSource);
      }


      // Searches only in Rewinder, Both and Cutter modes, and only when the source's queue is a
      // WatchingRollTicketQueues. Editor and any other mode give null. The first non-archived
      // queue, in browse order, whose indexer returns a ticket for rollID wins.
      IRollTicket GetRTicket(RollTicketSource src)
      {

        switch (mode)
        {
          case QLinkOperationMode.Rewinder:
          case QLinkOperationMode.Both:
          case QLinkOperationMode.Cutter:
            if (src.Queue is WatchingRollTicketQueues watcherQueues)
            {
              foreach (var queue in watcherQueues.BrowsableQueues)
              {
                if (queue.LinkedState != RollState.Archived)
                {
                  var roll = queue[rollID];
                  if (roll != null)
                  {
                    return roll;
                  }
                }
              }
            }
            return null;

          default:
          case QLinkOperationMode.Editor:
            // not supported
            return null;
        }
      }
    }


    public IRollTicket GetDaugtherRollTicket(string laneID, string machineName, QLinkOperationMode mode, out int laneIndex)
    {
      // Lowercased once here and compared against each lowercased lane ID, so the match ignores
      // case. For example, "AB-02" matches a lane stored as "ab-02".
      laneID = laneID.ToLowerInvariant();
      // The out value must be set before any return. When no roll matches, the caller gets 0.
      laneIndex = 0;

      RollTicketSource requestedSource = null;

      if (!string.IsNullOrEmpty(machineName))
      {
        requestedSource = Sources.FirstOrDefault(p => p.Name == machineName);
      }


      if (requestedSource == null)
      {
        foreach (var src in Sources)
        {
          if (src.Info.SourceKind == SourceKind.Press || src.Info.SourceKind == SourceKind.Rewinder)
          {
            IRollTicket roll = GetRTicket(src, out laneIndex);
            if (roll != null)
            {
              return roll;
            }
          }
        }
        return null;
      }
      else
      {
        return GetRTicket(requestedSource, out laneIndex);
      }


      // Each call resets laneIndex to 0, so a miss in one source never leaves a stale index. When
      // roll r's lane 2 matches, the result is r with laneIndex 2.
      IRollTicket GetRTicket(RollTicketSource src, out int laneIndex)
      {

        laneIndex = 0;
        switch (mode)
        {
          case QLinkOperationMode.Rewinder:
          case QLinkOperationMode.Both:
          case QLinkOperationMode.Cutter:
            if (src.Queue is WatchingRollTicketQueues watcherQueues)
            {
              foreach (var queue in watcherQueues.BrowsableQueues)
              {
                if (queue.LinkedState != RollState.Archived)
                {
                  // Iterates a list copy of the queue rather than the live queue.
                  var rolls = queue.ToList();
                  foreach (var roll in rolls)
                  {

                    // Checks lanes 0 through LaneCount - 1, with the count read once before the
                    // loop.
                    for (int i = 0, x = roll.RepeatConfig.LaneCount; i < x; i++)
                    {
                      var currentLaneID = roll.GetLaneID(i);
                      if (roll.GetLaneID(i).ToLowerInvariant() == laneID)
                      {
                        laneIndex = i;
                        return roll;
                      }
                    }

                  }
                }
              }
            }
            return null;

          default:
          case QLinkOperationMode.Editor:
            // not supported
            return null;
        }
      }
    }

    /// <summary>
    /// Virtual, so a derived class can change how a source info is wrapped. Both the initial load
    /// and the Added handler go through it.
    /// </summary>
    protected virtual void Add(IRollTicketSourceInfo info)
    {
      Sources.Add(new RollTicketSource(info));
    }

    private void SourceInfoService_Added(IRollTicketSourceInfo obj)
    {
      Add(obj);
      // Takes the last source with this name, which is the one just appended even if an older
      // source shares the name.
      var added = Sources.LastOrDefault(p => p.Name == obj.Name);
      if (added != null)
        added.EventsEnabled = true;
    }

    private void SourceInfoService_Removed(IRollTicketSourceInfo info)
    {
      // Removes only the first source with a matching name. Its events are switched off before it
      // leaves the list.
      var removed = Sources.FirstOrDefault(p => p.Name == info.Name);
      if (removed != null)
      {
        removed.EventsEnabled = false;
        Sources.Remove(removed);
      }

    }

  }

}
