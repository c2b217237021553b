using System.Collections.Generic;
using TubeContracts.QLink;

namespace TubeSystem.Workflow.NetCounters
{
    /// <summary>
    /// An order has at least Name and a list of positions
    /// </summary>
    public interface IOrder
    {
        /// <summary>
        /// The stable key used by IOrderService.FindOrder and Change; OrderDescription is only for
        /// display.
        /// </summary>
        string OrderID { get; }

        /// <summary>
        /// this is the public name chosen by the user on the web art work in production
        /// </summary>
        string OrderDescription { get; set; }

        /// <summary>
        /// The Directory where all sub positions resides
        /// </summary>
        string Directory { get;  }

        /// <summary>
        /// A summary of all the storage, like roll counters for orders with multiple rolls
        /// </summary>
        OrderNetCounter OrderCounter { get;  }

        /// <summary>
        /// All positions on the order
        /// </summary>
        List<OrderPosition> OrderPositions { get; }

        /// <summary>
        /// Counts only the rolls of the given article, not the rolls of the whole order.
        /// </summary>
        int GetRollCount(string articleName);

        /// <summary>
        /// Returns the current position the web production is working on
        /// </summary>
        IOrderPosition CurrentPosition { get; }

        /// <summary>
        /// Per-roll counters across all positions. OrderCounter holds their sum.
        /// </summary>
        IEnumerable<RollNetCounter> RollCounters { get; }

        /// <summary>
        /// Adds a position during the construction phase
        /// </summary>
        /// <param name="articleName"></param>
        /// <param name="templateName"></param>
        void AddPosition(string articleName, string templateName);

        /// <summary>
        /// Returns the total netto number of nettolabels
        /// </summary>
        long TotalNettoLabels { get; }

        /// <summary>
        /// Returns the total number of repeat labels
        /// </summary>
        long TotalNettoRepeats { get; }

        /// <summary>
        /// Is true if the name of the order is the dummy name there is no order
        /// </summary>
        bool IsNoOrder { get; }

        /// <summary>
        /// Resets the whole order
        /// </summary>
        void Reset();

        /// <summary>
        /// Stores this order
        /// </summary>
        void Store();

        /// <summary>
        /// Main method to call to update the counters of any order order based 
        /// on the current roll
        /// </summary>
        /// <param name="roll"></param>
        /// <param name="InspectionOffAsDefect"></param>
        void UpdateRollCounters(IRollTicket roll, bool InspectionOffAsDefect);

        /// <summary>
        /// Updated with the current inspection mode applicatble
        /// </summary>
        /// <param name="roll"></param>
        void UpdateRollCounters(IRollTicket roll);

        /// <summary>
        /// Updates all counters based on the web counters provided in the intreface
        /// </summary>
        /// <param name="workflowCounters"></param>
        void UpdateWorkflowCounters(WebNetCountersSupport workflowCounters);

        /// <summary>
        /// Adds the roll only to CurrentPosition, so the correct position has to be active first.
        /// </summary>
        void AddRollToCurrentPosition(IRollTicket roll, bool countLabelsAsBadWhenInspectionIsOff);
    }
}
