using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Reports and resets the camera error state and controls its status window.
    /// </summary>
    public interface ICameraStatusService
    {
        /// <summary>
        /// Get information whether the cs has new messages.
        /// </summary>
        CameraStatusErrorLevel ErrorLevel { get; }

        /// <summary>
        /// Call before ToggleCameraStatusWindow.
        /// </summary>
        void InitializeWindow();

        /// <summary>
        /// This method toggles the visibility of CameraStatus.
        /// </summary>
        void ToggleCameraStatusWindow();

        /// <summary>
        /// Clears the collected errors so ErrorLevel can drop again.
        /// </summary>
        void ResetErrors();
    }
}
