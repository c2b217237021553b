using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TubeScan.Services
{
    /// <summary>
    /// The program's %name% replacer (registered names, then environment variables), offered as
    /// a service to the parts that build paths from settings.
    /// </summary>
    public class ReplacementService : EnvironmentStringReplacer, IService
    {
        public ReplacementService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.Replacement;
    }
}
