/*
 * Tests the exit window's buttons and the measured lanes' start request. Each test runs through
 * StartTests.OnOwnRegistry, so it gets its own STA thread and an empty registry. The exit test
 * gives ApplicationService a TubeScanMain that was allocated without running a constructor. When a
 * button click reaches the main form it throws, and the stack trace shows the path the click took.
 * WpfFact skips tests whose types need PresentationFramework.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeForms;
using TubeScan.Services;
using Xunit;

namespace TubeScan.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// The main form has WPF fields, so its type only loads where PresentationFramework is
        /// there (not under Mono).
        /// </summary>
        public sealed class WpfFactAttribute : FactAttribute
        {
            public WpfFactAttribute()
            {
                // With an assembly-qualified name and no throw flag, Type.GetType returns null
                // when the assembly can't be loaded, so the skip reason is set only where WPF is
                // absent.
                if (Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                    Skip = "TubeScanMain needs WPF (PresentationFramework)";
            }
        }

        [WpfFact]
        public void ExitWindowButtons_CloseTheMainFormWithTheirShutdownFlags() => StartTests.OnOwnRegistry(() =>
        {
            // A main form that was never built: closing it fails inside exitWindow_CloseProgram,
            // which shows the button got there.
            new ApplicationService { TubeScanMainForm = (TubeScanMain)FormatterServices.GetUninitializedObject(typeof(TubeScanMain)) };
            // Each pass sets the two flags opposite to each other. The asserts after the window
            // closes expect both to be swapped: with shutdown true, GotoOSOnExit starts true and
            // must end false, and PCShutdownAllowed starts false and must end true.
            foreach (var shutdown in new[] { false, true })
            {
                tsProductionData.Instance.GotoOSOnExit = shutdown;
                tsProductionData.Instance.PCShutdownAllowed = !shutdown;
                using (var window = new ExitWindow())
                {
                    window.Show();
                    // Single fails unless exactly one button carries the text, so a missing or
                    // duplicated button fails the test here.
                    var button = window.Controls.OfType<Button>().Single(b => b.Text == (shutdown ? "Shut down PC" : "Exit TubeScan"));
                    var error = Assert.ThrowsAny<Exception>(() => button.PerformClick());
                    Assert.Contains(nameof(TubeScanMain.exitWindow_CloseProgram), error.StackTrace);
                    // The window must be hidden even though the click threw.
                    Assert.False(window.Visible);
                }
                Assert.Equal(shutdown, tsProductionData.Instance.PCShutdownAllowed);
                Assert.Equal(!shutdown, tsProductionData.Instance.GotoOSOnExit);
            }
        });

        [Fact]
        public void StartMeasure_RequestsAReferenceImage() => StartTests.OnOwnRegistry(() =>
        {
            var lanes = new MeasuredLanesService();
            int requests = 0;
            lanes.ReferenceImageRequested += () => requests++;
            // A start request with true must raise exactly one reference request and leave the
            // service waiting for the reference; a following request with false must not raise
            // another, so the count stays at 1.
            lanes.TriggerStartRequest(true);
            Assert.Equal(1, requests);
            Assert.Equal(LaneServiceState.WaitingForReference, lanes.State);
            lanes.TriggerStartRequest(false);
            Assert.Equal(1, requests);
        });
    }
}
