/*
 * Snaps requested flash durations and delays to values the controllers accept. Durations go up to
 * the next multiple of a fixed tick step and are capped at 1980 ticks (198 µs); anything at or
 * below the minimum returns the minimum. Delays are clamped to -100..1000 µs.
 */
using JalbeNix.Controller.Contracts;
using System;
using NLog;
using System.Linq;
namespace JalbeNix.Controller.Timing
{
    public class IlluminationTimingsCalculator : ITimingsCalculator
    {
		public TimeSpan MaxDuration { get; } = new TimeSpan(1980);
		public TimeSpan MinDuration { get; }

		public const long FlashDurationDefaultInTicks = 450;
        public long FlashDurationIncrementInTicks;
        public double FlashDurationIncrementInMicrons { get; }

        public const double FlashDelayMinimumInMicrons = -100;
        public const double FlashDelayMaximumInMicrons = 1000;

		public IlluminationTimingsCalculator(int flashDurationIncrementTicks, TimeSpan minDuration)
		{
			MinDuration = minDuration;
			FlashDurationIncrementInTicks = flashDurationIncrementTicks;
			FlashDurationIncrementInMicrons = new TimeSpan(FlashDurationIncrementInTicks).ToMicrons();
		}

        public TimeSpan GetValidInputDurations(int inputValue)
        {
            // With an 80-tick (8 µs) minimum, an input of 5 returns 8 µs; with a zero minimum, 0
            // and negative inputs return zero.
            if (inputValue <= MinDuration.ToMicrons())
            {
                return MinDuration;
            }
            return GetNearestFlashDuration(inputValue);
        }

        public TimeSpan GetValidFlashDelay(int value)
        {
			return Math.Min(Math.Max(value, FlashDelayMinimumInMicrons), FlashDelayMaximumInMicrons).FromMicrons();
		}

        public TimeSpan GetNearestFlashDuration(int wholeNumber)
        {
            // Walks up from one step. With 0.8 µs steps, an input of 5 passes 0.8, 1.6, 2.4, 3.2
            // and 4.0, then stops at 4.8 because that rounds to 5, giving 48 ticks.
            double nearestTicks = FlashDurationIncrementInMicrons;
            double max = MaxDuration.ToMicrons();
            while (Math.Round(nearestTicks, 1) <= max)
            {
                if (Math.Round(nearestTicks) >= wholeNumber)
                {
                    break;
                }

                nearestTicks += FlashDurationIncrementInMicrons;
            }

            // Above the cap the loop overshoots (248 × 0.8 = 198.4), so Min brings the result back
            // to 198 µs.
            return Math.Min(Math.Round(nearestTicks, 1), max).FromMicrons(); 
        }
    }
}
