using System;

namespace JalbeNix.ServiceRegistry
{
  using TubeContracts.Configuration;
  using TubeContracts.Infrastructure;
  using JalbeNix.ServiceRegistry.ServiceContracts;

  /// <summary>
  /// Request and response API that drives orders, rolls, lanes and system state from outside.
  /// </summary>
  public interface IQLinkConnectService
  {
    /// <summary>
    /// Role of this station, press or rewinder.
    /// </summary>
    bool IsPress();
    bool IsRewinder();
    /// <summary>
    ///     Returns the Order with all related Rolls.
    /// </summary>
    AddOrderResponse AddOrder(AddOrderRequest request);

    /// <summary>
    ///     Add a position to an existing order
    /// </summary>
    AddOrderPositionResponse AddOrderPosition(AddOrderPositionRequest request);

    /// <summary>
    ///     Closes the current roll and adds a new roll to the order.
    /// </summary>
    SpliceResponse Splice(SpliceRequest request);

    /// <summary>
    ///     Changes the system state to the requested state
    /// </summary>
    SystemStates ChangeSystemState(SystemStates request);

    /// <summary>
    ///     Sets a Name for the current roll
    /// </summary>
    NameRollResponse NameRoll(NameRollRequest request);

    /// <summary>
    ///     Returns the current order
    /// </summary>
    GetOrderResponse GetOrder(GetOrderRequest request);

    /// <summary>
    /// Returns the current order irrespective of whether an ID has been requested by operator
    /// </summary>
    GetOrderResponse GetCurrentOrder();

    /// <summary>
    ///     Loads a roll into the inspection system.
    /// </summary>
    LoadRollResponse LoadRoll(LoadRollRequest request);

    /// <summary>
    ///     Returns the current system state.
    /// </summary>
    SystemStates GetCurrentSystemState();

    /// <summary>
    ///     Changes the repeat.
    /// </summary>
    /// <param name="request">The RepeatChangeRequest describing the repeat to load.</param>
    RepeatChangeResponse ChangeRepeat(RepeatChangeRequest request);

    /// <summary>
    ///     Changes the lanes.
    /// </summary>
    /// <param name="request">The LaneChangeRequest.</param>
    LaneChangeResponse ChangeLanes(LaneChangeRequest request);

    /// <summary>
    /// Resets production counters.
    /// </summary>
    CounterResetResponse ResetCounters(CounterResetRequest request);

    /// <summary>
    /// Loads a job from the request.
    /// </summary>
    JobLoadResponse LoadJob(JobLoadRequest request);

    /// <summary>
    ///     Something happen in the inspection/production/rewinder
    /// </summary>
    event Action<ConnectNotificationBase> InspectionEvent;
  }
}
