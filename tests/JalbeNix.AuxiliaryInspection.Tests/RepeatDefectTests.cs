/*
 * Drives the lane and recurring defect counters through repeats one step at a time and checks what
 * they report after each step. Each test runs against a fresh object.
 */
using System.Drawing;
using Xunit;

namespace JalbeNix.AuxiliaryInspection.Tests
{
    public class RepeatDefectTests
    {
        [Fact]
        public void LaneIsDefectWhileItsCurrentRepeatHasDefectsAndTheAreaSumExceedsTheLimit()
        {
            var lanes = new LaneDefects(100, 2);
            lanes.SetLaneInfo(0, 300, 2); // 3 repeats, more than 2 defects; lane 1 keeps 1 repeat, limit 1
            int[][] counts = { new[] { 1, 1 }, new[] { 2, 0 }, new[] { 0, 2 }, new[] { 1, 0 } };
            var masks = new uint[counts.Length];
            for (int r = 0; r < counts.Length; r++)
            {
                if (r > 0)
                    lanes.NextRepeat();
                lanes.CurrentRepeatLaneDefectBlobCount = counts[r];
                lanes.AddLaneDefect();
                // Passing true only on the last repeat resets the mask, so the extra call after
                // the loop must return 0. The expected masks follow the existing comment: lane 0
                // is flagged at repeat 1 (1+2=3>2) and at repeat 3 (2+0+1=3>2), but not at repeat
                // 2, where it has no defect of its own. Lane 1 is flagged as bit 2 at repeat 2
                // (2>1).
                masks[r] = lanes.GetLaneDefectMaskAndReset(r == counts.Length - 1);
            }

            Assert.Equal(new uint[] { 0, 1, 2, 1 }, masks);
            Assert.Equal(0u, lanes.GetLaneDefectMaskAndReset());
        }

        [Fact]
        public void DefectRecursOnlyAtTheSameCylinderPositionAndCell()
        {
            var recurring = new RecurringDefects(new Size(100, 100), new Size(10, 10), 2, 3, 2);

            Assert.False(recurring.IsRecurringDefect(15, 25, 1));
            recurring.NextRepeat();
            Assert.False(recurring.IsRecurringDefect(15, 25, 1)); // other cylinder position
            recurring.NextRepeat();

            // After two NextRepeat calls, (12,28) falls in the same 10×10 cell as (15,25), so the
            // point now counts as recurring. (55,55) lies in another cell.
            Assert.True(recurring.IsRecurringDefect(12, 28, 1));
            Assert.False(recurring.IsRecurringDefect(15, 25, 0)); // unstructured history is kept apart
            Assert.False(recurring.IsRecurringDefect(55, 55, 1));
        }
    }
}
