/*
 * Runs a state machine over registered repeats that decides which repeats may be inspected and
 * keeps the roll counter aligned while the web is rewound and run forward again. Camera stripe
 * events feed unflashed line ranges into the nested RepeatList, which sets each repeat's
 * FlashOffLine and keeps a bounded, ascending history of flashed repeats. OnRepeatRegistered
 * drives the transitions: a FlashOff repeat moves NotYetStarted or Scanning into a rewinding
 * state, the first flashed repeat after that starts shadowing, and shadowing matches the repeat's
 * signal line against the history, moves the roll counter there and enters Synchronizing.
 * OnRepeatInspected starts Scanning at the first defect seen while NotYetStarted. Resets requested
 * by events or callers are only flagged, and take effect when a later flashed repeat is registered
 * in a stable state.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Pattern;
using TubeContracts.Pharma;
using Brilato.Core;
using System.Runtime.InteropServices;
using TubeRecorder;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan
{
    public class PharmaService : IInitializableService, IPharmaService
    {
        /// <summary>
        /// Pending reset flags set by DelayedReset and cleared by RealReset; m_ResetList also asks
        /// for the ignored repeats, the maximum repeat and the defect repeat to be forgotten.
        /// </summary>
        bool m_ResetList;
        bool m_Reset;
        /// <summary>
        /// Repeat indices toggled by ToggleAccept; while Enabled, CanInspect refuses any index in
        /// this set.
        /// </summary>
        private HashSet<int> m_IgnoredRepeats = new HashSet<int>();
        private IInspectionService m_InspectionService;
        private IRollCounterWriteService m_RollCounter;
        private IIOControlSettings m_IOControlSettings;
        private ICameraInfoService m_CameraInfo;
        private IImageAcquisitionSettings m_ImageAcquisitionSettings;
        private IPlacementSettings m_PlacementSettings;
        private IRollSettings m_RollSettings;
        private RewindHandling m_RewindHandling;
        private int m_RepeatsInReferenceImage = 2;
        /// <summary>
        /// History of flashed repeats and unflashed stripes, created in Initialize with a cap of
        /// 1000 repeats.
        /// </summary>
        private RepeatList m_repeatList;
        /// <summary>
        /// Widest span of unflashed camera lines since the last RealReset; the sentinels make the
        /// first Math.Min and Math.Max take the stripe's own values. The start is reported with
        /// OnRewindStart and the stop with OnRewindStop.
        /// </summary>
        private long m_startBlackLine = long.MaxValue;
        private long m_stopBlackLine = long.MinValue;
        /// <summary>
        /// Stored as a long, so the Scanning check that adds RepeatsInReferenceImage + 1 to the
        /// int.MaxValue sentinel cannot overflow and never matches an int repeat index.
        /// </summary>
        private long m_MachineStartedRepeat = int.MaxValue;

        /// <summary>
        /// Last repeat passed to OnRepeatRegistered, read only by the state-change log line.
        /// </summary>
        private IRegisteredRepeat m_lastRepeat;
        /// <summary>
        /// Highest repeat index registered since the last list reset; outside OnlyInspected mode it
        /// marks where inspection resumes.
        /// </summary>
        private IRegisteredRepeat m_MaxRepeat;
        /// <summary>
        /// Repeat whose defect started Scanning; in OnlyInspected mode the resume point is counted
        /// back from it.
        /// </summary>
        private IRegisteredRepeat m_StartInspectAfterRepeat;
        /// <summary>
        /// Repeats that Scanning may continue past the first defect when not using synchronization;
        /// zero when stopping at the first defect.
        /// </summary>
        private int m_MaxInspectionDistanceRepeats = int.MaxValue;
        /// <summary>
        /// Last repeat index that CanInspect allows while Scanning, fixed when Scanning starts.
        /// </summary>
        private int m_StopInspectionAfterRepeat = int.MaxValue;
        bool m_StopInspectionAfterFirstDefect;


        public bool Enabled { get; private set; }

        private PharmaState m_pharmaState = PharmaState.Done;

        public PharmaState PharmaState
        {
            get => m_pharmaState;
            // Raises StateChanged and logs only on an actual change, so assigning the current
            // state does nothing.
            private set
            {
                if (value != m_pharmaState)
                {
                    m_pharmaState = value;
                    StateChanged(this, new TypedEventArgs<PharmaState>(m_pharmaState));
                    // Before any repeat has been registered the log reports the roll counter
                    // instead.
                    if (m_lastRepeat == null)
                    {
                        log.Info("PharmaState changed to {0} at repeat {1}", value, m_RollCounter.RepeatCount);
                    }
                    else
                    {
                        log.Info("PharmaState changed to {0} at repeat {1} with signal line {2}", value, m_lastRepeat.RepeatIndex, m_CameraInfo.QuerySignalLine(m_lastRepeat.Line));
                    }
                }
            }
        }

        public uint NotFlashedStripesCount { get; private set; }
        public bool Rewinding { get; private set; }

        public event Action<InspectedRepeatInfo, long> OnRewindStart = delegate { };
        
        public event Action<InspectedRepeatInfo, long> OnRewindStop = delegate { };

        public event Action<object, TypedEventArgs<PharmaState>> StateChanged = delegate { };

        public event Action<int> RollMapReset = delegate { };

        /// <summary>
        /// When disabled every repeat is inspectable. Otherwise inspection runs while
        /// NotYetStarted, or while Scanning up to m_StopInspectionAfterRepeat, and never for
        /// toggled repeats; e.g. with the stop at 40, repeat 41 in Scanning returns false.
        /// </summary>
        public bool CanInspect(int repeatIndex)
        {
            if (!Enabled)
            {
                return true;
            }

            return (
                PharmaState == PharmaState.NotYetStarted ||
                PharmaState == PharmaState.Scanning && repeatIndex <= m_StopInspectionAfterRepeat
                ) && !m_IgnoredRepeats.Contains(repeatIndex);
        }

        /// <summary>
        /// True for any state whose enum value is above Scanning, so the result depends on the
        /// declaration order of PharmaState.
        /// </summary>
        public bool WaitingForReSync => Enabled && PharmaState > PharmaState.Scanning;

        public bool Initialized { get; private set; }

        public ServiceType ServiceType => ServiceType.Pharma;


        /// <summary>
        /// Looked up again in Initialize, where these fields are part of the null check that
        /// decides Initialized.
        /// </summary>
        private IStatusMessageService m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
        private IRollCounterReadService m_RollCounterService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;

        private IInspectionSettings m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
        private IAutoWasteSettings m_AutoWasteSettings = ServiceExtensions.Settings[SettingsType.AutoWaste] as IAutoWasteSettings;

        /// <summary>
        /// Only registers the instance; all dependencies are resolved later in Initialize.
        /// </summary>
        public PharmaService()
        {
            this.Register();
        }

        /// <summary>
        /// Does nothing once it has succeeded. If any dependency is missing, Initialized stays
        /// false, no handler is attached and a later call tries again.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
            {
                return;
            }

            m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
            m_CameraInfo = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
            m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterWriteService;

            m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
            m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;
            m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
            m_RollCounterService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
            m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
            m_AutoWasteSettings = ServiceExtensions.Settings[SettingsType.AutoWaste] as IAutoWasteSettings;
            m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;

            Initialized = m_InspectionService != null &&
                      m_CameraInfo != null &&
                      m_RollCounter != null &&
                      m_IOControlSettings != null &&
                      m_ImageAcquisitionSettings != null &&
                      m_PlacementSettings != null &&
                      m_StatusMessageService != null &&
                      m_RollCounterService != null &&
                      m_InspectionSettings != null &&
                      m_AutoWasteSettings != null &&
                      m_RollSettings != null;

            if (Initialized)
            {
                // Only the OnlyInspected and WithSynchronization rewind modes turn the state
                // machine on; stopping at the first defect applies to OnlyInspected alone.
                Enabled = m_IOControlSettings.RewindHandling == RewindHandling.OnlyInspected || m_IOControlSettings.RewindHandling == RewindHandling.WithSynchronization;
                m_StopInspectionAfterFirstDefect = m_PlacementSettings.PharmaStopInspectionAtFirstDefect && m_IOControlSettings.RewindHandling == RewindHandling.OnlyInspected;
                m_RewindHandling = m_IOControlSettings.RewindHandling;
                UpdateMaxInspectionDistance();
                // Created before Subscribe because the stripe and repeat handlers use it.
                m_repeatList = new RepeatList(1000);

                if (Enabled)
                {
                    Subscribe();
                }

                // Settings handlers stay attached even when disabled, so a later change of
                // RewindHandling can subscribe.
                m_IOControlSettings.PropertyChanged += OnIOControlSettingsChanged;

                m_InspectionService.InspectionChanged += OnInspectionEnabledChanged;
                m_PlacementSettings.PropertyChanged += OnPlacementSettingsChanged;
                m_RollCounterService.AfterReset += OnRollCounterReset;

                m_RepeatsInReferenceImage = m_InspectionSettings.RepeatsInReferenceImage;
                m_InspectionSettings.PropertyChanged += InspectionSettingsChanged;
            }
        }

        /// <summary>
        /// A roll counter reset schedules a full reset, including the ignored repeats.
        /// </summary>
        void OnRollCounterReset(int x) => DelayedReset(true);

        /// <summary>
        /// Recomputes the inspection distance whenever a placement value it reads changes; the
        /// first-defect flag is recomputed before it because the distance depends on it.
        /// </summary>
        void OnPlacementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PharmaStopInspectionAtFirstDefect":
                    m_StopInspectionAfterFirstDefect = m_PlacementSettings.PharmaStopInspectionAtFirstDefect && m_IOControlSettings.RewindHandling == RewindHandling.OnlyInspected;
                    UpdateMaxInspectionDistance();
                    return;
                case "CameraToTarget":
                case "CameraToDefect":
                    UpdateMaxInspectionDistance();
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Converts the camera-to-product distance, less ResumeAfterStart_mm, into whole repeats
        /// rounded down. Example: CameraToDefect 1250, ResumeAfterStart 50 and repeat height 300
        /// give floor(1200 / 300) = 4. CameraToTarget is used instead when
        /// RewinderControlForCurrentModeEnabled is set.
        /// </summary>
        void UpdateMaxInspectionDistance()
        {
            if (m_StopInspectionAfterFirstDefect) m_MaxInspectionDistanceRepeats = 0;
            else
            {
                var cameraToProduct = Math.Abs(m_IOControlSettings.RewinderControlForCurrentModeEnabled ? m_PlacementSettings.CameraToTarget : m_PlacementSettings.CameraToDefect) -
                  m_PlacementSettings.ResumeAfterStart_mm;
                m_MaxInspectionDistanceRepeats = (int)Math.Floor(cameraToProduct / m_RollSettings.PhysicalRepeatHeight_mm);
            }
        }

        void InspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RepeatsInReferenceImage")
            {
                m_RepeatsInReferenceImage = m_InspectionSettings.RepeatsInReferenceImage;
            }
        }

        /// <summary>
        /// Disabling inspection schedules a full reset; enabling it changes nothing here.
        /// </summary>
        void OnInspectionEnabledChanged(object sender, InspectionChangedEventArgs args)
        {
            if (!args.InspectionEnabled)
            {
                DelayedReset();
            }
        }

        /// <summary>
        /// Remembers the repeat index at machine start; index 0 is skipped, leaving the previous
        /// value.
        /// </summary>
        void OnMachineStarted(object sender, CameraStripeEventArgs args)
        {
            var repeat = m_RollCounter.RepeatIndex;
            if (repeat > 0)
            {
                m_MachineStartedRepeat = repeat;
            }
        }

        /// <summary>
        /// Only sets flags; OnRepeatRegistered performs the reset when a flashed repeat arrives in
        /// a stable state. The list flag is OR-ed, so a pending list reset survives a later
        /// DelayedReset(false).
        /// </summary>
        public void DelayedReset(bool resetList = true)
        {
            m_ResetList |= resetList;
            m_Reset = true;
        }

        /// <summary>
        /// With resetList it returns to NotYetStarted, which can raise StateChanged, and forgets
        /// the ignored repeats, maximum repeat and defect repeat. In every case it clears the
        /// black-line span, machine-start repeat, rewinding flag and pending reset.
        /// </summary>
        public void RealReset(bool resetList)
        {
            if (resetList)
            {
                m_IgnoredRepeats.Clear();

                PharmaState = PharmaState.NotYetStarted;
                m_MaxRepeat = null;
                m_StartInspectAfterRepeat = null;
                m_ResetList = false;
            }

            m_startBlackLine = long.MaxValue;
            m_stopBlackLine = long.MinValue;
            m_MachineStartedRepeat = int.MaxValue;
            Rewinding = false;
            m_Reset = false;
        }

        /// <summary>
        /// Flips whether a repeat is excluded from inspection: true when it is now ignored, false
        /// when accepted again, and null for an index of 0 or below, which is never stored.
        /// </summary>
        public bool? ToggleAccept(int repeatIndex)
        {
            if (repeatIndex > 0)
            {
                if (!m_IgnoredRepeats.Contains(repeatIndex))
                {
                    m_IgnoredRepeats.Add(repeatIndex);
                    return true;
                }
                else
                {
                    m_IgnoredRepeats.Remove(repeatIndex);
                    return false;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Entering a supported mode subscribes only when not already enabled, so handlers are not
        /// attached twice; any other mode unsubscribes. The first-defect flag and distance are
        /// recomputed in either case.
        /// </summary>
        void OnIOControlSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IIOControlSettings.RewindHandling))
            {
                m_RewindHandling = m_IOControlSettings.RewindHandling;
                if (m_RewindHandling == RewindHandling.OnlyInspected || m_RewindHandling == RewindHandling.WithSynchronization)
                {
                    if (!Enabled) Subscribe();
                }
                else
                {
                    Unsubscribe();
                }
                m_StopInspectionAfterFirstDefect = m_PlacementSettings.PharmaStopInspectionAtFirstDefect && m_IOControlSettings.RewindHandling == RewindHandling.OnlyInspected;
                UpdateMaxInspectionDistance();
            }
        }

        /// <summary>
        /// Attaches the repeat and camera handlers, then flags a full reset so the state machine
        /// restarts on the next flashed repeat.
        /// </summary>
        void Subscribe()
        {
            m_InspectionService.RepeatInspected += OnRepeatInspected;
            m_InspectionService.RepeatRegistered += OnRepeatRegistered;
            m_CameraInfo.AcquiredLine += OnStripeAcquired;
            m_CameraInfo.MachineStarted += OnMachineStarted;

            DelayedReset(resetList: true);

            Enabled = true;
        }

        /// <summary>
        /// Enabled is cleared before the handlers are detached; no state is reset here.
        /// </summary>
        void Unsubscribe()
        {
            Enabled = false;

            m_InspectionService.RepeatInspected -= OnRepeatInspected;
            m_InspectionService.RepeatRegistered -= OnRepeatRegistered;
            m_CameraInfo.AcquiredLine -= OnStripeAcquired;
            m_CameraInfo.MachineStarted -= OnMachineStarted;
        }
        
        /// <summary>
        /// Handles each camera stripe. A start line at or before the last stored stripe clears the
        /// stripe list first. Unflashed stripes are stored and widen the black-line span except
        /// while Shadowing, but every unflashed stripe is counted.
        /// </summary>
        void OnStripeAcquired(CameraStripeInfo lineInfo)
        {
            m_repeatList.ValidateBlackStripes(lineInfo.StartCameraLine);
            if (!lineInfo.Flashed)
            {
                if (PharmaState != PharmaState.Shadowing)
                {
                    m_repeatList.AddUnflashedLine(ref lineInfo);
                    m_startBlackLine = Math.Min(lineInfo.StartCameraLine, m_startBlackLine);
                    m_stopBlackLine = Math.Max(lineInfo.StopCameraLine, m_stopBlackLine);
                }
                NotFlashedStripesCount++;
            }
        }

        /// <summary>
        /// Handles each registered repeat and advances the state machine; later steps rely on the
        /// order of the steps before the switch.
        /// </summary>
        void OnRepeatRegistered(IRegisteredRepeat repeat)
        {
            m_lastRepeat = repeat;
            var repeatIndex = repeat.RepeatIndex;
            // Index 0 forces Done, so a flashed repeat 0 restarts the machine in this same call
            // through the Done case.
            if (repeatIndex == 0)
            {
                PharmaState = PharmaState.Done;
            }

            // Keeps the highest index; lower indices seen after a rewind never replace it.
            if (m_MaxRepeat == null || repeatIndex > m_MaxRepeat.RepeatIndex)
            {
                m_MaxRepeat = repeat;
            }

            // FlashOffLine must be set here, before the switch, because ContinueRewinding compares
            // it with the repeat's lines.
            m_repeatList.SetFlashLine(repeat);

            // A pending reset is applied only on a flashed repeat in one of these four states, so
            // a rewind or shadow pass in progress is left alone.
            if (m_Reset && !repeat.FlashOff && (
                PharmaState == PharmaState.Synchronizing ||
                PharmaState == PharmaState.NotYetStarted ||
                PharmaState == PharmaState.Done ||
                PharmaState == PharmaState.Scanning))
            {
                RealReset(m_ResetList);
            }

            // The history grows only in states ordered before RewindingAfterSync; AddRepeat also
            // skips FlashOff repeats.
            if (PharmaState < PharmaState.RewindingAfterSync)
            {
                m_repeatList.AddRepeat(repeat);
            }

            switch (PharmaState)
            {
                // The first flashed repeat ends any rewind, clears everything, rebuilds the
                // history from this repeat and waits for a defect.
                case PharmaState.Done:
                    if (!repeat.FlashOff)
                    {
                        if (Rewinding)
                        {
                            Rewinding = false;
                            OnRewindStop(m_InspectionService.LastInspectedRepeat, m_stopBlackLine);
                        }
                        RealReset(true);
                        ResetRollMap(repeatIndex);
                        m_repeatList.Reset();
                        m_repeatList.AddRepeat(repeat);
                        PharmaState = PharmaState.NotYetStarted;
                    }
                    break;

                case PharmaState.NotYetStarted:
                    // A FlashOff repeat before any defect goes straight to the rewinding path that
                    // ends in synchronization.
                    if (repeat.FlashOff)
                    {
                        PharmaState = PharmaState.RewindingAfterSync;
                        Rewinding = true;
                        OnRewindStart(m_InspectionService.LastInspectedRepeat, m_startBlackLine);
                        ContinueRewinding(repeat, repeatIndex);
                    }
                    break;

                case PharmaState.Scanning:
                    // The repeat RepeatsInReferenceImage + 1 after machine start triggers a full
                    // reset; e.g. started at 10 with 2 reference repeats, flashed repeat 13
                    // resets. A FlashOff repeat instead starts RewindingBeforeShadowScan.
                    if (!repeat.FlashOff && repeatIndex == (m_MachineStartedRepeat + m_InspectionSettings.RepeatsInReferenceImage + 1))
                    {
                        RealReset(true);
                    }
                    else if (repeat.FlashOff)
                    {
                        PharmaState = PharmaState.RewindingBeforeShadowScan;
                        Rewinding = true;
                        m_rewindStopRepeatInfo = m_InspectionService.LastInspectedRepeat;
                        OnRewindStart(m_InspectionService.LastInspectedRepeat, m_startBlackLine);
                        ContinueRewinding(repeat, repeatIndex);
                    }
                    break;

                case PharmaState.RewindingAfterSync:
                case PharmaState.RewindingBeforeShadowScan:
                    ContinueRewinding(repeat, repeatIndex);
                    break;

                case PharmaState.Shadowing:
                    ContinueShadowing(repeat, repeatIndex);
                    break;

                case PharmaState.Synchronizing:
                    ContinueSynchronizing(repeat, repeatIndex);
                    break;
            }
        }

        /// <summary>
        /// Each FlashOff repeat may step the roll counter back once; the first flashed repeat ends
        /// the rewind, reports OnRewindStop and hands over to shadowing in the same call.
        /// </summary>
        void ContinueRewinding(IRegisteredRepeat repeat, int repeatIndex)
        {
            if (repeat.FlashOff)
            {
                if (repeat.FlashOffLine - repeat.Line < repeat.LastLine - repeat.FlashOffLine)
                {
                    var r = m_repeatList.FindRepeat(repeat.SignalLine, out bool retry);
                    // Steps back when no repeat matches, the line lies before the history, or the
                    // counter is already ahead of the matched repeat.
                    if (r == null || retry || m_RollCounter.RepeatCount > r.RepeatIndex)
                    {
                        m_RollCounter.RemoveRepeat();
                    }
                }
                // Updated on each FlashOff repeat so OnRewindStop reports the latest inspected
                // repeat.
                m_rewindStopRepeatInfo = m_InspectionService.LastInspectedRepeat;
            }
            else
            {
                PharmaState = PharmaState.Shadowing;
                Rewinding = false;
                OnRewindStop(m_rewindStopRepeatInfo, m_stopBlackLine);
                ContinueShadowing(repeat, repeatIndex);
            }
        }

        /// <summary>
        /// Restores one counter step on every call. Once the registration is reliable or the signal
        /// line has passed StartToInspectAtLine, the repeat is matched against the history; if
        /// FindRepeat asks to retry, nothing further happens and the next repeat tries again.
        /// </summary>
        void ContinueShadowing(IRegisteredRepeat repeat, int repeatIndex)
        {
            m_RollCounter.RestoreRepeat();
            if ((!repeat.RegistrationInfo.MayBeWrong || repeat.SignalLine > StartToInspectAtLine))
            {
                var signalLine = repeat.SignalLine;
                var selectedRepeat = m_repeatList.FindRepeat(signalLine, out bool retry);

                if (!retry)
                {
                    log.Info("RegisteredRepeat (BadRegistration={2}, StartToInspectAt={3}) to be synced: {0}, SignalLine: {1}", repeat, signalLine, repeat.RegistrationInfo.MayBeWrong, StartToInspectAtLine);
                    var signalLineString = selectedRepeat == null ? "unknown" : selectedRepeat.SignalLine.ToString();
                    log.Info("Selected Synchronization Repeat: {0}, SignalLine: {1}", selectedRepeat, signalLineString);

                    // Without a match the counter's index minus one is used. The counter is then
                    // moved to desiredRepeat - 1; e.g. counter at 20 and desired 15 calls
                    // RemoveRepeat until it reads 14.
                    var desiredRepeat = selectedRepeat != null ? selectedRepeat.RepeatIndex : m_RollCounter.RepeatIndex - 1;
                    while (m_RollCounter.RepeatIndex > desiredRepeat - 1) m_RollCounter.RemoveRepeat();
                    while (m_RollCounter.RepeatIndex < desiredRepeat - 1) m_RollCounter.RestoreRepeat();
                    ResetRollMap(desiredRepeat);

                    PharmaState = PharmaState.Synchronizing;
                    if (repeat.RepeatIndex != desiredRepeat)
                    {
                        log.Info("RepeatIndex adapted from {0} to {1}", repeat.RepeatIndex, desiredRepeat);
                        // The registered repeat is renumbered to the matched index before it
                        // enters the history.
                        repeat.RepeatIndex = desiredRepeat;
                    }

                    m_repeatList.AddRepeat(repeat);
                    m_CameraInfo.ResetMaxSignalLine(repeat.RepeatIndex, signalLine);

                    // Applies any pending reset; a list reset sets NotYetStarted, so the check
                    // below then skips synchronizing.
                    RealReset(m_ResetList);

                    if (PharmaState == PharmaState.Synchronizing)
                    {
                        ContinueSynchronizing(repeat, repeatIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns to NotYetStarted once the index reaches StartToInspectAt; a FlashOff repeat
        /// overrides that and starts another rewind.
        /// </summary>
        void ContinueSynchronizing(IRegisteredRepeat repeat, int repeatIndex)
        {
            if (StartToInspectAt <= repeatIndex)
            {
                PharmaState = PharmaState.NotYetStarted;
            }
            if (repeat.FlashOff)
            {
                PharmaState = PharmaState.RewindingAfterSync;
                Rewinding = true;
                OnRewindStart(m_InspectionService.LastInspectedRepeat, m_startBlackLine);
                ContinueRewinding(repeat, repeatIndex);
            }
        }

        /// <summary>
        /// Repeat index where inspection resumes: in OnlyInspected mode
        /// StartReinspectionBeforeDefect_repeats before the defect repeat, e.g. 50 - 3 = 47,
        /// otherwise the highest registered repeat; 0 when none is known.
        /// </summary>
        int StartToInspectAt => m_IOControlSettings.RewindHandling switch
        {
            RewindHandling.OnlyInspected => m_StartInspectAfterRepeat != null ? m_StartInspectAfterRepeat.RepeatIndex - m_PlacementSettings.StartReinspectionBeforeDefect_repeats : 0,
            _ => m_MaxRepeat != null ? m_MaxRepeat.RepeatIndex : 0
        };

        long StartToInspectAtLine
        {
            get
            {
                var lineNumber = m_RewindHandling switch
                {
                    RewindHandling.OnlyInspected => m_StartInspectAfterRepeat == null ? 0 :
                    m_CameraInfo.QuerySignalLine(m_StartInspectAfterRepeat.Line) - (m_PlacementSettings.StartReinspectionBeforeDefect_repeats * m_InspectionService.RepeatLines),
                    _ => m_MaxRepeat == null ? 0 : m_CameraInfo.QuerySignalLine(m_MaxRepeat.Line)
                };
                lineNumber -= m_InspectionService.RepeatLines;

                return (long)Math.Round(lineNumber);
            }
        }

        /// <summary>
        /// Last inspected repeat captured when a rewind starts or continues, reported by
        /// OnRewindStop.
        /// </summary>
        InspectedRepeatInfo m_rewindStopRepeatInfo;

        /// <summary>
        /// The first defect while NotYetStarted starts Scanning and fixes the stop repeat:
        /// MaxRepeatsPerRoll with synchronization, otherwise the defect index plus
        /// m_MaxInspectionDistanceRepeats, e.g. 50 + 4 = 54. Every result is stamped with the
        /// current state.
        /// </summary>
        void OnRepeatInspected(IRegisteredRepeat repeat, IInspectionResult result)
        {
            if (result.DefectType != TubeContracts.Enums.InspectionDefectType.NoDefect && PharmaState == PharmaState.NotYetStarted)
            {
                PharmaState = PharmaState.Scanning;
                m_StopInspectionAfterRepeat = m_RewindHandling == RewindHandling.WithSynchronization ? m_RollSettings.MaxRepeatsPerRoll : repeat.RepeatIndex + m_MaxInspectionDistanceRepeats;
                m_StartInspectAfterRepeat = repeat;
            }
            result.PharmaState = PharmaState;
        }

        static TubeRecorder.DefectFileService s_defectFileService => ServiceExtensions.Services[ServiceType.DefectFile] as TubeRecorder.DefectFileService;
        /// <summary>
        /// Only with a dynamic roll map: notifies RollMapReset subscribers and resets the defect
        /// file service to the given repeat.
        /// </summary>
        void ResetRollMap(int repeat)
        {
            if (Brilato.Core.tsProductionData.Instance.RunDynamicRollMap)
            {
                RollMapReset(repeat);
                s_defectFileService.ResetToRepeat(repeat);
            }
        }
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keeps flashed repeats in strictly ascending index order up to the cap, and a queue of
        /// unflashed camera line ranges used to find the flash-off point inside each repeat.
        /// </summary>
        class RepeatList
        {
            LinkedList<IRegisteredRepeat> m_repeats = new LinkedList<IRegisteredRepeat>();
            LinkedList<(long lineStart, long lineStop)> m_blackStripes = new LinkedList<(long lineStart, long lineStop)>();
            int m_maxRepeats;
            public RepeatList(int maxNumberOfRepeats)
            {
                m_maxRepeats = maxNumberOfRepeats;
            }
            public void Reset() => m_repeats.Clear();

            /// <summary>
            /// Guards only the stripe list; the repeat list is used without it.
            /// </summary>
            object m_lock = new object();
            ICameraInfoService m_CameraInfo = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;

            /// <summary>
            /// A start line at or before the newest stored stripe means camera lines went back, so
            /// all stored stripes are dropped.
            /// </summary>
            public void ValidateBlackStripes(long startLine)
            {
                lock (m_lock)
                {
                    if (m_blackStripes.Last != null)
                    {
                        if (m_blackStripes.Last.Value.lineStart >= startLine)
                        {
                            m_blackStripes.Clear();
                        }
                    }
                }
            }

            /// <summary>
            /// retry is true only when the line lies before the oldest stored repeat. Otherwise it
            /// walks back from the newest repeat to the last one starting at or before the line,
            /// then picks it or its successor by overlap.
            /// </summary>
            public IRegisteredRepeat FindRepeat(long signalLine, out bool retry)
            {
                if (m_repeats.Count > 0 && signalLine < m_CameraInfo.QuerySignalLine(m_repeats.First.Value.Line))
                {
                    retry = true;
                    return null;
                }
                retry = false;

                var node = m_repeats.Last;
                while (node != null && m_CameraInfo.QuerySignalLine(node.Value.Line) > signalLine)
                {
                    node = node.Previous;
                }

                // Space in signal lines between the found repeat's end and the next repeat's
                // start; 0 when either is missing.
                var gap = node == null || node.Next == null ? 0 : m_CameraInfo.QuerySignalLine(node.Next.Value.Line) - m_CameraInfo.QuerySignalLine(node.Value.LastLine);

                if (node == null || m_CameraInfo.QuerySignalLine(node.Value.LastLine) <= signalLine)
                {
                    log.Warn("Sync to unknown repeat with gap {0}", gap);
                }

                if (node != null)
                {
                    var endOfRepeat = m_CameraInfo.QuerySignalLine(node.Value.LastLine) + gap;
                    if (endOfRepeat > signalLine)
                    {
                        var overlap = endOfRepeat - signalLine;
                        log.Info("Preceeding Repeat: {0}, SignalLine: {1}, Overlap: {2}, Gap: {3}",
                                 node.Value, m_CameraInfo.QuerySignalLine(node.Value.Line), overlap, gap);
                        if (node.Next != null)
                        {
                            var roverlap = signalLine + node.Next.Value.Length - m_CameraInfo.QuerySignalLine(node.Next.Value.Line);
                            log.Info("Following Repeat: {0}, SignalLine: {1}, Overlap: {2}, ",
                                     node.Next.Value, m_CameraInfo.QuerySignalLine(node.Next.Value.Line), roverlap);
                        }
                        // Example: length 1000, gap 20, end plus gap at 10520. Signal 10100 gives
                        // overlap 420 < 510, so the next repeat wins; signal 9900 gives 620 and
                        // keeps this one.
                        if (overlap >= (node.Value.Length + gap) / 2 || node.Next == null)
                        {
                            return node.Value;
                        }
                        else
                        {
                            return node.Next.Value;
                        }
                    }
                }
                // Reached when no repeat starts at or before the line, or the line lies beyond the
                // repeat plus its gap.
                return null;
            }

            /// <summary>
            /// Drops stripes ending before the repeat, then consumes stripes with an end inside
            /// [Line, LastLine), keeping one that runs past LastLine for the next repeat.
            /// FlashOffLine becomes the earliest such start, never before Line, or long.MaxValue
            /// when none matched.
            /// </summary>
            public void SetFlashLine(IRegisteredRepeat repeat)
            {
                lock (m_lock)
                {
                    while (m_blackStripes.Count > 0)
                    {
                        if (m_blackStripes.First.Value.lineStop < repeat.Line)
                        {
                            m_blackStripes.RemoveFirst();
                        }
                        else
                        {
                            break;
                        }
                    }

                    var stripeStart = long.MaxValue;

                    while (m_blackStripes.Count > 0)
                    {
                        var (stripeLineStart, stripeStopLine) = m_blackStripes.First.Value;
                        // Stops at the first stripe with neither end inside the repeat, which
                        // includes a stripe covering the whole repeat.
                        if ((stripeStopLine < repeat.Line || stripeStopLine >= repeat.LastLine) && (stripeLineStart < repeat.Line || stripeLineStart >= repeat.LastLine))
                        {
                            break;
                        }

                        if (stripeStopLine < repeat.LastLine) m_blackStripes.RemoveFirst();
                        if (stripeLineStart < stripeStart) stripeStart = stripeLineStart;
                        if (stripeStopLine >= repeat.LastLine) break;
                    }
                    repeat.FlashOffLine = Math.Max(repeat.Line, stripeStart);
                }
            }

            /// <summary>
            /// FlashOff repeats are ignored. Stored repeats whose index is not below the new one
            /// are removed first, so a rewind cuts the history back; beyond the cap the oldest
            /// entry is dropped.
            /// </summary>
            public void AddRepeat(IRegisteredRepeat repeat)
            {
                if (!repeat.FlashOff)
                {
                    while (m_repeats.Count > 0)
                    {
                        if (m_repeats.Last.Value.RepeatIndex < repeat.RepeatIndex)
                        {
                            break;
                        }
                        m_repeats.RemoveLast();
                    }
                    m_repeats.AddLast(repeat);
                    if (m_repeats.Count > m_maxRepeats)
                    {
                        m_repeats.RemoveFirst();
                    }
                }
            }

            /// <summary>
            /// ValidateBlackStripes runs just before this for the same stripe and clears the list
            /// on a step back, so stored stripes stay in start order.
            /// </summary>
            public void AddUnflashedLine(ref CameraStripeInfo lineInfo)
            {
                lock (m_lock)
                {
                    m_blackStripes.AddLast((lineInfo.StartCameraLine, lineInfo.StopCameraLine));
                }
            }
        }
    }
}
