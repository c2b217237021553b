/*
 * Tracks the current state in a chain of states, where each state names its successor and whether
 * it may be left. ChangeState advances one step only when the current state allows it and raises
 * StateChanged with the given roll ticket. Reset jumps directly to a state and raises the event
 * with a null ticket.
 */
using System;
using TubeContracts.QLink;

namespace TubeContracts.Pattern.StateMachine
{
    public class StateManager<U> where U : class, IState<U>
    {
        #region events

        public event Action<U, IRollTicketInfo> StateChanged = delegate { };

        #endregion

        #region functions

        public bool ChangeState(IRollTicketInfo prev)
        {
            var result = CurrentState.CanChange;
            if (result)
            {
                CurrentState = CurrentState.Next;
                StateChanged(CurrentState, prev);
            }
            return result;
        }

        #endregion

        protected void Reset(U state)
        {
            // Compares references, so resetting to the state already current raises no event.
            if(CurrentState != state )
            {
                CurrentState = state;
                StateChanged(CurrentState, null);
            }
        }

        #region properties

        /// <summary>
        /// Null until a derived class calls Reset, so ChangeState and Next must come after that
        /// call.
        /// </summary>
        public U CurrentState { get; private set; }

        public U Next { get { return CurrentState.Next; } }

        #endregion
    }
}
