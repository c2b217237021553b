/*
 * Inspection service that does nothing: it calls Register when constructed, reports inspection
 * disabled with no previous repeat or result, and turns activation, deactivation and invalidation
 * into no-ops.
 */
using System;
using TubeContracts.Inspection;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry.NullServices
{
  public class NullInspectionService : IService, IInspectionService
  {
    public NullInspectionService()
    {
      this.Register();
    }
    
    public ServiceType ServiceType => ServiceType.Inspection;
    public InspectedRepeatInfo LastInspectedRepeat => default;
    public IRegisteredRepeat PreviouslyRegisteredRepeat => null;
    public IInspectionResult PreviouslyInspectionResult => null;
    /// <summary>
    /// The setter throws away its value, so InspectionEnabled reads false after any assignment.
    /// </summary>
    public bool InspectionEnabled { get => false; set { } }
    /// <summary>
    /// Fixed at 100 and never changed after construction.
    /// </summary>
    public double RepeatLines { get; } = 100;
    public event Action<IRegisteredRepeat> RepeatRegistered;
    public event Action<IRegisteredRepeat, IInspectionResult> RepeatInspected;
    public event Action<object, InspectionChangedEventArgs> InspectionChanged;
    public event Action<object, ReadyForInspectionEventArgs> ReadyForInspection;
    public void ActivateInspection(bool keepWindowState = false)
    {
    }

    public void DeactivateInspection(string reason)
    {
    }

    public void InvalidateMinMaxImages()
    {
    }

    /// <summary>
    /// Returns false for any arguments, so callers always see that no reset happened.
    /// </summary>
    public bool ResetCurrentRoll(bool isStateChangeRequested = false, bool askForConfirmation = false)
    {
      return false;
    }
  }
}
