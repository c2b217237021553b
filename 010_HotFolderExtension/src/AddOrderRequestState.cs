/*
 * Bridges AddOrderRequest to the workflow's AddOrder; the as cast in Execute turns an argument of
 * any other type into null, and GetRequestType names AddOrderRequest.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;

namespace HotFolderExtension
{
	internal class AddOrderRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public AddOrderRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.AddOrder(obj as AddOrderRequest);
		}

		public Type GetRequestType()
		{
			return typeof(AddOrderRequest);
		}
	}
}
