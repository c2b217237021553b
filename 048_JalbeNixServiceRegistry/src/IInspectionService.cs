using System;
using TubeContracts.Inspection;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// IInspectionService contains all Functions to 
  /// Inspect the current Remoter and notify the rest of the world, 
  /// which changed. It contains internal states, 
  /// so for each Project it will instantiate itself again.(event overflow management). It exist between 
  /// separate devices.
  /// </summary>
  public interface IInspectionService
  {

      /// <summary>
      /// RepeatRegistered fires when a repeat is registered and RepeatInspected once its result
      /// exists.
      /// </summary>
      event Action<IRegisteredRepeat> RepeatRegistered;
      event Action<IRegisteredRepeat, IInspectionResult> RepeatInspected;
      event Action<object,InspectionChangedEventArgs> InspectionChanged;
      event Action<object, ReadyForInspectionEventArgs> ReadyForInspection;
      InspectedRepeatInfo LastInspectedRepeat { get; }
      IRegisteredRepeat PreviouslyRegisteredRepeat { get; }
      IInspectionResult PreviouslyInspectionResult { get; }

      // indicates, if we are inspecting the current tube
      bool InspectionEnabled { get; }

      /// <summary>
      /// Count of the lines in never shifting parts of interest by means of inspection
      /// </summary>
      double RepeatLines { get; }

      /// <summary>
      /// Activates the Inspection and gives live to the inspection object
      /// </summary>
      void ActivateInspection(bool keepWindowState = false);

      /// <summary>
      /// Deactivates the inspection and discards all instanceobjects and resets the picture
      /// </summary>
      void DeactivateInspection(string reason);
      /// <summary>
      /// Resets the Inspection state machine or, if requested , architecture as well and reinstantiates it.
      /// </summary>
      bool ResetCurrentRoll(bool isStateChangeRequested = false, bool askForConfirmation = false);

      /// <summary>
      /// Drops cached min and max images so they are built again.
      /// </summary>
      void InvalidateMinMaxImages();
  }
}
