namespace JalbeNix.ServiceRegistry
{
  using System;
  using JalbeNix.ServiceRegistry.ServiceContracts;

  /// <summary>
  /// Raises outgoing notifications and forwards requests coming from the connect interface.
  /// </summary>
  public interface IQLinkConnectNotificationService
  {
    /// <summary>
    /// Raize Inspection event
    /// </summary>
    void RaiseInspectionEvent(ConnectNotificationBase notification);

    /// <summary>
    ///     Next Roll has been sealed event (therefore can be changed)
    /// </summary>
    event Action<double, int, double, double , double[]> RepeatConfigurationChangeRequest;

    /// <summary>
    ///     Splice required event
    /// </summary>
    event Action SpliceRequest;

    /// <summary>
    ///     New state has been requested
    /// </summary>
    event Action<SystemStates> SystemStateRequest;

    /// <summary>
    ///     Load roll request from the 3rd party software (e.g. Connect)
    /// </summary>
    event Func<string, string, bool> LoadRollRequest;

    /// <summary>
    ///     Load lane template request from the 3rd party software (e.g. Connect)
    /// </summary>
    event Action<string> LoadTemplateRequest;

    /// <summary>
    /// Asks for the roll to be reset; the two flags are forwarded to the reset.
    /// </summary>
    event Action<bool, bool> ResetRoll;
  }
}
