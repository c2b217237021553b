/*
 * Hot folder extension settings: a read-only master flag and a client synchronization switch.
 */
namespace TubeContracts.Configuration
{
  public interface IHotFolderExtensionSettings
  {
    bool RunAsMaster { get; }
    bool SynchronizeClients { get; set; }
  }
}
