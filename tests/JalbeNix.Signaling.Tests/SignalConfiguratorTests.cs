/*
 * A single test checks how the licence gates signal configuration. Rewinder, defect and alarm
 * control are all enabled, but the licence reports RewinderControl as disabled. The slow-down and
 * final-stop pins stay low, and only the alarm drives Out1, which a timer later releases.
 */
using System.Threading;
using Brilato.Licensing;
using JalbeNix.Controller.Contracts;
using Xunit;

namespace JalbeNix.Signaling.Tests
{
    public class SignalConfiguratorTests
    {
        [Fact]
        public void WithoutTheRewinderControlLicence_OnlyTheTimedAlarmDrivesAPin()
        {
            Machine.Run(m =>
            {
                // Every licence feature reports enabled except RewinderControl.
                m.Licence.On("IsLicenseFeatureEnabled", a => (Licenses)a[0] != Licenses.RewinderControl);
                m.Configure(("RewinderControlForCurrentModeEnabled", true), ("DefectControlForCurrentModeEnabled", true), ("AlarmControlEnabled", true));
                m.Add(20);

                // The alarm fires at the defect distance (26); slow-down and final stop stay off.
                var levels = m.Travel(Machine.Steps(25, 32));
                // Out1 rises at 26 and stays high through 32; unlike the defect hold, travel does
                // not release it.
                Assert.Equal(("001111111111111", "000000000000000", "000000000000000"), (levels[IOPins.Out1], levels[IOPins.Out3], levels[IOPins.Out4]));

                // The alarm timer (500 ms) drops the pin.
                for (int i = 0; i < 150 && m.Board.Outputs != IOPins.None; i++) Thread.Sleep(20);
                // The loop above waits at most about 3 seconds (150 × 20 ms) for the timer to
                // clear the outputs.
                Assert.Equal(IOPins.None, m.Board.Outputs);
            });
        }
    }
}
