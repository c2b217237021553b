/*
 * Delegate type for a handler that receives a changed roll ticket.
 */
using TubeContracts.QLink;

namespace RemotableObjects.WcfService.Implementation
{
    public delegate void ChangeRollTicket(IRollTicket data);
}
