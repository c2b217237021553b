/*
 * Defines the three production states: no workflow, make-ready and in production. Each has a fixed
 * Id, a name given at construction and CanChange always true. The static ProductionStates class
 * builds a single instance of each and wires their Next links. The chain runs NoWorkflow to
 * MakeReady to InProduction and back to MakeReady, so following Next never returns to NoWorkflow.
 */
using TubeContracts.Enums.QLink;
using TubeContracts.Pattern.StateMachine;
using TubeContracts.QLink.Production;

namespace JalbeNix.QLink.Services.ProductionState
{
    public class ProductionStateMakeReady : IProductionState
    {
        private IProductionState _nextState;

        public ProductionStateMakeReady(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Internal so only this assembly can wire the chain; Next stays null until this is called.
        /// </summary>
        internal void setNextState(IProductionState nextState)
        {
            _nextState = nextState;
        }

        #region IProductionState 

        public string Name { get; private set; }

        public ProductionStateID Id { get { return ProductionStateID.MakeReady; } }

        public IProductionState Next { get { return _nextState; } }

        public bool CanChange { get { return true; } }

        #endregion
    }

    public class ProductionStateInProduction : IProductionState
    {
        private IProductionState _nextState;

        public ProductionStateInProduction(string name)
        {
            Name = name;
        }

        internal void setNextState(IProductionState nextState)
        {
            _nextState = nextState;
        }

        #region IProductionState

        public string Name { get; private set; }

        public ProductionStateID Id { get { return ProductionStateID.InProduction; } }

        public IProductionState Next { get { return _nextState; } }

        public bool CanChange { get { return true; } }

        #endregion
    }

    public class ProductionStateNoWorkflow : IProductionState
    {
        IProductionState _nextState;

        public ProductionStateNoWorkflow(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Protected internal, unlike the other two states, so derived types elsewhere can also
        /// rewire this state.
        /// </summary>
        protected internal void setNextState(IProductionState nextState)
        {
            _nextState = nextState;
        }

        #region IProductionState

        public string Name { get; private set; }

        public ProductionStateID Id { get { return ProductionStateID.NoWorkflow; } }

        public IProductionState Next { get { return _nextState; } }

        public bool CanChange { get { return true; } }

        #endregion
    }

    public static class ProductionStates
    {
        /// <summary>
        /// The static constructor runs once before first use, and all three objects exist before
        /// any link is set, so no Next ends up null.
        /// </summary>
        static ProductionStates()
        {
            NoWorkflow = new ProductionStateNoWorkflow("NoWorkflow");
            MakeReady = new ProductionStateMakeReady("MakeReady");
            InProduction = new ProductionStateInProduction("InProduction");

            NoWorkflow.setNextState(MakeReady);
            MakeReady.setNextState(InProduction);
            // Closing the loop here makes production alternate between make-ready and
            // in-production indefinitely.
            InProduction.setNextState(MakeReady);
        }

        /// <summary>
        /// Get-only auto-properties can only be assigned in the static constructor, so these
        /// instances cannot be swapped later.
        /// </summary>
        public static ProductionStateNoWorkflow NoWorkflow { get; }
        public static ProductionStateMakeReady MakeReady { get; }
        public static ProductionStateInProduction InProduction { get; }
    }
}
