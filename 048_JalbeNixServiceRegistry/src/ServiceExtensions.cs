/*
 * Static entry points to the process-wide service registry and settings service. Register and
 * Unregister cast the registry instance to the concrete ServiceRegistry to reach its internal
 * methods. RunsAsUnitTest looks for a loaded xunit runner assembly.
 */
using System;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
    public static class ServiceExtensions
    {
        public static bool Register(this IService service)
        {
            return (ServiceRegistry.Instance as ServiceRegistry).Register(service);
        }

        public static bool Unregister(this IService service)
        {
            return (ServiceRegistry.Instance as ServiceRegistry).Unregister(service.ServiceType);
        }

        public static IServiceRegistry GetRegistry(this IService service)
        {
            return ServiceRegistry.Instance;
        }

        public static IServiceRegistry Services
        {
            get
            {
                return ServiceRegistry.Instance;
            }
        }

        public static ISettingsService Settings
        {
            get
            {
                return SettingsService.Instance;
            }
        }

        public static bool RunsAsUnitTest()
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var ass in assembly)
            {
                if (ass.FullName.Contains("xunit.runner"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Set once when the type is initialized, so only assemblies loaded by then are checked.
        /// </summary>
        public static bool NoStorageSystem { get; set; } = ServiceExtensions.RunsAsUnitTest();
    }
}
