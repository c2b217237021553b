/*
 * Contract for the defect queue view. It is shown with the machine-stopped and inspection states,
 * and it can be hidden, minimized or reset. It exposes the queued defects and checks processed
 * lines against the queue. Events report selections, releases, hiding and changes to whether a
 * defect may be selected.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.ServiceRegistry
{
  using System;

  public interface IDefectQueueService
  {
      event Action ClearDefectAndRewinderControlQueuesRequested;
      event Action<IDefect, DefectSelectionAction> DefectSelected;
      event Action Released;
      event Action Hidden;
      event Action<bool> CanSelectDefectChanged;

      bool IsLicensed { get; }
      bool CanSelectDefect { get; set; }
      void Show(bool machineStopped, bool inspectionEnabled);
      void Hide();
      void Minimize();
      void Reset();
      IDefect[] GetDefects();
      void SkipNextDefectToBePlaced();
      void ResetQueue(bool removeDefects);
      void RemoveDefects();
      bool InDefectQueue(long processedLine);
  }
}
