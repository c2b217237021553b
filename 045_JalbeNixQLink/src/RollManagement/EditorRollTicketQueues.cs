/*
 * Extends the rewinder queue set with three directory-watching queues for pending, skipped and
 * in-production rolls, all under the same root and each tagged with its roll state. GetQueue asks
 * the base class first and only falls back to the three local queues when the base returns null.
 * Setting EventsEnabled forwards the value to the base and to all three queues. Changes seen by
 * the three file watchers are routed into the same OnFileWatcherChanged handler. The production
 * queue also serves lookups by roll ID and in-place counter updates for the running roll.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TubeContracts.QLink;
using TubeSystem.Workflow.DirectoryQueues;
using TubeContracts.IO;
using TubeContracts.Enums;
using AuxiliaryFunctions.IO;

namespace JalbeNix.QLink.RollManagement
{
    public class EditorRollTicketQueues : RewinderRollTicketQueues
    {
        public WatchingDirectoryQueue Production { get; private set; }
        public WatchingDirectoryQueue Pending { get; private set; }
        public WatchingDirectoryQueue Skipped { get; private set; }

        public override bool EventsEnabled
        {
            set
            {
                base.EventsEnabled = value;

                Pending.EventsEnabled = value;
                Skipped.EventsEnabled = value;
                Production.EventsEnabled = value;
            }
        }

        public EditorRollTicketQueues(string root, string name)
            : base(root, name)
        {
            Pending = new WatchingDirectoryQueue(root, Directories.PathTicketQueuePending, RollState.Pending);
            Skipped = new WatchingDirectoryQueue(root, Directories.PathTicketQueueSkipped, RollState.Skipped);
            Production = new WatchingDirectoryQueue(root, Directories.PathTicketQueueProduction, RollState.InProduction);

            // Production is left out of the browsable set, while the base queues Deleted, Sealed
            // and Finished sit beside Pending and Skipped.
            BrowsableQueues = new[] { Pending, Skipped, Deleted, Sealed, Finished };
            SubscribeFileWatcherEvents();
        }

        public override WatchingDirectoryQueue GetQueue(RollState state)
        {
            var temp = base.GetQueue(state);
            // A queue the base maps for a state always wins, so the switch below only sees states
            // the base leaves unmapped.
            if (temp != null) return temp;

            switch (state)
            {
                case RollState.InProduction:
                    return Production;
                case RollState.Pending:
                    return Pending;
                case RollState.Skipped:
                    return Skipped;
                case RollState.Deleted:
                    return null;//No Need for a Queue for Deleted Rolls		
                default:
                    return null;
            }
        }

        public async Task<IRollTicket> GetCurrentProductionRollAsync(string rollID)
        {
            return await Production.GetRollAsync(rollID);
        }
        public async Task<IRollTicket> GetPendingRollAsync(string rollID)
        {
            // A null or empty ID means "next in line": the first pending ticket, or null when the
            // pending queue is empty.
            if (String.IsNullOrEmpty(rollID))
                return Pending.Count > 0 ? Pending[0] : null;
            else
                return await Pending.GetRollAsync(rollID);
        }


        private void SubscribeFileWatcherEvents()
        {
            Pending.FileWatcherChanged += OnFileWatcherChanged;
            Skipped.FileWatcherChanged += new Action<int, int>(OnFileWatcherChanged);
            Production.FileWatcherChanged += new Action<int, int>(OnFileWatcherChanged);
        }

        /// <summary>
        /// Link to Editor: reasons details.
        /// </summary>
        /// <param name="rollGuid"></param>
        /// <param name="rollID"></param>
        /// <param name="repeatCounterTotal"></param>
        /// <param name="defectiveRepeatCounterTotal"></param>
        public void UpdateCurrentProductionRoll(string rollGuid, string rollID, int repeatCounterTotal, int defectiveRepeatCounterTotal)
        {
            // The production queue is indexed by GUID here, not by roll ID; an unknown GUID leaves
            // everything unchanged and raises no error.
            IRollTicket rt = Production[rollGuid];
            if (rt != null)
            {
                rt.RepeatCounter = repeatCounterTotal;//update printHead: would be count!
                rt.DefectCounter = defectiveRepeatCounterTotal;
                // The roll ID is overwritten on the matched ticket, so a roll renamed during
                // production keeps its GUID but gets the new ID.
                rt.RollID = rollID;
            }
        }
    }
}
