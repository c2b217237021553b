/*
 * Scan-mode inspection settings for the stripe cameras, with change notification. A few inputs
 * accept writes, such as the physical stripe height, the encoder offset, and the gains and offsets
 * strings. Many other members are get-only values the implementation supplies, in pulses,
 * millimetres, lines or pixels. LimitEncoderOffsetPulses and LimitPhysicalStripeHeight take a
 * proposed new value and return one of the same type, so a caller can pass a candidate through
 * them before assigning it.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;

    public interface IScanModeInspectionSetting : INotifyPropertyChanged
    {
        bool BackingBarIsAngled { get; set; }

        int GlobalStripeOffset { get; set; }

        double HeightCompensationFactor { get; set; }

        double PhysicalStripeHeight_mm { get; set; }

        int PlacementOffset_mm { get; set; }

        int StripeCamera_EncoderStripeOffset_pulses { get; set; }

        /// <summary>
        /// Gains and offsets are stored as single strings, while the processed offsets and
        /// per-camera gains are read back as int array and double values.
        /// </summary>
        string StripeCameraDigitalGains { get; set; }

        string StripeOffsets { get; set; }

        int[] StripeOffsetsToProcess { get; }

        int StripeCamera_EncoderStripeHeight_pulses { get; }

        int StripeCamera_EncoderStripeHeightWithOffset_pulses { get; }

        double StripeCamera_EncoderStripeHeightWithOffset_mm_per_stripe { get; }

        double StripeCamera_EncoderResolution_mm { get; }

        double EncoderHighResolution_mm { get; }

        /// <summary>
        /// in scan direction
        /// </summary>
        double StripeCamera_StaticStripeCorrectionFactor { get; }

        double StripeCameraResolution_mm { get; }

        double CameraCorrectedStripeHeight_mm { get; }

        /// <summary>
        /// Stripe height is offered both as camera lines and as physical and camera-corrected
        /// millimetres, all get-only.
        /// </summary>
        int CameraStripeHeight_lines { get; }

        double CameraPhysicalStripeHeight_mm { get; }

        // Methods
        int LimitEncoderOffsetPulses(int newScanModeInspectionSetting_StripeCamera_EncoderStripeOffset_pulses);

        double LimitPhysicalStripeHeight(double newScanModeInspectionSetting_PhysicalStripeHeight_mm);

        int[] TraversingCameraSyncLedOffsetX { get; }

        int[] TraversingCameraSyncLedOffsetY { get; }

        double CorrectedStripeCameraResolutionMM { get; }

        int StripeWidthTotalNumberOfUsedPixels { get; }

        int AlignedStripeWidthTotalNumberOfUsedPixels { get; }

        int StripeWidthTotalNumberOfUnusedPixels { get; }

        bool MinimizeStripeWidth { get; }

        int[] StripeWidthNumberOfUsedPixels { get; }

        int[] LeftPaddings { get; }

        /// <summary>
        /// SetPadding takes a camera index together with a padding and a used width. The
        /// LeftPaddings and StripeWidthNumberOfUsedPixels arrays have no setters of their own.
        /// </summary>
        void SetPadding(int cameraIndex, int padding, int usedWidth);

        /// <summary>
        /// Key of the scan mode in use (for example "REFLECTIVE_BRIGHTFIELD").
        /// </summary>
        string SelectedSettingsKey { get; }

        /// <summary>
        /// Digital gain of one stripe camera, from StripeCameraDigitalGains.
        /// </summary>
        double GetDigitalGain(int cameraIndex);
    }
}
