/*
 * Forwards a GetOrderRequest to the workflow's GetOrder; Execute's as cast passes null for any
 * other argument type, and GetRequestType names the handled type.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;

namespace HotFolderExtension
{
	internal class GetOrderRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public GetOrderRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.GetOrder(obj as GetOrderRequest);
		}

		public Type GetRequestType()
		{
			return typeof(GetOrderRequest);
		}
	}
}
