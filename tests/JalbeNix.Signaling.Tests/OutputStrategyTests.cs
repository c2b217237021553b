/*
 * Each test drives a Machine through a sequence of camera line positions and checks the level
 * strings it returns for output pins Out1, Out3 and Out4. A test first selects an output strategy,
 * either through configuration values or by registering one directly for a signal type. It then
 * adds a signal or an immediate signal to the queue, travels, and compares the pin strings. Where
 * the test needs them, it also checks the started-pin records and whether the signal has left the
 * queue. The travel positions are what make the timing visible: half-repeat steps show when a pin
 * rises and falls, and a step back in position shows the reaction to rewinding.
 */
using System.Linq;
using JalbeNix.Controller.Contracts;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Inspection;
using Xunit;

namespace JalbeNix.Signaling.Tests
{
    /// <summary>
    /// Out1 is the defect (and reverse) pin, Out3 slow-down, Out4 final stop. A signal for repeat 20
    /// stops at 21. Level strings give the pin after each camera line, from the first line on.
    /// </summary>
    public class OutputStrategyTests
    {
        /// <summary>
        /// With QueueClearedSignal on and the camera's last stripe at 20, a ClearQueue signal needs
        /// no target repeat and runs from the current position.
        /// </summary>
        [Fact]
        public void ImmediateSignal_HoldsTheQueueClearedOutputForTheSignalDuration_ThenLeavesTheQueue()
        {
            Machine.Run(m =>
            {
                m.Configure(("QueueClearedSignal", true));
                m.Camera.Answer("LastCameraStripe", Machine.Stripe(20));
                m.Queue.Add(m.Queue.CreateImmediateSignal(SignalTypes.ClearQueue));

                // 19.5 .. 24: starts at once, held from the next stripe for 2 repeats.
                var levels = m.Travel(Machine.Steps(19.5, 24));

                // There are ten characters, one per half-repeat step from 19.5 to 24. The five 1s
                // cover 20 through 22, and the pin is low again from 22.5.
                Assert.Equal("0111110000", levels[IOPins.Out3]);
                // The clear-queue output is recorded as the slow-down pin (Out3), started at
                // repeat 20, the stripe the camera reported.
                Assert.Equal(new[] { "20:SlowDownPin" }, m.Started);
                Assert.Equal(0, m.Queue.Count);
            });
        }

        /// <summary>
        /// With both counters at 2, no signal is queued at all. The two pins flip together on their
        /// own every two lines.
        /// </summary>
        [Fact]
        public void Toggle_FlipsTheDefectAndSlowDownPinsEveryCounterLines()
        {
            Machine.Run(m =>
            {
                m.Configure(("DefectControlToggleCounter", 2), ("SlowDownToggleCounter", 2));

                // Steps 1 to 4 give seven lines, so the pattern reads two high, two low, two high,
                // then one low.
                var levels = m.Travel(Machine.Steps(1, 4));

                Assert.Equal(("1100110", "1100110"), (levels[IOPins.Out1], levels[IOPins.Out3]));
            });
        }

        /// <summary>
        /// Both strategies are bound straight to the defect pin and must give identical timing for
        /// a signal at 20.
        /// </summary>
        [Theory]
        [InlineData(SignalOutputStrategies.DefectFound)]
        [InlineData(SignalOutputStrategies.ForcedLengthDefectFound)]
        public void DefectOutput_IsHeldFromTheDefectDistanceForTheSignalDuration(SignalOutputStrategies strategy)
        {
            Machine.Run(m =>
            {
                // Registering binds the Inspection signal type to the strategy and to the
                // DefectPin IO strategy, without going through configuration.
                m.Output.RegisterStrategy(SignalTypes.Inspection, strategy, IOStrategies.DefectPin);
                m.Add(20);

                // 25 .. 29: reached at 25.5 (defect distance less a stripe), held 26 .. 28.
                Assert.Equal("001111100", m.Travel(Machine.Steps(25, 29))[IOPins.Out1]);
                // Once the hold ends, the signal is gone from the queue.
                Assert.Equal(0, m.Queue.Count);
            });
        }

        /// <summary>
        /// Defect control plus ForceSignalLength yields the same "001111100" as the
        /// ForcedLengthDefectFound strategy registered directly in the theory above.
        /// </summary>
        [Fact]
        public void ForceSignalLength_WiresTheForcedDefectOutput_InsteadOfTheAlarm()
        {
            Machine.Run(m =>
            {
                m.Configure(("DefectControlForCurrentModeEnabled", true), ("ForceSignalLength", true));
                m.Add(20);

                Assert.Equal("001111100", m.Travel(Machine.Steps(25, 29))[IOPins.Out1]);
            });
        }

        /// <summary>
        /// Travel goes forward to 27 and then one half-step back to 26.5.
        /// </summary>
        [Fact]
        public void DefectFoundReverse_AssertsOnTheSecondForwardStripe_AndDropsWhenTravelReverses()
        {
            Machine.Run(m =>
            {
                m.Configure(("DefectControlForCurrentModeEnabled", true), ("RewindHandling", RewindHandling.RewindReverse));
                m.Add(20);

                var levels = m.Travel(25, 25.5, 26, 26.5, 27, 26.5);

                // The pin is high from 26 to 27 and drops on the backward step, before its
                // two-repeat hold has run out.
                Assert.Equal("001110", levels[IOPins.Out1]);
                // Dropping on reversal still removes the signal from the queue.
                Assert.Equal(0, m.Queue.Count);
            });
        }

        /// <summary>
        /// In forward-only travel the reverse variant releases at 28 ("001111000"), one line
        /// earlier than DefectFound, which is still high at 28.
        /// </summary>
        [Fact]
        public void DefectFoundReverse_HoldsThePinForTheSignalDuration_WhileTravelGoesForward()
        {
            Machine.Run(m =>
            {
                m.Configure(("DefectControlForCurrentModeEnabled", true), ("RewindHandling", RewindHandling.RewindReverse));
                m.Add(20);

                // Asserted at 26, held for 2 repeats (4 stripes).
                Assert.Equal("001111000", m.Travel(Machine.Steps(25, 29))[IOPins.Out1]);
            });
        }

        /// <summary>
        /// Six lane pins are available, and lane index i drives the pin at position i in that list.
        /// Lanes 3 and 4 therefore give Out4 and Out5.
        /// </summary>
        [Fact]
        public void TenLanes_ResetClearsThePinsOfTheLanesItSet()
        {
            Machine.Run(m =>
            {
                m.IOSettings.Answer("AvailableLaneIOPins", new[] { IOPins.Out1, IOPins.Out2, IOPins.Out3, IOPins.Out4, IOPins.Out5, IOPins.Out6 });
                // Only lanes 3 and 4 are in the inspection snapshot, matching the bits set in the
                // signal's lane mask below.
                m.Lanes.Answer("SnapshotInspectionLanes", new[] { 3, 4 }.Select(i => (ILane)Fake.Of(typeof(ILane)).Answer("Index", i).Proxy).ToArray());
                var io = new IO10LanesStrategy();
                var signal = m.Queue.CreateSignal(20, 1, SignalTypes.Inspection);
                signal.LaneMask = LaneType.Get(3) | LaneType.Get(4);

                io.Set(0, signal);
                Assert.Equal(IOPins.Out4 | IOPins.Out5, m.Board.Outputs);
                // Reset clears exactly the pins that Set raised, leaving the board with no
                // outputs.
                io.Reset();
                Assert.Equal(IOPins.None, m.Board.Outputs);
            });
        }

        /// <summary>
        /// Rewinder control alone selects the slow-down and final-stop outputs for a signal at 20.
        /// </summary>
        [Fact]
        public void SlowDown_StartsBeforeTheTarget_AndFinalStopTakesOverForTheSignalDuration()
        {
            Machine.Run(m =>
            {
                m.Configure(("RewinderControlForCurrentModeEnabled", true));
                m.Add(20);

                // 25 .. 32: slow-down 5 repeats before the target less a stripe (25.5), final stop 2
                // repeats before it (29), which clears slow-down; done at 31.
                var levels = m.Travel(Machine.Steps(25, 32));

                // Out3 is high from 25.5 to 28.5 and goes low at 29 when final stop takes over.
                // Out4 is high from 29 to 30.5.
                Assert.Equal("011111110000000", levels[IOPins.Out3]);
                Assert.Equal("000000001111000", levels[IOPins.Out4]);
                // Both pins are recorded as started at repeat 21 rather than the signal's 20.
                Assert.Equal(new[] { "21:SlowDownPin", "21:FinalStopPin" }, m.Started);
                Assert.Equal(0, m.Queue.Count);
            });
        }

        /// <summary>
        /// Calibration is registered with no IO strategy, and the immediate signal starts at the
        /// camera's last stripe, 20.
        /// </summary>
        [Fact]
        public void BrakingCalibration_SlowsDownUntilTheSpeedSettles_ThenStopsUntilTheMachineStopped()
        {
            Machine.Run(m =>
            {
                m.Output.RegisterStrategy(SignalTypes.Calibration, SignalOutputStrategies.Calibration, IOStrategies.None);
                m.Camera.Answer("LastCameraStripe", Machine.Stripe(20));
                m.Queue.Add(m.Queue.CreateImmediateSignal(SignalTypes.Calibration));

                // Each phase ends after more than 1000 lines without a new lowest / highest speed.
                var levels = m.Travel(Enumerable.Repeat(20.0, 2010).ToArray());
                Assert.Equal(new string('1', 1002) + new string('0', 1008), levels[IOPins.Out3]);
                Assert.Equal(new string('0', 2002) + new string('1', 8), levels[IOPins.Out4]);

                // MachineStopped clears every output at once.
                m.Camera.Raise("MachineStopped", m, new CameraStripeEventArgs(Machine.Stripe(20)));
                Assert.Equal(IOPins.None, m.Board.Outputs);
                m.Line(20);
                // The signal has left the queue after the line that follows the stop.
                Assert.Equal(0, m.Queue.Count);
            });
        }

        /// <summary>
        /// The signal is added with type SlowDown; rewinder control with Pharma handling drives
        /// both the forward stop and the rewind.
        /// </summary>
        [Fact]
        public void PharmaForward_StopsAtTheDefect_ThenRewindsUntilItIsBackPastTheMargin()
        {
            Machine.Run(m =>
            {
                m.Configure(("RewinderControlForCurrentModeEnabled", true), ("RewindHandling", RewindHandling.Pharma));
                m.Add(20, SignalTypes.SlowDown);

                var forward = m.Travel(Machine.Steps(25, 31));
                Assert.Equal("0111111100000", forward[IOPins.Out3]);
                Assert.Equal("0000000011110", forward[IOPins.Out4]);
                // Stopping forward does not finish the signal; it stays queued for the rewind
                // phase.
                Assert.Equal(1, m.Queue.Count);

                // Reporting the stop at stripe 31 switches the signal to rewinding, which the
                // travel back from 20 to 18 then exercises.
                m.Camera.Raise("MachineStopped", m, new CameraStripeEventArgs(Machine.Stripe(31)));
                // Rewinding: reverse (Out1) and slow-down until 2 repeats behind the defect (18.5).
                var back = m.Travel(Machine.Steps(20, 18));
                // Steps 20, 19.5, 19, 18.5 and 18: reverse and slow-down are high for the first
                // three and both low from 18.5.
                Assert.Equal(("11100", "11100"), (back[IOPins.Out1], back[IOPins.Out3]));
                Assert.Equal(0, m.Queue.Count);
            });
        }

        /// <summary>
        /// Only the strategy is registered, with IO strategy None, yet Out1, Out3 and Out4 still
        /// change below.
        /// </summary>
        [Fact]
        public void PharmaReverse_SlowsDownAtTheFirstDefect_ReversesAndStopsNearTheTarget()
        {
            Machine.Run(m =>
            {
                m.Output.RegisterStrategy(SignalTypes.Inspection, SignalOutputStrategies.PharmaRewinderControl, IOStrategies.None);
                m.Add(20);

                // 31: slowing down; 31.5: reversing; going back, final stop while the target position
                // (camera - 10 - final-stop distance 2) is within 2.5 repeats of the defect.
                var levels = m.Travel(31, 31.5, 31, 30.5, 30, 29.5);

                // Reverse is high at 31.5, 31 and 30.5, and low again at 30.
                Assert.Equal("011100", levels[IOPins.Out1]);
                // Final stop is high only on the way back at 31 and 30.5.
                Assert.Equal("001100", levels[IOPins.Out4]);
                // The slow-down string is checked at 31 and from the second 31 on; its value at
                // 31.5 is left unchecked.
                Assert.Equal(('1', "1100"), (levels[IOPins.Out3][0], levels[IOPins.Out3].Substring(2)));
                Assert.Equal(0, m.Queue.Count);
            });
        }
    }
}
