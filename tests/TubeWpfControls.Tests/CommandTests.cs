using System;
using TubeWpfControls.Commands;
using Xunit;

namespace TubeWpfControls.Tests
{
    // Only the command classes run here: everything else in TubeWpfControls needs WPF, which Mono lacks.
    public class CommandTests
    {
        [Fact]
        public void ActionCommandRunsItsActionWithTheParameterWhileThePredicateAllows()
        {
            object received = null;
            var enabled = false;
            var command = new ActionCommand(p => received = p, p => enabled && p != null);

            Assert.False(command.CanExecute("x"));
            enabled = true;
            Assert.True(command.CanExecute("x"));
            Assert.False(command.CanExecute(null));

            command.Execute("x");
            Assert.Equal("x", received);

            // Without a predicate (e.g. new ActionCommand(p => Confirm())) the command is always enabled.
            Assert.True(new ActionCommand(p => { }).CanExecute(null));
        }

        [Fact]
        public void EventHandlerCommandRaisesItsHandlerWithItselfAsSenderAndRejectsNoHandler()
        {
            object sender = null, parameter = null;
            var command = new EventHandlerCommand((s, p) => { sender = s; parameter = p; });

            command.Execute(42);

            Assert.Same(command, sender);
            Assert.Equal(42, parameter);
            Assert.Throws<ArgumentNullException>(() => new EventHandlerCommand(null));
        }
    }
}
