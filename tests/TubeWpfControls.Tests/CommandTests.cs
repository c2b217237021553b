using System;
using TubeWpfControls.Commands;
using Xunit;

namespace TubeWpfControls.Tests
{
    // Only the command classes run here: everything else in TubeWpfControls needs WPF, which Mono lacks.
    public class CommandTests
    {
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
