using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TubeScan.Services
{
    /// <summary>
    /// Holds the place of the zone map service in the registry (ServiceType.ZoneMap); nothing in
    /// this program asks it for more than being registered.
    /// </summary>
    public class ZoneMapService : IService
    {
        public ZoneMapService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.ZoneMap;
    }
}
