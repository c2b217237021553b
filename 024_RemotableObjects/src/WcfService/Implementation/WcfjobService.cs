/*
 * Single-instance service that gets job data by raising GetAllJobDataEvt, rewinds the handler's
 * stream to position zero and returns it.
 */
using System.IO;
using System.ServiceModel;

using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]   //single ignores thread ID     
    public class WcfJobService : BaseWcfService, IWcfJobService
    {
        public event GetAllJobDataDlg GetAllJobDataEvt;

        public Stream GetAllData() { var stream = GetAllJobDataEvt(); stream.Position = 0; return stream; }
    }
}
