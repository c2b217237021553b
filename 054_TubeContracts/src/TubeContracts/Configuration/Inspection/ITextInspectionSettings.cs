/*
 * Extends the base zone inspection settings with flags for showing corners and for blurring first.
 */
namespace TubeContracts.Configuration.Inspection
{
    public interface ITextInspectionSettings : IZoneInspectionSettingsGeneration0
    {
        bool ShowCorners { get; set; }

        bool BlurFirst { get; set; }
    }
}
