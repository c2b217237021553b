/*
 * Contract for managing roll ticket sources: list, add, edit and remove them. CanAdd and Validate
 * take either an info object or a path, name, kind and local-press flag. Added and Removed notify
 * listeners.
 */
namespace JalbeNix.ServiceRegistry
{
  using System;
  using TubeContracts.Configuration;
  using TubeContracts.Enums;
  using TubeContracts.Infrastructure;

  public interface IQLinkRollTicketSourceService : IService
  {
    event Action<IRollTicketSourceInfo> Added;
    event Action<IRollTicketSourceInfo> Removed;
    bool HasLocalPress { get; }
    IRollTicketSourceInfo[] GetAllSourceInfos();
    bool Add(IRollTicketSourceInfo info);
    bool CanAdd(IRollTicketSourceInfo info);
    bool CanAdd(string path, string name, SourceKind kind, bool isLocalPress);
    bool Edit(IRollTicketSourceInfo oldInfo, IRollTicketSourceInfo newInfo);
    void Remove(IRollTicketSourceInfo info);
    bool Validate(string path, string name, SourceKind kind, bool isLocalPress);
  }
}
