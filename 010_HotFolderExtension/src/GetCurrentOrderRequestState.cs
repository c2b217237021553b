/*
 * Answers GetCurrentOrderRequest by calling the workflow's GetCurrentOrder; Execute ignores its
 * argument, since that call takes no parameters.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;

namespace HotFolderExtension
{
	internal class GetCurrentOrderRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public GetCurrentOrderRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.GetCurrentOrder();
		}

		public Type GetRequestType()
		{
			return typeof(GetCurrentOrderRequest);
		}
	}
}
