/*
 * Base for the services: the explicit SetupParameters call hands its arguments to
 * InitializeService, which subclasses override to store the object they serve.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    public class BaseWcfService : IBaseWcfService
    {   
        protected virtual void InitializeService(params object[] parms)
        { }

        void IBaseWcfService.SetupParameters(params object[] parms) 
        {
            InitializeService(parms);
        }
 
    }
}
