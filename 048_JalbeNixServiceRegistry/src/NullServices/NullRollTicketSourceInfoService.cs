/*
 * Roll ticket source service with no sources: it calls Register when constructed, reports no local
 * press and an empty source list, refuses adding and editing, and ignores removal.
 */
using System;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry.NullServices
{
  public class NullRollTicketSourceInfoService : IQLinkRollTicketSourceService
  {
    public NullRollTicketSourceInfoService()
    {
      this.Register();
    }

    public bool HasLocalPress => false;

    public ServiceType ServiceType => ServiceType.QLinkRollTicketSource;

    public event Action<IRollTicketSourceInfo> Added;
    public event Action<IRollTicketSourceInfo> Removed;

    public bool Add(IRollTicketSourceInfo info)
    {
      return false;
    }

    public bool CanAdd(IRollTicketSourceInfo info)
    {
      return false;
    }

    public bool CanAdd(string path, string name, SourceKind kind, bool isLocalPress)
    {
      return false;
    }

    public bool Edit(IRollTicketSourceInfo oldInfo, IRollTicketSourceInfo newInfo)
    {
      return false;
    }

    /// <summary>
    /// Array.Empty returns an empty array rather than null, so callers can loop over the result
    /// without a check.
    /// </summary>
    public IRollTicketSourceInfo[] GetAllSourceInfos()
    {
      return Array.Empty<IRollTicketSourceInfo>();
    }

    public void Remove(IRollTicketSourceInfo info)
    {
    }

    /// <summary>
    /// Accepts every input, while both CanAdd overloads refuse the same input, so a source counts
    /// as valid but can never be added.
    /// </summary>
    public bool Validate(string path, string name, SourceKind kind, bool isLocalPress)
    {
      return true;
    }
  }
}
