/*
 * Bridges AddOrderPositionRequest to the workflow service: Execute casts its argument with as, so
 * any other type reaches AddOrderPosition as null, and GetRequestType reports the handled type.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;

namespace HotFolderExtension
{
	internal class AddOrderPositionRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public AddOrderPositionRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.AddOrderPosition(obj as AddOrderPositionRequest);
		}

		public Type GetRequestType()
		{
			return typeof(AddOrderPositionRequest);
		}
	}
}
