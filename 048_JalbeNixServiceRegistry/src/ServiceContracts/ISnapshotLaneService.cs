using System;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.ServiceRegistry.ServiceContracts {
  /// <summary>
  /// Snapshot of lanes from one service, which is named by ServiceType.
  /// </summary>
  public interface ISnapshotLaneService {
    ServiceType ServiceType { get; }

    /// <summary>
    /// The latest lanes from the enabled service.
    /// </summary>
    ILane[] SnapshotInspectionLanes { get; }

    /// <summary>
    /// Web lanes held beside the inspection lanes.
    /// </summary>
    IWebLane[] SnapshotWebLanes { get; }

    /// <summary>
    /// Enabled state of lanes available from this service. Lanes
    /// that are disabled by the camera model/jobs are transmitted with
    /// lane index of -1 and this flag set to false, so they do not need
    /// to be filtered by the recipe.
    /// </summary>
    bool[] SnapshotLanesEnabled { get; }

    /// <summary>
    /// Convenient copy of enabled lanbes as a lane-type mask.
    /// </summary>
    LaneType EnabledLanesMask { get; }

    /// <summary>
    /// Event in case lanes get recalculated and publishde from the service.
    /// </summary>
    event Action LanesUpdated;
  }
}
