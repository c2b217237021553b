/*
 * Snapshot lane service that does nothing: it calls Register when constructed and implements the
 * snapshot interface explicitly, returning empty arrays and a default lane mask.
 */
using System;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
// ReSharper disable EventNeverSubscribedTo.Global
// ReSharper disable CheckNamespace
// ReSharper disable UnusedParameter.Global

namespace JalbeNix.ServiceRegistry.NullServices
{
    using JalbeNix.ServiceRegistry.ServiceContracts;

    public class NullISnapshotLaneService : IService, ISnapshotLaneService
  {
    public NullISnapshotLaneService()
    {
      this.Register();
    }

    public ServiceType ServiceType => ServiceType.SnapshotLane;

    /// <summary>
    /// These members are reachable only through an ISnapshotLaneService reference, not through the
    /// class type.
    /// </summary>
    ILane[] ISnapshotLaneService.SnapshotInspectionLanes => Array.Empty<ILane>();
    IWebLane[] ISnapshotLaneService.SnapshotWebLanes => Array.Empty<IWebLane>();
    bool[] ISnapshotLaneService.SnapshotLanesEnabled => Array.Empty<bool>();
    LaneType ISnapshotLaneService.EnabledLanesMask => default;

    /// <summary>
    /// Empty add and remove accessors discard every subscription, so handlers are never stored or
    /// called.
    /// </summary>
    event Action ISnapshotLaneService.LanesUpdated
    {
      add { }
      remove { }
    }
  }
}
