/*
 * Traversing camera geometry and view options: resolution, image sizes, registration area,
 * rotation, mirroring flags and zoom. Nearly every member is get-only; only
 * ImageRotationToggleIndex and the three AoiZoom values accept writes.
 */
namespace TubeContracts.Configuration
{
    using System.Drawing;
    using TubeContracts.Enums;

    public interface ITraversingCameraConfiguration
    {
        double TraversingCameraResolution { get; }
        Size CylinderImageSize { get; }
        Rectangle TraversingCameraRegistrationArea { get; }
        int TraversingCameraImageWidth { get; }
        int TraversingCameraImageHeight { get; }
        int NumberOfRepeats { get; }

        /// <summary>
        /// DefaultImageRotation is a Rotation4 value, and ImageRotationToggleIndex is the only
        /// rotation member that can be set.
        /// </summary>
        Rotation4 DefaultImageRotation { get; }
        int ImageRotationToggleIndex { get; set; }
        bool InverseRepeatCountLogic { get; }

        byte ProcessingAreaAlpha { get; }

        double ProcessingAreaOpacity { get; }

        bool IsLateralImageRotation { get; }

        double AoiZoomFactor { get; set; }
        double AoiZoomLeft { get; set; }
        double AoiZoomTop { get; set; }

        bool SwapXPosition { get; }
        bool SwapYPosition { get; }
        double StepperMotorResolution { get; }
        int ReferenceImageWidth { get; }
        double StepperMotorCorrectionFactor { get; }

        bool KeepDetailImageCentered { get; }
    }
}
