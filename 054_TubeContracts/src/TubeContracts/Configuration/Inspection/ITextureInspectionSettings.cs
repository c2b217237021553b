/*
 * Extends zone inspection settings with texture-specific blob, blur, lane and preprocessing
 * parameters. Only IsForegroundDarkOnBright, BlobsLightTolerancePercentage and
 * SelectedOverlayImage are settable here, and every other member is get-only. Blob limits come as
 * both sizes and area percentages.
 */
namespace TubeContracts.Configuration.Inspection
{
    using System.Windows;

    using TubeContracts.Enums.Inspection;

    public interface ITextureInspectionSettings : IZoneInspectionSettingsGeneration0
    {
        bool IsForegroundDarkOnBright { get; set; }

        bool ApplyRegistrationAfterPreprocessing { get; }

        int PreprocessingErosionDilationRadius { get; }

        bool SuppressBackgroundDefects { get; }

        double BlobsLightTolerancePercentage { get; set; }

        int BlobsLightTolerance { get; }

        Size BlobSizeMin { get; }

        int BlobMinAreaInPercent { get; }

        Size BlobSizeMax { get; }

        int BlobMaxAreaInPercent { get; }

        int BlurRadius { get; }

        int[] MaximumNumberOfFilledHolesPerLane { get; }

        double[] LanesArea { get; }

        SelectedTextureInspectionOverlayImage SelectedOverlayImage { get; set; }
    }
}
