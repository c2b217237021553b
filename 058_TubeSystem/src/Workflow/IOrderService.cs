using System;
using TubeContracts.QLink;
using TubeSystem.Workflow.NetCounters;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace TubeSystem.Workflow
{
    /// <summary>
    /// Provide all order information needed for the production changes  in the line
    /// Handles thenext roll baseic on the current value if requested
    /// </summary>
    public interface IOrderService
    {
        /// <summary>
        /// Raised when the order is changed - at a minimum during the constructor phase
        /// </summary>
        event Action<IOrder> OrderChanged;

        /// <summary>
        /// The current operating order
        /// </summary>
        IOrder Current { get; }

        /// <summary>
        /// False means Current may be the placeholder order; see IOrder.IsNoOrder.
        /// </summary>
        bool HasOrders { get; }

        /// <summary>
        /// Callers should wait for this before calling Change or FinishRoll.
        /// </summary>
        bool IsReady { get;  }

        /// <summary>
        /// All orders, including current plus previous from load
        /// </summary>
        IOrder[] Orders { get; }

        /// <summary>
        /// Continously maintained roll ticket for the next roll - updated  whenever 
        /// a new roll is generated.
        /// This is NOT the next roll to print, but the one to use for the NEXT roll to print!
        /// </summary>
        IRollTicket CurrentRollTicket{ get; set;}

        /// <summary>
        /// Defines which order is active - and switch all others off.
        /// </summary>
        /// <param name="orderID"></param>
        void Change(string orderID, bool storeCurrent = true);

        /// <summary>
        /// Returns the order with teh specified ID
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        Order FindOrder(string orderID);

        /// <summary>
        /// Called to indicate a roll has been completed by the user and the counters have to updated
        /// </summary>
        void FinishRoll();

        /// <summary>
        /// Updates the internal rollticket
        /// </summary>
        void GenerateNewRollTicket();

        /// <summary>
        /// Wipes any persisted order information from disk, 
        /// Stops the timer
        /// </summary>
        void Reset();

        /// <summary>
        /// Names the roll now in production; see INextRollService.Set(NameRollRequest) for the
        /// roll-naming state this affects.
        /// </summary>
        void NameProductionRoll(NameRollRequest request);

        /// <summary>
        /// Call after the repeat settings change so that counters use the new repeat layout.
        /// </summary>
        void UpdateRepeatConfig(bool settingsChanged);

        /// <summary>
        /// Can change order is true, if the recent roll is not contianing defects 
        /// When true, the custom bookmark list is emptied.
        /// </summary>
        /// <returns></returns>
        bool CanChangeOrder();
    }
}
