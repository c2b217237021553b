/*
 * Initializable service contract whose only member of its own unloads libraries.
 */
namespace JalbeNix.ServiceRegistry
{
  using TubeContracts.Infrastructure;

  public interface ILibraryService : IInitializableService, IService
  {
    void UnloadLibraries();
  }
}
