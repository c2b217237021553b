/*
 * Forwards a LoadRollRequest to the workflow's LoadRoll and returns its result; arguments of any
 * other type reach LoadRoll as null through the as cast.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
	internal class LoadRollRequesttState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public LoadRollRequesttState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.LoadRoll(obj as LoadRollRequest);
		}

		public Type GetRequestType()
		{
			return typeof(LoadRollRequest);
		}
	}
}
