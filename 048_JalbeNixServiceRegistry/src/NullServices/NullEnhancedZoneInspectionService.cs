/*
 * Enhanced zone inspection that does nothing: it calls Register on itself when constructed, always
 * reports Initialized, and ignores every call.
 */
using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry.NullServices
{
  public class NullEnhancedZoneInspectionService : IEnhancedZoneInspectionService
  {
    public NullEnhancedZoneInspectionService()
    {
      this.Register();
    }

    /// <summary>
    /// Events start with empty handlers, so invoking them needs no null check.
    /// </summary>
    public event Action AdvancedDefectInspectionSettingsAccepted = () => { };
    public event Action EnhancedZoneTypeChanged = () => { };
    public bool IsGrayScaleCamera { get; set; }

    public bool Initialized => true;

    public ServiceType ServiceType => ServiceType.EnhancedZoneInspection;

    public void FireSettingsChanged()
    {
    }

    public void Initialize()
    {
    }

    public void ShowSettingsWindow(IntPtr handle)
    {
    }
  }
}
