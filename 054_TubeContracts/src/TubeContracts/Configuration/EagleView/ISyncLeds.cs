namespace TubeContracts.Configuration.EagleView
{
    using System;

    public interface ISyncLeds
    {
        /// <summary>
        /// One byte per entry, so each threshold lies from 0 to 255.
        /// </summary>
        byte[] BrightnessThreshold { get; }

        /// <summary>
        /// Readonly, calculated through <see cref="SyncLedOffsetAveragingElementCount"/> and camera line time
        /// </summary>
        double LedAverageWidth_mm { get; }
        byte[] LedMaxOffBrightness { get; set; }
        byte[] LedMinOnBrightness { get; set; }
        byte LedsSearchBrightnessThreshold { get; set; }
        /// <summary>
        /// X and Y positions are kept in two parallel arrays indexed by LED.
        /// </summary>
        int[] LedX { get; set; }
        int[] LedY { get; set; }
        double MaxOffVsMinOnBrightnessWeight { get; set; }
        bool PositionsValid { get; }
        int SearchEnd { get; }
        int SearchStart { get; }
        double SearchStart_mm { get; set; }
        int SearchWidth { get; }
        double SearchWidth_mm { get; set; }
        int StripeShowLeftPosition { get; set; }
        int SyncLedOrientation { get; }
        bool SyncLedOrientationInvert { get; set; }
        bool SyncLedStripeInvert { get; set; }

        /// <summary>
        /// Sync led average width in px
        /// </summary>
        int SyncLedOffsetAveragingElementCount { get; set; }

        /// <summary>
        /// Raised when BrightnessThreshold changes.
        /// </summary>
        event Action BrightnessThresholdChanged;
        event Action LedsLocationsChanged;
        event Action SearchStart_mm_Changed;
        event Action SearchWidth_mm_Changed;
        event Action SyncLedOffsetAveragingElementCountChanged;

        /// <summary>
        /// Led position corrected to the led average width
        /// </summary>
        /// <param name="ledIndex"></param>
        /// <returns></returns>
        double X_mm(int ledIndex);
    }
}
