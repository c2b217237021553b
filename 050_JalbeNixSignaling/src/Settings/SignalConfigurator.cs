/*
 * SignalConfigurator turns IO-control, placement and license settings into the set of output
 * strategies registered on the signal output service. The constructor registers the instance with
 * ServiceExtensions. Initialize then looks up six dependencies and subscribes to settings changes
 * and lane updates only when all six were found. Each relevant change calls ReconfigureOutputs,
 * which sets bidirectional mode and the clear-IO ignore mask, unregisters every strategy and
 * registers a new set chosen by rewind handling, license, toggle counters and defect method.
 */
using System.ComponentModel;
using JalbeNix.Controller.Contracts;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Processing;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using Brilato.Licensing;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace JalbeNix.Signaling.Settings
{
    public class SignalConfigurator : IInitializableService, ISignalConfigurator
    {
        #region Fields and Properties

        private IIOControlSettings m_IOControlSettings;
        private IPlacementSettings m_PlacementSettings;
        private ISignalOutput m_SignalOutput;
        private IIOControlService m_IOControlService;
        private ISnapshotLaneService m_SnapshotLaneService;
        private ILicenseService m_LicenseService;

        #endregion

        #region Construction and Initialization

        public SignalConfigurator()
        {
            // Only registration happens here; dependencies are resolved later in Initialize, which
            // must run before any reconfiguration.
            ServiceExtensions.Register(this);
        }

        public void Initialize()
        {
            // Returning early once everything is resolved keeps a second call from subscribing the
            // handlers twice.
            if (Initialized)
            {
                return;
            }

            // Each lookup uses 'as', so a missing or mistyped entry leaves its field null and
            // Initialized false, and a later call to Initialize repeats the lookups.
            m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            m_SignalOutput = ServiceExtensions.Services[ServiceType.SignalOutput] as ISignalOutput;
            m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
            m_SnapshotLaneService = ServiceExtensions.Services[ServiceType.SnapshotLane] as ISnapshotLaneService;
            m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;
            m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;

            // Handlers are attached only when every dependency resolved, since they dereference
            // these fields without null checks.
            if (Initialized)
            {
                m_IOControlSettings.PropertyChanged += OnIOControlSettingsChanged;
                m_PlacementSettings.PropertyChanged += OnPlacementSettingsChanged;
                m_SnapshotLaneService.LanesUpdated += SetClearIOMaskTenLanes;
            }
        }

        /// <summary>
        /// This single condition serves both as the re-initialization guard and as the requirement
        /// for subscribing.
        /// </summary>
        public bool Initialized => null != m_IOControlSettings && null != m_SignalOutput && null != m_IOControlService &&
                                   null != m_SnapshotLaneService && null != m_PlacementSettings && null != m_LicenseService;

        public ServiceType ServiceType => ServiceType.SignalConfigurator;

        #endregion

        #region Methods

        /// <summary>
        /// Placement changes matter only under Pharma rewind handling, where
        /// ConfigurePharmaRewinderControl reads CameraToTarget to pick the forward strategy.
        /// </summary>
        private void OnPlacementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IPlacementSettings.PharmaForwardReverseRepeats):
                case nameof(IPlacementSettings.CameraToTarget):
                    if (m_IOControlSettings.RewindHandling == RewindHandling.Pharma)
                    {
                        ReconfigureOutputs();
                    }

                    break;
            }
        }

        private void OnIOControlSettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            // Each listed property can change which strategies or pins are registered, so it
            // triggers a full rebuild; other properties are ignored.
            switch (args.PropertyName)
            {
                case nameof(IIOControlSettings.EnabledSignals):
                case nameof(IIOControlSettings.AlarmControlEnabled):
                case nameof(IIOControlSettings.SlowDownToggleCounter):
                case nameof(IIOControlSettings.DefectControlToggleCounter):
                case nameof(IIOControlSettings.QueueClearedSignal):
                case nameof(IIOControlSettings.RewinderControlForCurrentModeEnabled):
                case nameof(IIOControlSettings.DefectControlForCurrentModeEnabled):
                case nameof(IIOControlSettings.OutputSignalsEnabled):
                case nameof(IIOControlSettings.RewindHandling):
                case nameof(IIOControlSettings.ForceSignalLength):
                case nameof(IIOControlSettings.DefectControlMethod):
                case nameof(IIOControlSettings.InspectionReadyOutput):
                    ReconfigureOutputs();
                    break;
            }
        }

        /// <summary>
        /// Reconfigures the signal outputs.
        /// Toggle SignalStrategy is registered if counter > 0
        /// If AlarmControlEnabled, switch on Defect output as long as defect is found
        /// If DefectControlEnabled, switch on Defect output as long as at least one defect event reported
        /// Check if current mode is set (pharma/online)
        /// </summary>
        public void ReconfigureOutputs()
        {
            // Bidirectional mode is on for Pharma and RewindReverse and off otherwise, and it is
            // set before the early returns so it applies even with outputs disabled.
            m_IOControlService.SetBidirectionalMode(m_IOControlSettings.RewindHandling == RewindHandling.Pharma || m_IOControlSettings.RewindHandling == RewindHandling.RewindReverse);
            // The inspection-active pin is always ignored, plus the inspection-ready pin when one
            // is configured; with InspectionReadyOutput of None the mask is Out2_InspectionActive
            // alone.
            IOPins clearIOmask = IOPins.Out2_InspectionActive;
            if (m_IOControlSettings.InspectionReadyOutput != IOPins.None)
            {
                clearIOmask |= m_IOControlSettings.InspectionReadyOutput;
            }

            m_IOControlService.SetClearIOIgnoreMask(clearIOmask);
            // Clearing first means every call rebuilds the whole strategy set from current
            // settings instead of adding to earlier registrations.
            m_SignalOutput.UnregisterAllStrategies();
            if (!m_IOControlSettings.OutputSignalsEnabled)
            {
                return;
            }

            SignalTypes signalsWithWaste = m_IOControlSettings.EnabledSignals;
            // Without the RewinderControl license, at most the alarm strategy on the defect pin is
            // registered and all rewind-specific branches below are skipped.
            if (!m_LicenseService.IsLicenseFeatureEnabled(Licenses.RewinderControl))
            {
                //ignore reverse mode, protoype feature
                if (m_IOControlSettings.AlarmControlEnabled)
                {
                    m_SignalOutput.RegisterStrategy(signalsWithWaste, SignalOutputStrategies.Alarm, IOStrategies.DefectPin);
                }

                return;
            }

            // Pharma with rewinder control registers only the forward strategy, with no defect or
            // slow-down outputs.
            if (m_IOControlSettings.RewindHandling == RewindHandling.Pharma && m_IOControlSettings.RewinderControlForCurrentModeEnabled)
            {
                ConfigurePharmaRewinderControl();
                return;
            }

            // Pharma without rewinder control, or RewindReverse with defect control, drives the
            // defect pin with the reverse strategy and skips everything below, including the
            // slow-down section.
            if (m_IOControlSettings.RewindHandling == RewindHandling.Pharma || (m_IOControlSettings.RewindHandling == RewindHandling.RewindReverse && m_IOControlSettings.DefectControlForCurrentModeEnabled))
            {
                m_SignalOutput.RegisterStrategy(m_IOControlSettings.EnabledSignals, SignalOutputStrategies.DefectFoundReverse, IOStrategies.DefectPin);
                return;
            }

            // A positive defect toggle counter takes precedence, so the alarm, queue-cleared and
            // defect-control registrations in the else branch are skipped.
            if (m_IOControlSettings.DefectControlToggleCounter > 0)
            {
                m_SignalOutput.RegisterStrategy(SignalTypes.None, SignalOutputStrategies.TogglePin, IOStrategies.DefectPin);
            }
            else
            {
                // Alarm uses the defect pin only when defect control does not already claim that
                // output.
                if (m_IOControlSettings.AlarmControlEnabled &&
                    !m_IOControlSettings.DefectControlForCurrentModeEnabled)
                {
                    m_SignalOutput.RegisterStrategy(signalsWithWaste, SignalOutputStrategies.Alarm, IOStrategies.DefectPin);
                }

                if (m_IOControlSettings.QueueClearedSignal)
                {
                    m_SignalOutput.RegisterStrategy(SignalTypes.ClearQueue, SignalOutputStrategies.Immediate, IOStrategies.SlowDownPin);
                }

                if (m_IOControlSettings.DefectControlForCurrentModeEnabled)
                {
                    IOStrategies pin;
                    // Lane methods route defects to lane outputs instead of the single defect pin;
                    // four and six lanes clear the ignore mask entirely, while ten lanes recompute
                    // it.
                    switch (m_IOControlSettings.DefectControlMethod)
                    {
                        case DefectSignalOutputMethod.LaneOutput4:
                            pin = IOStrategies.FourLanes;
                            m_IOControlService.SetClearIOIgnoreMask(IOPins.None);
                            break;
                        case DefectSignalOutputMethod.LaneOutput6:
                            pin = IOStrategies.SixLanes;
                            m_IOControlService.SetClearIOIgnoreMask(IOPins.None);
                            break;
                        case DefectSignalOutputMethod.LaneOutput10:
                            pin = IOStrategies.TenLanes;
                            SetClearIOMaskTenLanes();
                            break;
                        default:
                            pin = IOStrategies.DefectPin;
                            break;
                    }

                    // ForceSignalLength selects the forced-length defect strategy; otherwise the
                    // alarm strategy is used on the chosen pin.
                    m_SignalOutput.RegisterStrategy(signalsWithWaste, m_IOControlSettings.ForceSignalLength ? SignalOutputStrategies.ForcedLengthDefectFound : SignalOutputStrategies.Alarm, pin);
                }
            }

            // A positive slow-down toggle counter wins over the final-stop and slow-down pair
            // registered in the else branch.
            if (m_IOControlSettings.SlowDownToggleCounter > 0)
            {
                m_SignalOutput.RegisterStrategy(SignalTypes.None, SignalOutputStrategies.TogglePin, IOStrategies.SlowDownPin);
            }
            else if (m_IOControlSettings.RewinderControlForCurrentModeEnabled)
            {
                // The FinalStop registration is cast to FinalStopSignalStrategy so that the
                // slow-down strategy registered next can be attached to it as its sub-strategy.
                FinalStopSignalStrategy strategy = m_SignalOutput.RegisterStrategy(signalsWithWaste, SignalOutputStrategies.FinalStop, IOStrategies.FinalStopPin) as FinalStopSignalStrategy;
                ISignalStrategy subStrategy = m_SignalOutput.RegisterStrategy(signalsWithWaste, SignalOutputStrategies.SlowDown, IOStrategies.SlowDownPin);
                strategy.SlowDownStrategy = subStrategy;
            }
        }

        public void ConfigurePharmaRewinderControl()
        {
            //forward is only for signals which are not reserved for one direction. SlowDown is for both directions
            const SignalTypes forward = SignalTypes.SlowDownForward | SignalTypes.SlowDown | SignalTypes.QLink | SignalTypes.ExternalSignal;
            // A CameraToTarget of zero or less falls back to plain slow-down, and a positive
            // distance uses the pharma forward control strategy.
            SignalOutputStrategies forwardStrategy = m_PlacementSettings.CameraToTarget <= 0 ? SignalOutputStrategies.SlowDown : SignalOutputStrategies.PharmaRewinderForwardControl;
            m_SignalOutput.RegisterStrategy(forward, forwardStrategy, IOStrategies.None);
        }

        #endregion

        /// <summary>
        /// Runs from ReconfigureOutputs and on every LanesUpdated event, but changes the mask only
        /// when ten-lane output is selected; it starts from the inspection-ready pin and adds the
        /// inspection-active pin unless InspectionActiveOccupied is set.
        /// </summary>
        private void SetClearIOMaskTenLanes()
        {
            IOPins mask = m_IOControlSettings.InspectionReadyOutput;
            if (m_IOControlSettings.DefectControlMethod == DefectSignalOutputMethod.LaneOutput10)
            {
                if (!m_IOControlSettings.InspectionActiveOccupied)
                {
                    mask |= IOPins.Out2_InspectionActive;
                }

                m_IOControlService.SetClearIOIgnoreMask(mask);
            }
        }
    }
}
