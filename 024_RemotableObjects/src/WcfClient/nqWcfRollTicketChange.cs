/*
 * Serializes a roll ticket into memory with the shared binary type writer and sends the bytes to a
 * remote roll-ticket service.
 */
using RemotableObjects.WcfService.Interface;
using System.IO;
using System.Text;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeSystem.Objects;

namespace RemotableObjects.WcfClient
{
    public class nqWcfRollTicketChange
    {
        #region Fields

        private IWcfRollTicketChangeService _remoteProvider;
        private static readonly BinaryTypeIO typeIO = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);

        #endregion Fields

        #region Constructors

        public nqWcfRollTicketChange(IWcfRollTicketChangeService aRemoteProvider)
        {
            _remoteProvider = aRemoteProvider;
        }

        #endregion Constructors

        /// <summary>
        /// WriteStart is written before the ticket, and leaveOpen keeps the MemoryStream usable
        /// after disposing the writer, which also flushes it.
        /// </summary>
        public void UpdateRollTicket(IRollTicket ticket)
        {
            var stream = new MemoryStream();

            using (var bw = new BinaryWriter(stream, Encoding.Default, true))
            {
                typeIO.WriteStart(bw);
                typeIO.BinaryWrite(bw, ticket);
            }

            // Rewinds so the service reads from the first byte rather than from the end of what
            // was written.
            stream.Position = 0;
            _remoteProvider.UpdateRollTicket(stream);
        }
    }
}
