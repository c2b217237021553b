/*
 * Settings with change notification that report Initialized and offer an explicit Initialize.
 */
namespace JalbeNix.ServiceRegistry
{
  using TubeContracts.Configuration;

  public interface IInitializableSettings : ISettings, System.ComponentModel.INotifyPropertyChanged
  {
    bool Initialized { get; }
    void Initialize();
  }
}
