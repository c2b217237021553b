/*
 * A single test of CamLineCounters. It chains four cycles, each built from the previous one and
 * its count of missed triggers. It then spans from the first to the last cycle and checks which
 * line ranges intersect the missed stripes.
 */
using System.Collections.Generic;
using Brilato.Core;
using JalbeNix.Vision.Contracts;
using TubeContracts.Hardware;
using Xunit;

namespace JalbeNix.CameraLogic.Tests
{
    public class CamLineCountersTests
    {
        [Fact]
        public void LinesHandedOnOverSeveralCycles_KnowBothTheirMissedRanges()
        {
            // Stripes of 100 lines: cycle 1 misses one trigger ([0,100)), cycles 2 and 3 miss
            // none, cycle 4 misses one ([400,500)).
            var first = new CamLineCounters(1);
            var cycle = first;
            foreach (var missed in new[] { 1, 0, 0, 1 })
            {
                cycle = new CamLineCounters(cycle, new[] { missed }, new ISimpleCameraStripe[1], new List<StripeInfo>(), 100, 0);
            }

            var lines = new CamLineCounters(first, cycle, true);

            // Four cycles plus two missed triggers make six stripes of 100 lines, so the span runs
            // from 0 to 600.
            Assert.Equal((0L, 600L), (lines.Start, lines.Stop));
            Assert.True(lines.IntersectMissing(450, 460));
            Assert.True(lines.IntersectMissing(300, 600));
            Assert.True(lines.IntersectMissing(50, 60));
            // [100,400) lies wholly between the two missed ranges [0,100) and [400,500).
            Assert.False(lines.IntersectMissing(100, 400));
        }
    }
}
