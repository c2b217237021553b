/*
 * Fetches a job snapshot from a remote job service and decodes it into out parameters, in an order
 * that must match how the stream was written.
 */
namespace RemotableObjects.WcfClient
{
    using System.IO;
    using System.Text;
    using RemotableObjects.WcfService.Interface;
    using TubeContracts.Enums.QLink;

    public class nqWcfJob
    {
        #region Fields

        private IWcfJobService _remoteProvider;

        #endregion Fields

        #region Constructors

        public nqWcfJob(IWcfJobService aRemoteProvider)
        {
            _remoteProvider = aRemoteProvider;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The reads run in this order: an int32 state, a string, int32 active lanes, six strings,
        /// then three int32 counters. Each ReadString expects a 7-bit length prefix, so the writer
        /// must use BinaryWriter string writes.
        /// </summary>
        public void GetAllData(
            out ProductionStateID aCurrentProductionState,
            out string aCurrentSerialNumber,
            out int aCurrentActiveLanes,
            out string aCurrentOperator,
            out string aCurrentRollID,
            out string aCurrentOrderAbsoluteDirectory,
            out string aCurrentRollUniqueID,
            out string aCurrentlyLoadedJobNameOrNoName,
            out string aCurrentJobDirectory,
            out int aRollCounter,
            out int totalRepeatCounter,
            out int totalDefectCounter)
        {
            var stream = _remoteProvider.GetAllData();

            // Strings are decoded with Encoding.Default, so the writer has to use the same
            // encoding or non-ASCII characters come out wrong.
            var br = new BinaryReader(stream, Encoding.Default);

            aCurrentProductionState = (ProductionStateID)br.ReadInt32();
            aCurrentSerialNumber = br.ReadString();
            aCurrentActiveLanes = br.ReadInt32();
            aCurrentOperator = br.ReadString();
            aCurrentRollID = br.ReadString();
            aCurrentOrderAbsoluteDirectory = br.ReadString();
            aCurrentRollUniqueID = br.ReadString();
            aCurrentlyLoadedJobNameOrNoName = br.ReadString();
            aCurrentJobDirectory = br.ReadString();
            aRollCounter = br.ReadInt32();
            totalRepeatCounter = br.ReadInt32();
            totalDefectCounter = br.ReadInt32();
        }

        #endregion Public Methods
    }
}
