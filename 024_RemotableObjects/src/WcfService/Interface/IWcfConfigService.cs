/*
 * Service contract with a single operation that returns the static sizes as a stream.
 */
namespace RemotableObjects.WcfService.Interface
{
    using System.IO;
    using System.ServiceModel;

    using RemotableObjects.WcfService.Implementation;

    [ServiceContract]
    public interface IWcfConfigService
    {
        #region Methods

        [OperationContract]
        Stream GetStaticSizes();

        #endregion Methods
    }
}
