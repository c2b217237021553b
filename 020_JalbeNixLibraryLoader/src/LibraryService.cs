/*
 * Exposes the plugin loaders as a registered library service. Construction registers the instance,
 * and Initialize builds the AssemblyLoader, which loads every plugin at once. UnloadLibraries
 * later calls Unload on each loaded plugin.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using Brilato.Licensing;

namespace JalbeNix.LibraryLoader
{
    public class LibraryService : ILibraryService, IInitializableService, IService
    {
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        AssemblyLoader m_AssemblyLoader;
        ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as ILicenseService;

        public LibraryService()
        {
            this.Register();
        }
        public ServiceType ServiceType => ServiceType.Library;
        public bool Initialized { get; set; }

        public void Initialize()
        {
            // With no license service registered, Initialized is false and no loader is built, so
            // UnloadLibraries does nothing.
            Initialized = LicenseService != null;
            if (Initialized)
                m_AssemblyLoader = new AssemblyLoader();
        }
        public void UnloadLibraries()
        {
            log.Info("Unloading libraries");
            // Flushing first writes out the messages logged so far before any Unload runs.
            NLog.LogManager.Flush();
            m_AssemblyLoader?.Loaders?.ForEach(l => l.Unload());
            log.Info("Unloaded libraries");
        }
    }
}
