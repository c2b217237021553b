/*
 * Roll ticket archiving worker that can be started and stopped, lists its archived tickets and
 * checks space on request.
 */
using System.Collections.Generic;
using TubeContracts.QLink;

namespace JalbeNix.ServiceRegistry {
  public interface ITicketArchiver {
    bool IsRunning { get; }
    IEnumerable<IRollTicket> ListArchiveTickets();
    void Start();
    void Stop();
    void CheckSpace();
  }
}
