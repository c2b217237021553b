/*
 * Creates three watched directory queues for sealed, deleted and finished roll tickets under a
 * given root, and routes their file watcher change events to the base class handler. Callers can
 * look up a queue by roll state, but only the sealed and finished queues are offered for browsing.
 * EventsEnabled switches all three queues together.
 */
using TubeContracts.QLink;
using TubeContracts.Infrastructure;

using AuxiliaryFunctions.IO;

using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.DirectoryQueues
{
    public class RewinderRollTicketQueues : WatchingRollTicketQueues, IGetContainingQueue
    {
        #region Constructors ========================
        public RewinderRollTicketQueues(string root, string name) : base(name)
        {
            // The queues must exist before SubscribeFileWatcherEvents runs, because it attaches
            // handlers to each of them.
            Sealed = new WatchingDirectoryQueue(  root, Directories.PathTicketQueueSealed, RollState.Sealed);
            Deleted = new WatchingDirectoryQueue( root, Directories.PathTicketQueueDeleted, RollState.Deleted);
            Finished = new WatchingDirectoryQueue(root, Directories.PathTicketQueueFinished, RollState.Finished);

            SubscribeFileWatcherEvents();

            // Should correspond to names of roll ticket queues
            BrowsableQueues = [Sealed, Finished];
        }

        #endregion Constructors


        #region IGetContainingQueue =================
        public virtual WatchingDirectoryQueue GetQueue(RollState state)
        {
            // Any state other than these three yields null, so callers must check the result.
            return state switch
                        {
                            RollState.Sealed => Sealed,
                            RollState.Deleted => Deleted,
                            RollState.Finished => Finished,
                            _ => null,
                        };
        }
        #endregion IGetContainingQueue


        #region Private/Internal Methods ============
        private void SubscribeFileWatcherEvents()
        {
            Sealed.FileWatcherChanged += OnFileWatcherChanged;
            Deleted.FileWatcherChanged += OnFileWatcherChanged;
            Finished.FileWatcherChanged += OnFileWatcherChanged;
        }
        #endregion Methods
        //==============================================

        #region IRollTicketQueues ===================
        public WatchingDirectoryQueue Sealed { get; private set; }
        public WatchingDirectoryQueue Deleted { get; private set; }
        public WatchingDirectoryQueue Finished { get; private set; }

        /// <summary>
        /// Assigned once in the constructor; the deleted queue is left out on purpose.
        /// </summary>
        public override WatchingDirectoryQueue[] BrowsableQueues { get; protected set; }

        public override bool EventsEnabled
        {
            // Reports only the sealed queue's flag, which matches the other two as long as they
            // are switched only through this setter.
            get => Sealed.EventsEnabled;
            set
            {
                Sealed.EventsEnabled = value;
                Deleted.EventsEnabled = value;
                Finished.EventsEnabled = value;
            }
        }
        #endregion IRollTicketQueues
    }
}
