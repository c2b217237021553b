/*
 * Passes a JobLoadRequest to the workflow's LoadJob and returns its result; the as cast hands
 * LoadJob null if Execute receives another type.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
	internal class JobLoadRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public JobLoadRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.LoadJob(obj as JobLoadRequest);
		}

		public Type GetRequestType()
		{
			return typeof(JobLoadRequest);
		}
	}
}
