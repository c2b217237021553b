/*
 * Stripe camera acquisition settings: area-of-interest offsets and shifts, buffer counts,
 * timeouts, color saturation and white balance averages. Most of these accept writes.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;

    public interface IStripeCameraSettings
    {
        int AoiExpansionSize { get; set; }

        int AoiStartOffset { get; set; }

        int CameraHShift { get; set; }

        int[] CameraIDSequenceForCopyStripe { get; }

        int CameraVShift { get; set; }

        int ColorSaturationU { get; set; }

        int ColorSaturationV { get; set; }

        int HiddenCameraAoiExtensionBottom { get; set; }

        int NumberOfStripeBuffers { get; set; }

        int ReconnectTimeout_ms { get; set; }

        /// <summary>
        /// Sensor height, width and width sum are get-only, so callers read them but cannot change
        /// them here.
        /// </summary>
        int StripeCameraSensorHeightPX { get; }

        int StripeCameraSensorWidthPX { get; }

        int StripeCameraSensorWidthSumPX { get; }

        int[] StripeOffsets { get; set; }

        bool UnlockAllBuffersOnAPINoDestMem { get; set; }

        bool UseWhiteBalance { get; set; }

        int WaitForNextImageMasterCameraTimeout_ms { get; set; }

        int WhiteBalBlueAverage { get; set; }

        int WhiteBalGreenAverage { get; set; }

        int WhiteBalRedAverage { get; set; }

        bool UseDirectDebayering { get; set; }

        bool PauseResumeCameraAfterTimeout { get; set; }

        /// <summary>
        /// This interface does not inherit INotifyPropertyChanged; it declares its own
        /// PropertyChanged event of the same handler type, which implementers must supply.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shift of the white balance gains: the averages are scaled by 2^divider (0..7).
        /// </summary>
        int WhiteBalanceShiftDivider { get; }
    }
}
