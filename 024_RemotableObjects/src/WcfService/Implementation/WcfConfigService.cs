/*
 * Single-instance service that answers GetStaticSizes by raising its event and rewinding the
 * handler's stream to position zero, so the client reads from the first byte.
 */
using System.IO;
using System.ServiceModel;

using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]   //single ignores thread ID     
    public class WcfConfigService : BaseWcfService, IWcfConfigService
    {
        public event GetStaticSizesDlg  GetStaticSizesEvt;
        public Stream GetStaticSizes() { var stream = GetStaticSizesEvt(); stream.Position = 0; return stream; }        
    }
}
