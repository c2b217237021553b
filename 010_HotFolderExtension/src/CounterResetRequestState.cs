/*
 * Forwards a CounterResetRequest to the workflow's ResetCounters and returns its result; an
 * argument of another type is passed on as null by the as cast.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;

namespace HotFolderExtension
{
	internal class CounterResetRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public CounterResetRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.ResetCounters(obj as CounterResetRequest);
		}

		public Type GetRequestType()
		{
			return typeof(CounterResetRequest);
		}
	}
}
