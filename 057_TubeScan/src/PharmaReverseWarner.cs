/*
 * Turns pharma state changes into status messages when rewind handling is configured, except a
 * labeler stop while inspection is off. The constructor subscribes to the pharma service's event.
 * The inspection service is resolved once from the shared registry, while the pharma, status and
 * settings lookups run on each access.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums.Extensions;
using TubeContracts.Pharma;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using Infrastructure = TubeContracts.Infrastructure;
using Pattern = TubeContracts.Pattern;

namespace TubeScan
{
    public class PharmaReverseWarner
    {
        private IInspectionService m_InspectionService = ServiceExtensions.Services[Infrastructure.ServiceType.Inspection] as IInspectionService;

        public PharmaReverseWarner()
        {
            PharmaService.StateChanged += OnPharmaStateChanged;
        }

        private void OnPharmaStateChanged(object sender, Pattern.TypedEventArgs<PharmaState> state)
        {
            if (IOControlSettings.RewindHandling != RewindHandling.None)
            {
                // Every other state is reported whatever the inspection setting.
                if (state.Data == PharmaState.Labelers_Stopped && !m_InspectionService.InspectionEnabled)
                {
                    return;
                }

                // The message text is the state's description, not its enum name.
                StatusMessageService.SetText(state.Data.GetDescription(), 3);
            }
        }

        private IPharmaService PharmaService => ServiceExtensions.Services[Infrastructure.ServiceType.Pharma] as IPharmaService;

        private IStatusMessageService StatusMessageService => ServiceExtensions.Services[Infrastructure.ServiceType.StatusMessage] as IStatusMessageService;

        private IIOControlSettings IOControlSettings => ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
    }
}
