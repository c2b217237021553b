/*
 * Tests StateManager: Reset sets the current state and raises StateChanged unless that state is
 * already current, and ChangeState moves to CurrentState.Next while the current state's CanChange
 * allows it. The refusal comes from the state being left: the step into locked succeeds, the step
 * out of it fails.
 */
using System.Collections.Generic;
using TubeContracts.Pattern;
using TubeContracts.Pattern.StateMachine;
using Xunit;

namespace TubeContracts.Tests
{
    public class StateManagerTests
    {
        private class State : IState<State>
        {
            public State(string name, bool canChange) { Name = name; CanChange = canChange; }
            public string Name { get; }
            public State Next { get; set; }
            public bool CanChange { get; }
        }

        private class Manager : StateManager<State>
        {
            /// <summary>
            /// Start only hands its state to Reset.
            /// </summary>
            public void Start(State state) => Reset(state);
        }

        [Fact]
        public void ChangeStateFollowsNextUntilAStateRefuses()
        {
            var waiting = new State("waiting", true);
            var running = new State("running", true);
            var locked = new State("locked", false);
            waiting.Next = running;
            running.Next = locked;
            locked.Next = waiting;
            var manager = new Manager();
            var seen = new List<string>();
            // The second argument is not used.
            manager.StateChanged += (s, roll) => seen.Add(s.Name);

            manager.Start(waiting);
            manager.Start(waiting); // same state: no event
            Assert.True(manager.ChangeState(null));
            Assert.True(manager.ChangeState(null));
            // locked.CanChange is false, so the call fails, the state stays locked and Next still
            // reports waiting.
            Assert.False(manager.ChangeState(null));

            Assert.Same(locked, manager.CurrentState);
            Assert.Same(waiting, manager.Next);
            Assert.Equal(new[] { "waiting", "running", "locked" }, seen);
        }
    }
}
