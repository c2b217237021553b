/*
 * Seeds the roll-ticket source service with one default source when no source is configured yet,
 * choosing by license. The printing license gives a local press on the orders path. Otherwise the
 * archive license gives a local archive on the orders path. Failing both, a missing WMS license
 * gives an archive on the parent of the assembly directory. The Add override keeps a typed
 * reference to the local press queues once the base has registered such a source.
 */
using JalbeNix.QLink.Services;
using NLog;
using System.IO;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;

namespace JalbeNix.QLink.RollManagement
{
    public class EditorRollTicketSources : RollTicketSources
    {
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();
        #region Properties

        public bool HasLocalPress { get { return LocalPress != null; } }

        public EditorRollTicketQueues LocalPress { get; private set; }

        #endregion

        public EditorRollTicketSources() : base()
        {
            ServiceRegistry.IQLinkRollTicketSourceService service = ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.QLinkRollTicketSource] as ServiceRegistry.IQLinkRollTicketSourceService;
            Brilato.Licensing.ILicenseService licenseService = ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.License] as Brilato.Licensing.ILicenseService;

            // Seeding needs both services resolved and an empty source list, so a saved
            // configuration is never replaced.
            if (service != null && licenseService != null && !service.GetAllSourceInfos().Any())
            {
                // Add a local press or archive depending on the license
                if (licenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.QLinkPrinting))
                {
                    service.Add(new RollTicketSourceInfo("Local Press", AuxiliaryFunctions.IO.Directories.PathOrders, SourceKind.Press, true));
                }
                else if (licenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.QLinkArchive))
                {
                    service.Add(new RollTicketSourceInfo("Local Archive", AuxiliaryFunctions.IO.Directories.PathOrders, SourceKind.Archive, false));
                }
				else if (!licenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.QLinkWMS))
				{
					// Add the parent directory as archive source
					service.Add(new RollTicketSourceInfo("Local Archive", Directory.GetParent(AuxiliaryFunctions.IO.Directories.PathAssembly).FullName, SourceKind.Archive, false));
				}

				// This is logged whenever the list was empty, even when a WMS license led to no
				// source being added.
				log.Info("Automatically added RollTicketSource.");
            }
        }

        protected override void Add(IRollTicketSourceInfo info)
        {
            base.Add(info);

            // Only a source that is both a press and flagged local is tracked; the lookup runs
            // after base.Add so the new source is already in Sources.
            if (info.IsPress && info.IsLocalPress)
            {
                var source = Sources.FirstOrDefault(p => p.Name == info.Name);
                // The match is the first source with exactly the same name, and its queue must be
                // EditorRollTicketQueues or the cast throws InvalidCastException.
                if (source != null) LocalPress = (EditorRollTicketQueues)source.Queue;
            }
        }

        public TubeContracts.QLink.IRollTicket GetFirstPending()
        {
            return GetFirstAvailableRoll();
        }
    }
}
