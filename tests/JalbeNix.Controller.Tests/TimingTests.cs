/*
 * Checks how IlluminationTimingsCalculator maps inputs to tick durations. With 8 as the first
 * argument, 45 maps to 448 ticks (56 × 8); with 64, 10 maps to 128 (2 × 64). Results are then held
 * between the minimum and 1980 ticks, and delays between -1000 and 10000 ticks.
 */
using System;
using JalbeNix.Controller.Timing;
using Xunit;

namespace JalbeNix.Controller.Tests
{
    public class TimingTests
    {
        [Fact]
        public void Timing_SnapsDurationUpToIncrementWithinMinAndMax()
        {
            var v3 = new IlluminationTimingsCalculator(8, TimeSpan.FromTicks(80));
            var v2 = new IlluminationTimingsCalculator(64, TimeSpan.Zero);

            Assert.Equal(TimeSpan.FromTicks(448), v3.GetValidInputDurations(45));
            Assert.Equal(TimeSpan.FromTicks(128), v2.GetNearestFlashDuration(10));
            Assert.Equal(TimeSpan.FromTicks(48), new IlluminationTimingsCalculator(8, TimeSpan.Zero).GetValidInputDurations(5));
        }

        [Fact]
        public void Timing_ClampsToMinimumMaximumAndDelayRange()
        {
            var v3 = new IlluminationTimingsCalculator(8, TimeSpan.FromTicks(80));

            // The 80-tick minimum lifts an input of 5 above the 48 ticks it gives when the minimum
            // is zero.
            Assert.Equal(TimeSpan.FromTicks(80), v3.GetValidInputDurations(5));
            Assert.Equal(TimeSpan.FromTicks(1980), v3.GetNearestFlashDuration(500));
            Assert.Equal(TimeSpan.FromTicks(-1000), v3.GetValidFlashDelay(-500));
            Assert.Equal(TimeSpan.FromTicks(10000), v3.GetValidFlashDelay(2000));
            Assert.Equal(45, TimeSpan.FromTicks(450).ToRoundedMicrons());
        }
    }
}
