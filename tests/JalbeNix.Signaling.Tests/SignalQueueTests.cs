/*
 * Drives the signal queue through a Machine of fakes. Each test registers output strategies or
 * settings and adds signals at a repeat. It then feeds camera positions or waste events and checks
 * when signals start, are reached, are shifted or leave the queue. In these tests a signal added
 * at repeat r gets stop position r + 1, so a signal added at 20 stops at 21.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brilato.Licensing;
using JalbeNix.Controller.Contracts;
using JalbeNix.Signaling.Interface;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using Xunit;

namespace JalbeNix.Signaling.Tests
{
    public class SignalQueueTests
    {
        [Fact]
        public void SignalsAddedForARepeat_ComeOutAtThatRepeatForTheirConsumer_AndAreRemovedOnceEveryConsumerIsDone()
        {
            Machine.Run(m =>
            {
                // Two consumers: the alarm 5 repeats behind the camera, a defect output 4.5 behind.
                var alarm = m.Output.RegisterStrategy(SignalTypes.Inspection, SignalOutputStrategies.Alarm, IOStrategies.DefectPin);
                m.Output.RegisterStrategy(SignalTypes.Inspection, SignalOutputStrategies.DefectFound, IOStrategies.None);
                // The signal at 30 is added before the one at 20, yet the queue hands out the one
                // at 20 first, as next shows below.
                var second = m.Add(30);
                var first = m.Add(20);
                Assert.Equal((21.0, 31.0), (first.StopPosition, second.StopPosition));

                // At 25.9 the alarm, 5 repeats behind the camera, has not yet reached stop 21 (21
                // + 5 = 26), but next already names the coming signal.
                Assert.Empty(alarm.GetSignals(25.9, out _, out var next));
                Assert.Same(first, next);
                Assert.Equal(new[] { first }, alarm.GetSignals(26, out double alarmPosition, out next));
                Assert.Equal((21.0, second), (alarmPosition, next));

                m.Line(26);
                Assert.Equal(new[] { "21:DefectPin" }, m.Started);
                // Once the alarm strategy has handed a signal out, it does not hand it out again.
                Assert.Empty(alarm.GetSignals(26, out _, out next));
                Assert.Same(second, next);
                Assert.Equal(2, m.Queue.Count);

                // The defect output is done with it 2.5 repeats later: only then it leaves.
                m.Line(29);
                Assert.Equal(new[] { "21" }, m.Reached);
                Assert.Equal(1, m.Queue.Count);
            });
        }

        [Fact]
        public void SignalsFinishedOnTheSameLine_AreAllReported()
        {
            Machine.Run(m =>
            {
                m.Output.RegisterStrategy(SignalTypes.Inspection, SignalOutputStrategies.DefectFound, IOStrategies.None);
                m.Add(20);
                m.Add(21);

                // The jump from 26 to 40 passes both stops on one line, and both must still be
                // reported. OrderBy keeps the check from depending on the report order.
                m.Line(26);
                m.Line(40);
                Assert.Equal(new[] { "21", "22" }, m.Reached.OrderBy(r => r));
                Assert.Equal(0, m.Queue.Count);
            });
        }

        [Fact]
        public void SignalWithinTheWasteOffsetOfTheWasteStart_IsShiftedPastTheWaste()
        {
            Machine.Run(m =>
            {
                // Every licence feature except the archiver is on.
                m.Licence.On("IsLicenseFeatureEnabled", a => (Licenses)a[0] != Licenses.QLink_Archiver);
                m.Rewinder.Answer("WorkflowToWasteOffset", 300);
                m.Configure(("RewindHandling", RewindHandling.ClearStripeQueue));
                // The fake raises no PropertyChanged when an answer changes, so the test raises it
                // by hand for the new RewindHandling value.
                m.IOSettings.Raise("PropertyChanged", m.IOSettings.Proxy, new PropertyChangedEventArgs("RewindHandling"));
                var signal = m.Add(20);

                // Waste from 19 to 25; the stop at 21 lies within the 3 repeats offset.
                m.Waste.Raise("OnWasteStart", 1900L);
                // While the waste is open, the signal is out of the queue.
                Assert.Equal(0, m.Queue.Count);
                m.Waste.Raise("OnWasteStop", 2500L);
                Assert.Equal((1, 27.0), (m.Queue.Count, signal.StopPosition));
            });
        }

        [Fact]
        public void SkippedSignal_DrivesNoPin_AndLeavesTheQueueWhenPassed()
        {
            Machine.Run(m =>
            {
                m.Output.RegisterStrategy(SignalTypes.Inspection, SignalOutputStrategies.DefectFound, IOStrategies.DefectPin);
                m.Add(20);
                // Skipping by the repeat 20 succeeds, while CanSkip gives false for 21, the
                // signal's stop position.
                Assert.True(m.Queue.Skip(20, true));
                Assert.False(m.Queue.CanSkip(21));

                // Steps(25, 29) gives nine positions, 25, 25.5 … 29, hence nine zeros: Out1 never
                // rises while the skipped signal passes its stop.
                Assert.Equal("000000000", m.Travel(Machine.Steps(25, 29))[IOPins.Out1]);
                Assert.Equal(0, m.Queue.Count);
            });
        }

        [Fact]
        public void TooFastToStopAtTheTarget_WarnsWithBothSpeeds_AndStillQueuesTheSignal()
        {
            Machine.Run(m =>
            {
                var texts = new List<string>();
                m.StatusMessage.On("SetText", a => { texts.Add((string)a[0]); return null; });
                m.Configure(("RewinderControlForCurrentModeEnabled", true));
                // 2 m/s, while 1.48 m/s is the most that still stops within the 1 m to the target.
                m.Camera.Answer("CurrentSpeed", 2.0);

                m.Add(20);

                Assert.Single(texts);
                // The figures are per minute: 120 is the current 2.0 m/s times 60, and 88.9
                // matches 1.48 m/s times 60.
                Assert.StartsWith("WARNING: System speed would need to be at least 88.9", texts[0]);
                Assert.EndsWith("Currently, it is at 120 m/s.", texts[0]);
                // The warning does not keep the signal out of the queue.
                Assert.Equal(1, m.Queue.Count);
            });
        }
    }
}
