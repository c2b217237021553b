/*
 * Wraps one lane's index and processing state for binding. Its CommandNextState only raises
 * StateChangeRequested with itself. The owner decides the new state and pushes it back through
 * UpdateState, which then raises the State change.
 */
namespace JalbeNix.RollMap.UI.LaneState {
    using System;
    using Microsoft.Xaml.Behaviors.Core;
    using TubeContracts.Pattern;
    using TubeContracts.QLink;

    public class LaneStateViewModel : NotifyPropertyChanged {
        /// <summary>
        /// Starts with a no-op handler, so executing the command with no subscriber does nothing.
        /// </summary>
        public event Action<LaneStateViewModel> StateChangeRequested = b => { /* Nothing */ };

        public LaneStateViewModel(int lane, LaneProcessingState state = LaneProcessingState.NoDefect) {
            this.Lane = lane;
            this.State = state;
            this.CommandNextState = new ActionCommand(ChangeState);
        }
        public ActionCommand CommandNextState { get; }
        public int Lane { get; }
        public LaneProcessingState State { get; private set; }
        internal void UpdateState(LaneProcessingState newState) {
            State = newState;
            NotifyPropertyChange("State");
        }

        private void ChangeState() {
            StateChangeRequested(this);
        }
    }
}
