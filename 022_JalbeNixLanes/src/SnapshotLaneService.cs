using System;
using System.Linq;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace JalbeNix.Lanes
{
    /// <summary>
    ///     Registered service to give access to lane information
    /// </summary>
    public class SnapshotLaneService : ISnapshotLaneService, IInitializableService
    {
        /// <summary>
        ///     Lanes from the snapshot.
        /// </summary>
        IWebLane[] m_SnapshotLanes;

        /// <summary>
        ///     Inspection lanes from the snapshot.
        /// </summary>
        ILane[] m_SnapshotInspectionLanes;

        /// <summary>
        ///     Which lanes shall be enabled in the snapshot.
        /// </summary>
        bool[] m_SnapshotLanesEnabled;

        /// <summary>
        ///     Target service to <em>snapshot</em>.
        /// </summary>
        ILaneService m_LaneService;

        /// <inheritdoc />
        public event Action LanesUpdated = () => { };

        /// <summary>
        ///     Construct a new snapshot lane service. Registers itself.
        /// </summary>
        public SnapshotLaneService() => this.Register();

        /// <inheritdoc />
        public IWebLane[] SnapshotWebLanes => m_SnapshotLanes;

        /// <inheritdoc />
        public ILane[] SnapshotInspectionLanes => m_SnapshotInspectionLanes;

        /// <inheritdoc />
        public bool[] SnapshotLanesEnabled => m_SnapshotLanesEnabled;

        /// <inheritdoc />
        public void TakeLaneSnapshot()
        {
            // The new snapshot is built first so the diagnostic can record both the old and the
            // new lanes; the old text is null on the first snapshot.
            IWebLane[] webLanes = GetSnapshot(m_LaneService.GetWebLanes());
            CrashDiagnostic.Add("LanesChanged", (m_SnapshotLanes?.GetText()) + " => " + webLanes?.GetText());

            m_SnapshotLanes           = webLanes;
            // Web and inspection lanes are snapshotted separately, so each array keeps its own
            // frozen copies.
            m_SnapshotInspectionLanes = GetSnapshot(m_LaneService.GetInspectionLanes());
            // Ordered by Index so that position i of the array belongs to the lane with index i,
            // whatever order the web lanes are in.
            m_SnapshotLanesEnabled = m_SnapshotLanes?.OrderBy(x => x.Index).Select(l => l.Enabled).ToArray();

            // The mask must be rebuilt after the inspection lanes are replaced, because it reads
            // them.
            UpdateEnabledLanesMask();

            // Raised last, so that subscribers see the snapshot, the enabled flags and the mask
            // all updated together.
            LanesUpdated();
        }

        /// <summary>
        ///     Returns a snapshot of the current lane configuration.
        /// </summary>
        /// <param name="me"><em>Registered</em> lanes that shall be <em>snapshot</em>.</param>
        internal static IWebLane[] GetSnapshot(IWebLane[] me)
        {
            // A null input is rejected rather than yielding a null snapshot; an empty input yields
            // an empty array.
            if (me == null) throw new ArgumentNullException(nameof(me));

            IWebLane[] s = new IWebLane[me.Length];
            for (int i = 0; i < me.Length; i++)
            {
                s[i] = new SnapshotLane(me[i]);
            }

            return s;
        }

        /// <summary>
        ///     Returns a snapshot of the current lane configuration.
        /// </summary>
        /// <param name="me"><em>Registered</em> lanes that shall be <em>snapshot</em>.</param>
        internal static ILane[] GetSnapshot(ILane[] me)
        {
            if (me == null) throw new ArgumentNullException(nameof(me));

            ILane[] s = new ILane[me.Length];
            for (int i = 0; i < me.Length; i++)
            {
                s[i] = new SnapshotLane(me[i]);
            }

            return s;
        }

        /// <inheritdoc />
        public ServiceType ServiceType => ServiceType.SnapshotLane;

        /// <inheritdoc />
        public bool Initialized => m_LaneService != null;

        /// <inheritdoc />
        public LaneType EnabledLanesMask { get; private set; }

        /// <inheritdoc />
        public void Initialize()
        {
            if (Initialized) return;

            m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

            // A snapshot is taken only if the lane service was found; otherwise Initialize can be
            // retried later.
            if (Initialized) TakeLaneSnapshot();
        }

        /// <summary>
        ///     Mask is set via method, because of effectiveness for each inspector.
        /// </summary>
        void UpdateEnabledLanesMask()
        {
            // Rebuilt from scratch each time, so lanes that have been disabled drop out of the
            // mask.
            LaneType newMask = 0;

            foreach (ILane l in m_SnapshotInspectionLanes)
            {
                if (l.Enabled) newMask.Set(l.Index);
            }

            // Assigned once at the end, so readers never see a mask that is only partly built.
            EnabledLanesMask = newMask;
        }
    }
}
