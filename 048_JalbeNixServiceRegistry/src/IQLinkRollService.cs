/*
 * Contract for signing roll tickets for a given usage and for exporting them, each offered for one
 * ticket or a sequence.
 */
namespace JalbeNix.ServiceRegistry
{
  using System.Collections.Generic;
  using TubeContracts.QLink;

  public interface IQLinkRollService
  {
    void Sign(IEnumerable<IRollTicket> rolls, RollTicketUsage usage);
    void Sign(IRollTicket roll, RollTicketUsage usage);
    void Export(IEnumerable<IRollTicket> rolls, bool useWaitScreen, bool package);
    void Export(IRollTicket roll, bool useWaitScreen, bool package);
  }
}
