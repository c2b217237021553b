/*
 * Adapts a deserialized name-roll request to the workflow service: GetRequestType tells the caller
 * which type to deserialize into, and Execute casts the object with `as`, so a mismatched object
 * reaches NameRoll as null.
 */
using Grapevine.Server;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using System;


namespace HotFolderExtension
{
	internal class NameRollRequesttState : IRequestState
	{
		private IQLinkConnectService m_Workflow;

		public NameRollRequesttState( IQLinkConnectService workflow )
		{
			m_Workflow = workflow;
		}

		public object Execute( object obj )
		{
			return m_Workflow.NameRoll( obj as NameRollRequest );
		}


		public Type GetRequestType()
		{
			return typeof(NameRollRequest);
		}
	}
}
