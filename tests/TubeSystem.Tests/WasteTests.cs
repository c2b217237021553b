/*
 * Drives the auto-waste control repeat by repeat with faked settings and a faked lane service.
 * Each call to ProcessStates or ProcessNotInspected takes one repeat's defect info, advances the
 * lane states and returns the state for the web. The indexer, AllLanesWasteState, WasteMask and
 * the snapshot expose the result. The tests trace a full waste cycle on one lane, a lane index
 * past 32 and waste closed by uninspected repeats.
 */
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using Xunit;

namespace TubeSystem.Tests
{
    public class WasteTests
    {
        /// <summary>
        /// Each fake lane reports the given index and is enabled.
        /// </summary>
        private static ILane Lane(int index) => (ILane)Fake.Of(typeof(ILane), typeof(ILane)).Answer("Index", index).Answer("Enabled", true).Proxy;

        private static WasteOperationControl NewControl()
        {
            // Both fakes are registered before the control is constructed, so it finds these
            // values; a lane count of 2 matches the two lanes the tests pass.
            Fake.Settings(SettingsType.AutoWaste, typeof(IAutoWasteSettings))
                .Answer("ActivationCount", 3).Answer("StoreSamples", true).Answer("SampleDistance", 2);
            Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", 2);
            return new WasteOperationControl();
        }

        private static RecurringDefectsInfo Repeat(params int[] defectiveLanes)
        {
            // With no lanes given the repeat counts as defect-free, which is the good repeat that
            // ends waste.
            var info = new RecurringDefectsInfo { RepeatHasDefect = defectiveLanes.Length > 0 };
            foreach (int lane in defectiveLanes)
                info.DefectiveLanes.Set(lane);
            return info;
        }

        [Fact]
        public void ConsecutiveDefectiveRepeats_StartWaste_TakeSamples_AndEndWithTheFirstGoodRepeat()
        {
            Isolated.Run(() =>
            {
                var control = NewControl();
                var lanes = new[] { Lane(0), Lane(1) };
                var web = new WasteState[7];
                var lane0 = new WasteState[7];
                for (int r = 0; r < 7; r++)
                {
                    // Repeats 0 to 4 are defective on lane 0 only and repeats 5 and 6 are good, so
                    // the five bad repeats run through counting, start and sampling before the
                    // good ones stop it.
                    web[r] = control.ProcessStates(r < 5 ? Repeat(0) : Repeat(), lanes);
                    lane0[r] = control[0];
                    Assert.Equal(WasteState.None, control[1]);
                    // Lane 1 stays good, so the web as a whole never counts as all lanes in waste.
                    Assert.Equal(WasteState.None, control.AllLanesWasteState);
                }

                // Activation after 3 repeats; with a sample distance of 2 a sample follows every
                // second repeat in waste, announced one repeat ahead.
                var expected = new[]
                {
                    WasteState.WasteCounting, WasteState.WasteCounting, WasteState.Waste | WasteState.Start,
                    WasteState.Waste | WasteState.SampleComing, WasteState.Waste | WasteState.Sample,
                    WasteState.Stop, WasteState.None
                };
                // The state returned for the web matches lane 0's at every repeat, since lane 0 is
                // the only lane in waste.
                Assert.Equal(expected, web);
                Assert.Equal(expected, lane0);
            });
        }

        [Fact]
        public void LaneBeyondTheMaskInWaste_MarksNoOtherLane()
        {
            Isolated.Run(() =>
            {
                Fake.Settings(SettingsType.AutoWaste, typeof(IAutoWasteSettings)).Answer("ActivationCount", 1);
                Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", 34);
                var control = new WasteOperationControl();
                var lanes = new[] { Lane(1), Lane(33) };
                control.ProcessStates(Repeat(33), lanes);
                // With an activation count of 1 the first repeat already starts waste; the second
                // leaves lane 33 in plain Waste.
                control.ProcessStates(Repeat(33), lanes);

                Assert.Equal(WasteState.Waste, control[33]);
                // WasteMask is a 32-bit unsigned value with no bit for lane 33; it must stay 0
                // instead of marking lane 1, the other lane passed in.
                Assert.Equal(0u, control.WasteMask);
            });
        }

        [Fact]
        public void RepeatsWithoutInspection_CloseAnOpenWaste_ThenReturnToNormal()
        {
            Isolated.Run(() =>
            {
                var control = NewControl();
                var lanes = new[] { Lane(0), Lane(1) };
                for (int r = 0; r < 3; r++)
                    control.ProcessStates(Repeat(0, 1), lanes);
                // Both lanes are defective, so unlike the first test the web-wide state starts
                // waste too.
                Assert.Equal(WasteState.Waste | WasteState.Start, control.AllLanesWasteState);
                Assert.True(control.InWasteMode(0, 1));

                // An uninspected repeat closes open waste with Waste | Stop on the web and on each
                // lane; the next one finds nothing open and gives None.
                Assert.Equal(WasteState.Waste | WasteState.Stop, control.ProcessNotInspected(Repeat()));
                Assert.Equal(WasteState.Waste | WasteState.Stop, control[1]);
                Assert.Equal(WasteState.None, control.ProcessNotInspected(Repeat()));
                Assert.Equal(new[] { WasteState.None, WasteState.None }, control.GetWasteStateSnapshot(lanes));
            });
        }
    }
}
