/*
 * Service contract through which a client pushes a serialized roll ticket as a stream.
 */
using System.IO;
using System.ServiceModel;

namespace RemotableObjects.WcfService.Interface
{
    using RemotableObjects.WcfService.Implementation;

    /// <summary>
    /// Interface for RollTicketChange
    /// </summary>
    [ServiceContract]
    public interface IWcfRollTicketChangeService
    {
        #region Methods
        /// <summary>
        /// The stream holds a ticket written by BinaryTypeIO after WriteStart, the way
        /// nqWcfRollTicketChange sends it.
        /// </summary>
        [OperationContract]
        void UpdateRollTicket(Stream data);
        #endregion Methods
    }
}
