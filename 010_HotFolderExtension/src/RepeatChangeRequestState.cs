/*
 * Adapts a deserialized repeat-change request to the workflow service: GetRequestType names the
 * type to deserialize into, and Execute casts with `as` and forwards the result to ChangeRepeat,
 * passing null for a mismatched object.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
    internal class RepeatChangeRequestState : IRequestState
    {
        private IQLinkConnectService m_Workflow;

        public RepeatChangeRequestState(IQLinkConnectService workflow)
        {
            m_Workflow = workflow;
        }

        public object Execute(object obj)
        {
            return m_Workflow.ChangeRepeat(obj as RepeatChangeRequest);
        }

        public Type GetRequestType()
        {
            return typeof(RepeatChangeRequest);
        }
    }
}
