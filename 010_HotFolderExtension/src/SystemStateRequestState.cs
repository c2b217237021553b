/*
 * Adapts ChangeSystemState to IRequestState; Execute casts directly to SystemStates, so a
 * mismatched object fails in the cast instead of reaching the service, and GetRequestType reports
 * SystemStates.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
  internal class SystemStateRequestState : IRequestState
  {
    private IQLinkConnectService m_Workflow;
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemStateRequestState"/> class.
    /// </summary>
    public SystemStateRequestState(IQLinkConnectService workflow)
    {
      m_Workflow = workflow;
    }

    public object Execute(object obj)
    {
      return m_Workflow.ChangeSystemState((SystemStates) obj);
    }

    public Type GetRequestType()
    {
      return typeof(SystemStates);
    }
  }
}
