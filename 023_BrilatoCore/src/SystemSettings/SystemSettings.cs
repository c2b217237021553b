namespace Brilato.Core.SystemSettings
{
    // The system settings below replace the TubeBase system setting classes named in their
    // comments; the compatibility update maps the old names to them.

    /// <summary>
    /// Formerly TubeBase.nqSystemSettingWasteConfiguration.
    /// </summary>
    public class WasteConfiguration
    {
    }

    public class nqSystemSettingZoneProcessing
    {
    }

    public class nqSystemSettingRollMap
    {
    }

    public class nqSystemSettings
    {
    }

    /// <summary>
    /// Formerly nqSystemSettingDistanceMonitoring.
    /// </summary>
    public class DistanceMonitoringSettings
    {
    }

    /// <summary>
    /// Formerly TubeBase.nqSystemSettingsDefectQueue.
    /// </summary>
    public class DefectQueueSettings
    {
    }

    /// <summary>
    /// Formerly TubeBase.SystemSettings.nqSystemSettingsDefectViewEnhancement.
    /// </summary>
    public class DefectViewEnhancementSettings
    {
    }

    public class nqSystemSettingsPlacement
    {
    }

    /// <summary>
    /// Formerly TubeBase.SystemSettings.PdfComparisonConfiguration.
    /// </summary>
    public class PdfComparisonSettings
    {
    }

    /// <summary>
    /// Formerly RegistrationZoneZoomToolConfiguration / RegistrationZoneZoomToolSettings.
    /// </summary>
    public class RegistrationSettings
    {
    }

    public class nqHardwareDefinition
    {
    }
}
