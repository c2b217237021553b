/*
 * An order service that has no orders. It registers itself with ServiceExtensions when
 * constructed, reports the Order service type, is never ready, and accepts every order or roll
 * call without effect.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Workflow
{
    public class NullOrderService : IOrderService, IService
    {
        public NullOrderService()
        {
            // Registration happens in the constructor, so creating an instance is enough to make
            // it available through the service registry.
            ServiceExtensions.Register(this);
        }

        #region IOrderService Members
        public  event Action<IOrder> OrderChanged = a => { };    

        public IOrder Current { get { return null; } }

        IOrder[] m_Orders = new IOrder[0];
        /// <summary>
        /// The same empty array is returned on each call.
        /// </summary>
        public IOrder[] Orders {get { return m_Orders; }}
        public bool HasOrders { get { return false; } }

        public bool m_IsReady { get { return false; } }

        #endregion

        #region IService Members
        public ServiceType ServiceType
        {
            get { return ServiceType.Order; }
        }
        public bool IsReady { get { return false; } }

        public IRollTicket CurrentRollTicket
        {
            get { return RollTicket.Empty; }
            // Any assigned ticket is dropped. The getter keeps returning RollTicket.Empty.
            set { Reset(); }
        }

        public bool CanChangeOrder()
        {
            return false;
        }

        public void Change(string orderID, bool storeCurrent = true)
        {
        }

        public Order FindOrder(string orderID)
        {
            return null;
        }

        public void FinishRoll()
        {
        }

        public void GenerateNewRollTicket()
        {
        }

        public void NameProductionRoll(NameRollRequest request)
        {
        }

        public void Reset()
        {
        }
       
        public void UpdateRepeatConfig(bool settingsChanged)
        {
        }
        #endregion IService
    }
}
