/*
 * Exposes duration limits and a flash-duration step, and maps integer inputs to TimeSpan durations
 * and delays.
 */
using System;

namespace JalbeNix.Controller.Contracts
{
    public interface ITimingsCalculator
    {
        TimeSpan MinDuration { get; }

        TimeSpan MaxDuration { get; }

        double FlashDurationIncrementInMicrons { get; }

        TimeSpan GetValidInputDurations(int inputValue);

        TimeSpan GetValidFlashDelay(int value);

        TimeSpan GetNearestFlashDuration(int rounded);
    }
}
