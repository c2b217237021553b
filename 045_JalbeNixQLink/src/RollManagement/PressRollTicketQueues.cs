/*
 * Keeps three directory-backed roll ticket queues (production, pending and finished) under the
 * orders root and moves tickets between them. For a press, the constructor first makes sure the
 * orders path exists as a directory symlink, or logs where an existing link points. Failures in
 * that step are only logged. RestoreProduction must run before IsReady can become true, because
 * only it sets the cleaned flag. It sets the flag at once when crashed tickets are deleted, or
 * otherwise after a background task has finished leftover production rolls. StartNewRoll puts a
 * ticket into production, and FinishRoll moves it on.
 */
namespace JalbeNix.QLink.RollManagement
{
  using AuxiliaryFunctions.IO;
  using System;
  using System.Collections.ObjectModel;
  using System.Threading.Tasks;

  using TubeSystem.Workflow;
  using TubeSystem.Workflow.DirectoryQueues;
  using TubeContracts.Configuration;
  using TubeContracts.QLink;
  using ServiceRegistry;
  using TubeContracts;
  using System.Threading;

  using NLog;
  using IO = System.IO;
  using AF = AuxiliaryFunctions;
  using static JalbeNix.ServiceRegistry.ServiceExtensions;

  public class PressRollTicketQueues
  {
    private static Logger log = LogManager.GetCurrentClassLogger();

    private WatchingDirectoryQueue pending;
    private WatchingDirectoryQueue productionQueue;
    private WatchingDirectoryQueue finished;

    /// <summary>
    /// Set only by RestoreProduction. Until then IsReady stays false even when all three queues are
    /// ready.
    /// </summary>
    private bool cleaned;

    /// <summary>
    /// When true, tickets left in the production queue are deleted rather than restored, and
    /// RestoreProduction skips its recovery pass.
    /// </summary>
    private bool m_deleteCrashedTickets = false;

    public bool IsReady => pending.IsReady && productionQueue.IsReady && finished.IsReady && cleaned;

    public PressRollTicketQueues(bool isQLinkPress)
    {
      try
      {
        if (isQLinkPress)
        {
          if (!IO.Directory.Exists(AF.IO.Directories.PathOrders))
          {
            // Runs mklink elevated through cmd to make the orders path a directory link to the
            // default target.
            var exitCode = AF.Processes.RunAndWait("cmd", "/c mklink /d " + AF.IO.Directories.PathOrders + 
              " " + AF.IO.Directories.DefaultSymlinkTargetOrders, admin: true);
            // A non-zero exit code is only logged, and construction still continues.
            if (exitCode != 0)
            {
              log.Warn("Error creating symlink for {0} pointing to {1}. ExitCode={2}", 
                AF.IO.Directories.PathOrders, AF.IO.Directories.DefaultSymlinkTargetOrders, exitCode);
            }
          }
          else
          {
            var target = AF.IO.SymbolicLink.GetTarget(AF.IO.Directories.PathOrders);
            // A null target is treated as the orders path being a plain local directory.
            if (target == null)
            {
              log.Warn("QLink is working on a local directory instead of a link to QLinkNAS");
            }
            else
            {
              if (Uri.TryCreate(target, UriKind.RelativeOrAbsolute, out var uri)
                && uri.HostNameType == UriHostNameType.IPv4 && !string.IsNullOrWhiteSpace(uri.Host))
              {
                if (uri.IsLoopback)
                {
                  log.Warn("{0} is pointing to loopback device instead to QLinkNAS: target= {1}",
                  AF.IO.Directories.PathOrders, target);
                }
                else
                {
                  log.Info("{0} pointing to {1}",
                  AF.IO.Directories.PathOrders, target);
                }
              }
              else
              {
                log.Info("{0} pointing to target with unknown ip: {1}",
                  AF.IO.Directories.PathOrders, target);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Non critical if fails
        log.Warn(ex, "Error creating/checking symlink for {0}, which normally should be linked to QLinkNAS {1}", 
          AF.IO.Directories.PathOrders, AF.IO.Directories.DefaultSymlinkTargetOrders);
      }

      string rootPath = AF.IO.Directories.PathOrders;

      // Settings may be null, or may not be roll map settings. In either case deletion stays off.
      var rollMapSettings =
        Settings?[SettingsType.RollMap] as IRollMapSettings;
      // A FlushIntervalSeconds of -1 turns deletion on, while 0 or any positive value leaves it
      // off.
      m_deleteCrashedTickets = rollMapSettings != null && rollMapSettings.FlushIntervalSeconds < 0;

      // Only the production queue receives the delete flag. Pending and finished always pass
      // false.
      productionQueue = new WatchingDirectoryQueue(rootPath, AF.IO.Directories.PathTicketQueueProduction, RollState.InProduction, m_deleteCrashedTickets);
      pending = new WatchingDirectoryQueue(rootPath, AF.IO.Directories.PathTicketQueuePending, RollState.Pending, false);
      finished = new WatchingDirectoryQueue(rootPath, AF.IO.Directories.PathTicketQueueFinished, RollState.Finished, false);
           
    }

    /// <summary>
    /// Move ticket from production queue to pending or finished queue and unregister TubeScanRollCreator
    /// </summary>
    public void FinishRoll(IRollTicket roll, bool correctDirectoryName, bool archiveOnly)
    {
      roll.TryUpdateHash(RollTicketUsage.None);

      try
      {
        // The directory name is corrected only if exclusive elevation for TubeScanRollCreator
        // succeeds. The move below happens either way.
        if (correctDirectoryName && new RollUserList(roll).ElevateToExclusive("TubeScanRollCreator", 0))
        {
          roll.CorrectDirectoryName();
        }
        // With archiveOnly the ticket goes straight to finished, and otherwise to pending.
        productionQueue.Move(roll, archiveOnly ? finished : pending);

      }
      finally
      {
        // Runs in finally, so the unregister is attempted even when the move throws. A failed
        // unregister is only logged.
        if (correctDirectoryName && !new RollUserList(roll).Unregister("TubeScanRollCreator", 3000))
        {
          log.Warn("Couldn't unregister {0} for roll {1}", "TubeScanRollCreator", roll.RollUniqueID);
        }
      }
    }

    public void RestoreProduction(bool archiveOnly, Func<IRollTicket, bool> CanFinish)
    {
      // Nothing is restored in delete mode, so readiness is granted immediately.
      if(m_deleteCrashedTickets)
      {
        cleaned = true;
        return;
      }

      // The recovery runs in the background, so this method returns before any roll is finished.
      Task.Run(() =>
      {
        // Polls every 200 ms with no timeout until all three queues report ready.
        while (!productionQueue.IsReady || !pending.IsReady || !finished.IsReady)
        {
          Thread.Sleep(200);
        }

        PIDLifeTicker.GetLifeTicker(IO.Path.Combine(AF.IO.Directories.PathOrders, AF.IO.Directories.PathTicketLocks));

        // Retries ForceUpdate every 100 ms until it returns true, so the scan below sees the
        // production queue's current tickets.
        while (!productionQueue.ForceUpdate())
        {
          Thread.Sleep(100);
        }

        foreach (var roll in productionQueue.GetRollTickets())
        {
          // Rolls the caller rejects stay in the production queue.
          if (CanFinish(roll))
          {
            log.Warn("Finishing unfinished production roll on startup {0}. ", roll);

            try
            {
              // Passes true for correctDirectoryName, so each recovered roll also goes through the
              // TubeScanRollCreator elevate and unregister steps.
              FinishRoll(roll, correctDirectoryName: true, archiveOnly);
            }
            catch (Exception ex)
            {
              log.Error(ex, "Error finishing unfinished production roll on startup {0}", roll);
            }
          }
        }
        // Cleaned is set after every accepted roll has been handled. A roll that fails to finish is
        // logged and skipped; any other exception above ends the task without setting it.
        cleaned = true;
      });
        
    }

    /// <summary>
    /// Adds the ticket to the production queue through both Enqueue and the
    /// Collection&lt;IRollTicket&gt; Add.
    /// </summary>
    public void StartNewRoll(IRollTicket roll)
    {

      productionQueue.Enqueue(roll);
      ((Collection<IRollTicket>)productionQueue).Add(roll);

    }

  }
}
