/*
 * Holds a roll ticket together with the lane mask, the inversion flag and the single-lane flag
 * chosen for loading it. The constructor records, once, each selected lane index that is below the
 * roll's lane count, together with that lane's processing state at that moment. LanesToLoad
 * returns those recorded pairs, while LoadedLanes filters the roll's web lanes again each time it
 * is enumerated. StoredLocally reports whether the roll's directory is a local location.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using TubeContracts.Inspection;
using TubeContracts.QLink;

using TubeSystem.Objects;

using TubeSystem.Workflow;

namespace JalbeNix.QLink.Services
{
    // Preparations for roll load.
    public class RollPreparation : ILanesFilter
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private NetworkNode m_Location;

        private List<(int, LaneProcessingState)> m_LanesToLoad = new List<(int, LaneProcessingState)>();

        public RollPreparation(IRollTicket roll, LaneType loadLanes, bool inverted, bool singleLaneMode)
        {
            Roll = roll;
            LoadInverted = inverted;
            LoadedLaneMask = loadLanes;
            SingleLaneMode = singleLaneMode;

            // For example, with a lane count of 4 and the mask reporting lanes 0 and 2 as set, the
            // list becomes (0, state of lane 0) and (2, state of lane 2).
            for (int i = 0, count = roll.RepeatConfig.LaneCount; i < count; i++)
            {
                if (loadLanes.IsSet(i))
                {
                    m_LanesToLoad.Add((i, roll.GetLaneState(i)));
                }
            }

            m_Location = new NetworkNode(Roll.AbsoluteDirectory);

        }

        public IRollTicket Roll { get; }
        public bool LoadInverted { get; }
        public bool SingleLaneMode { get; }
        public LaneType LoadedLaneMask { get; }

        /// <summary>
        /// This is computed lazily on each enumeration, so it reflects the roll's current web lanes
        /// rather than a stored copy.
        /// </summary>
        public IEnumerable<ILane> LoadedLanes
        {
            get
            {
                foreach (IWebLane lane in Roll.RepeatConfig.WebLanes)
                {
                    if (LoadedLaneMask.IsSet(lane.Index))
                    {
                        yield return lane;
                    }
                }
            }
        }

        public bool StoredLocally => m_Location.LocationKind == LocationKind.Local;

        public IEnumerable<(int, LaneProcessingState)> LanesToLoad => m_LanesToLoad;
    }
}
