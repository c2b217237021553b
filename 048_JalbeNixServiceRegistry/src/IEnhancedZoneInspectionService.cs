/*
 * Contract for enhanced zone inspection: shows its settings window under a native window handle,
 * holds a grayscale camera flag and raises settings events.
 */
using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
  public interface IEnhancedZoneInspectionService : IInitializableService, IService
  {
    event Action AdvancedDefectInspectionSettingsAccepted;
    event Action EnhancedZoneTypeChanged;

    bool IsGrayScaleCamera { get; set; }
    void ShowSettingsWindow(IntPtr handle);
    void FireSettingsChanged();
  }
}
