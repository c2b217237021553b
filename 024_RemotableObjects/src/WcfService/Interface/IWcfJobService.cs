/*
 * Service contract with a single operation that returns all job data as one stream, which nqWcfJob
 * decodes.
 */
namespace RemotableObjects.WcfService.Interface
{
    using System.IO;
    using System.ServiceModel;

    [ServiceContract]
    public interface IWcfJobService
    {
        #region Methods

        [OperationContract]
        Stream GetAllData();

        #endregion Methods
    }
}
