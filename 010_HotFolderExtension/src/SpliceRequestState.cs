/*
 * Adapts the QLinkConnect Splice call to IRequestState: Execute casts its argument with as, so an
 * object of another type reaches Splice as null, and GetRequestType reports SpliceRequest.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;

namespace HotFolderExtension
{
  internal class SpliceRequestState : IRequestState
  {
    private IQLinkConnectService m_Workflow;
    /// <summary>
    /// Initializes a new instance of the <see cref="SpliceRequestState"/> class.
    /// </summary>
    public SpliceRequestState(IQLinkConnectService workflow)
    {
      m_Workflow = workflow;
    }

    public object Execute(object obj)
    {
      return m_Workflow.Splice(obj as SpliceRequest);
    }

    public Type GetRequestType()
    {
      return typeof(SpliceRequest);
    }
  }
}
