/*
 * Single-instance service that passes each incoming counter stream to its UpdateNetCountersEvt
 * handlers; with none attached the data is dropped.
 */
using System.IO;
using System.ServiceModel;

using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]   //single ignores thread ID     
    public  class WcfWorkflowService : BaseWcfService, IWcfWorkflowService
    {
        public event UpdateNetCountersDlg UpdateNetCountersEvt;

        public void UpdateNetCounters(Stream data) { UpdateNetCountersEvt?.Invoke(data); }
    }
}
