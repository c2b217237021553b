using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// Service Locator for all services in the application.
  /// Services are initialized on demand, or for more precise control
  /// the immediate provided <see cref="IService"/>
  /// <see cref="IInitializableService"/> constructors establish initialize
  /// dependencies and <seealso cref="Initialize"/> runs all registered services.
  /// </summary>
  public interface IServiceRegistry {
    /// <summary>
    /// The event that fires with the list of newly initialized services.
    /// </summary>
    event Action<IService[]> ServiceInitialized;

    /// <summary>
    /// Access the service via the indexer that identifies the service by type,
    /// see <seealso cref="ServiceType"/>
    /// </summary>
    /// <param name="serviceType">The service type</param>
    /// <returns>the service itself</returns>
    IService this[ServiceType serviceType] { get; }

    /// <summary>
    /// An alternate access to a service by <see cref="ServiceType" />
    /// </summary>
    /// <param name="serviceType">The service type</param>
    /// <param name="service">The service itself</param>
    /// <returns>true if the service exists</returns>
    bool TryGet(ServiceType serviceType, out IService service);

    /// <summary>
    /// Indication that the services have been initialized.
    /// </summary>
    bool Initialized { get; }

    /// <summary>
    /// Run all the initialize methods of services in dependency order.
    /// </summary>
    /// <returns>bool success</returns>
    bool Initialize();

    /// <summary>
    /// Call the Uninitialize method of all services.
    /// </summary>
    void Uninitialize();

    /// <summary>
    /// Call the Dispose method of all services (which are <see cref="IDisposable"/>)
    /// </summary>
    void DisposeServices();

    /// <summary>
    /// A textual reporting of all the services that are uninitialized.
    /// </summary>
    string UninitializedServices { get; }
  }
}
