/*
 * Single-instance service that reads a serialized roll ticket into one static RollTicket and
 * raises the static ChangeRollTicket event with it.
 */
using System.IO;
using System.ServiceModel;

using TubeContracts.QLink;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;

using TubeStorage.Binary;

using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public  class WcfRollTicketChangeService : BaseWcfService, IWcfRollTicketChangeService
    {
        /// <summary>
        /// Static and passed to ReadObject on every update, so each handler receives this same
        /// object.
        /// </summary>
        private static IRollTicket buffer = new RollTicket();

        private readonly static BinaryTypeIO typeIO =
            new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);


        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public static event ChangeRollTicket ChangeRollTicket = delegate(IRollTicket d) { };

        public void UpdateRollTicket(Stream data)
        {
            using (var br = new BinaryReader(data))
            {
                // ReadStart comes before ReadObject on the same reader; disposing the reader also
                // closes data.
                typeIO.ReadStart(br);
                typeIO.ReadObject(br, buffer);
            }

            ChangeRollTicket(buffer);
        }
    }
}
