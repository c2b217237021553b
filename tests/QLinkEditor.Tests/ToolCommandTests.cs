/*
 * Checks how CheckedTextRelayCommand picks its text and handles checking, built the way the
 * editor's lane and online-status buttons build it. Local flags stand in for the editor state, so
 * each assertion can flip one flag and read the result.
 */
using System.ComponentModel;
using TubeWpfControls.Commands;
using Xunit;

namespace QLinkEditor.Tests
{
    /// <summary>
    /// The editor's tool buttons (lane tool, online status) use the checked text commands built as
    /// in WorkflowEditorMainWindow.CommandLane / CommandRollMapOnlineStatus.
    /// </summary>
    public class ToolCommandTests
    {
        [Fact]
        public void LaneCommandTextFollowsTheSelectedLaneAndCheckingRunsTheSetter()
        {
            // The lambdas capture these flags, so changing them later changes Text and IsChecked
            // without rebuilding the command.
            bool hasSelectedLane = false, selectedLaneDisabled = false, laneToolOn = false;
            var command = new CheckedTextRelayCommand(null, p => { },
                p => hasSelectedLane, p => selectedLaneDisabled, "<X>", "Off", "On",
                p => laneToolOn = p, p => laneToolOn);
            string changed = null;
            command.PropertyChanged += (s, e) => changed = e.PropertyName;

            // With no selected lane the text is the first of the three strings; a lane turns it to
            // the third, and a disabled lane to the second.
            Assert.Equal("<X>", command.Text);
            hasSelectedLane = true;
            Assert.Equal("On", command.Text);
            selectedLaneDisabled = true;
            Assert.Equal("Off", command.Text);

            // Setting IsChecked goes through the setter delegate, and reading it goes through the
            // getter, so both end up on laneToolOn.
            command.IsChecked = true;
            Assert.True(laneToolOn);
            Assert.True(command.IsChecked);
            Assert.Equal("IsChecked", changed);
        }

        [Fact]
        public void OnlineStatusShowsOfflineForAnOfflineEditorEvenThoughItCannotRun()
        {
            // CanExecute reports false, yet the disabled condition alone still chooses the second
            // text.
            var command = new CheckedTextRelayCommand(null, p => { },
                p => false, p => true, "DEMO", "OFFLINE", "ONLINE", p => { }, p => false);

            Assert.False(command.CanExecute(null));
            Assert.Equal("OFFLINE", command.Text);
        }
    }
}
