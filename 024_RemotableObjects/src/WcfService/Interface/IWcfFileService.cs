/*
 * Service contract for file details and index data. Each property getter is itself an operation,
 * so every property read is a remote call rather than a local value.
 */
namespace RemotableObjects.WcfService.Interface
{
    using System.IO;
    using System.ServiceModel;

    [ServiceContract]
    public interface IWcfFileService
    {
        #region Properties

        string TestString
        {
            [OperationContract]
            get;
        }

        string FilePath
        {
            [OperationContract]
            get;
        }

        string FileName
        {
            [OperationContract]
            get;
        }

        #endregion Properties

        #region Methods

        [OperationContract]
        Stream GetAllIndexData();

        [OperationContract]
        Stream GetNewIndexData();

        #endregion Methods
    }
}
