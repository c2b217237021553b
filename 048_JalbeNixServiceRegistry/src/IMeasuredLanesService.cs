namespace JalbeNix.ServiceRegistry
{
  using System;
  using TubeContracts.Infrastructure;

  /// <summary>
  /// IMeasuredLanesService is responsible measuring the lane widths and offsets like the trim trolley position.
  /// </summary>
  public interface IMeasuredLanesService : IInitializableService, IService
  {
      /// <summary>
      /// Measured lane widths and offsets.
      /// </summary>
      double[] GetLanes();
      LaneServiceState State { get; }
      /// <summary>
      /// Numeric fault code of the measuring device.
      /// </summary>
      int Fault { get; }
      /// <summary>
      /// start is true to request the start of measuring and false to stop it.
      /// </summary>
      void TriggerStartRequest(bool start);
      void SetTrimKnifes(bool useTrimKnives);
      /// <summary>
      /// Raised when measuring needs a reference image.
      /// </summary>
      event Action ReferenceImageRequested;
    }
}
