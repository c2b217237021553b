/*
 * Forwards a LaneChangeRequest to the workflow's ChangeLanes; with the as cast, an argument of
 * another type arrives there as null.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
	internal class LaneChangeRequestState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public LaneChangeRequestState(IQLinkConnectService workflow)
		{
			m_Workflow = workflow;
		}

		public object Execute(object obj)
		{
			return m_Workflow.ChangeLanes(obj as LaneChangeRequest);
		}

		public Type GetRequestType()
		{
			return typeof(LaneChangeRequest);
		}
	}
}
