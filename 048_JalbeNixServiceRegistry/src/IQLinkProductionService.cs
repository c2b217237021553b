using System;
using TubeContracts.Enums.QLink;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;

#nullable enable

namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Production and inspection state for roll tickets.
  /// </summary>
  public interface IQLinkProductionService
  {
    /// <summary>
    /// Called before a Production state change is completed. This allows listeners to use the same RollID for the new state as for
    /// the previous one. This is useful for example if an operator changes production or inspection mode right after a new JobID has been
    /// accepted. With the PreSetRollID, CacheControl, JobManager, SlnkDistributor and FileWatching can use the same FolderIO for the new state as for the old.
    /// </summary>
    event Action<string> PreSetRollID;

    /// <summary>
    /// Called as soon as the state changes. This event can fire when the system goes into Production or into Inspection mode.
    /// </summary>
    event Action<IProductionState, IRollTicketInfo> StateChanged;

    /// <summary>
    /// IsInProduction is meaningful only when IsEnabled is true.
    /// </summary>
    bool IsEnabled { get; }
    bool IsInProduction { get; }
    IProductionState CurrentState { get; }

    /// <summary>
    /// Changes the state after asking for confirmation and given the previous RollTicketInfo.
    /// </summary>
    bool ChangeState(IRollTicketInfo prev);

    void RenameRoll(IRollInfoInput rollInfo, QLinkRollInfoSelectionFlags flags);

    /// <summary>
    /// rollID may be null when reading fails; lane is read only when parseLane is set.
    /// </summary>
    bool TryGetRollAndLanesByBarcode(out string? rollID, out int lane, bool parseLane);
    }
}
