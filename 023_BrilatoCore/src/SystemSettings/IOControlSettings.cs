/*
 * Holds the digital output settings and derives several values from them. EnabledSignals is a
 * SignalTypes mask built from seven flags. The lane pin set comes from DefectControlMethod and
 * decides whether the defect found and inspection active pins are occupied. PharmaMode comes from
 * RewindHandling, and QueueClearedSignal needs two flags. Most setters go through SetProperty, but
 * the two toggle counters are plain auto-properties.
 */
using JalbeNix.Controller.Contracts;
using System.Linq;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Digital output signals of the inspection towards the rewinder. Lane outputs take the first
    /// outputs of the controller, so the defect found and inspection active outputs are occupied
    /// when the lane output method uses them.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class IOControlSettings : NotifyPropertyChanged, ISettings, IIOControlSettings
    {
        /// <summary>
        /// A fresh one-element array is returned on each read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.IOControl };

        private bool m_OutputSignalsEnabled;
        public bool OutputSignalsEnabled { get { return m_OutputSignalsEnabled; } set { SetProperty(ref m_OutputSignalsEnabled, value); } }
        private bool m_DefectControlForCurrentModeEnabled;
        public bool DefectControlForCurrentModeEnabled { get { return m_DefectControlForCurrentModeEnabled; } set { SetProperty(ref m_DefectControlForCurrentModeEnabled, value); } }
        private bool m_RewinderControlForCurrentModeEnabled;
        public bool RewinderControlForCurrentModeEnabled { get { return m_RewinderControlForCurrentModeEnabled; } set { SetProperty(ref m_RewinderControlForCurrentModeEnabled, value); } }
        private LaneDefectSize m_InspectionDefectSize;
        public LaneDefectSize InspectionDefectSize { get { return m_InspectionDefectSize; } set { SetProperty(ref m_InspectionDefectSize, value); } }
        private bool m_DistanceMonitoring;
        public bool DistanceMonitoring { get { return m_DistanceMonitoring; } set { SetProperty(ref m_DistanceMonitoring, value); } }
        private bool m_Barcode;
        public bool Barcode { get { return m_Barcode; } set { SetProperty(ref m_Barcode, value); } }
        private bool m_DeltaE;
        public bool DeltaE { get { return m_DeltaE; } set { SetProperty(ref m_DeltaE, value); } }
        private bool m_Numbering;
        public bool Numbering { get { return m_Numbering; } set { SetProperty(ref m_Numbering, value); } }
        private bool m_QLinkDefect;
        public bool QLinkDefect { get { return m_QLinkDefect; } set { SetProperty(ref m_QLinkDefect, value); } }
        private bool m_QLinkWaste;
        public bool QLinkWaste { get { return m_QLinkWaste; } set { SetProperty(ref m_QLinkWaste, value); } }
        private bool m_AlarmControlEnabled;
        public bool AlarmControlEnabled { get { return m_AlarmControlEnabled; } set { SetProperty(ref m_AlarmControlEnabled, value); } }
        /// <summary>
        /// This starts at the IOPins zero value, and no check against the lane pins is made here.
        /// </summary>
        private IOPins m_InspectionReadyOutput;
        public IOPins InspectionReadyOutput { get { return m_InspectionReadyOutput; } set { SetProperty(ref m_InspectionReadyOutput, value); } }
        private DefectSignalOutputMethod m_DefectControlMethod;
        public DefectSignalOutputMethod DefectControlMethod { get { return m_DefectControlMethod; } set { SetProperty(ref m_DefectControlMethod, value); } }
        private bool m_InspectionActiveControlEnabled;
        public bool InspectionActiveControlEnabled { get { return m_InspectionActiveControlEnabled; } set { SetProperty(ref m_InspectionActiveControlEnabled, value); } }
        /// <summary>
        /// Each read builds a new pin array through AvailableLaneIOPins and tests it with Contains.
        /// If DefectControlMethod is not a lane method, the array is empty, so both occupied flags
        /// are false.
        /// </summary>
        public bool InspectionActiveOccupied => AvailableLaneIOPins.Contains(IOPins.Out2_InspectionActive);
        public bool DefectFoundOccupied => AvailableLaneIOPins.Contains(IOPins.Out1_DefectFound);
        /// <summary>
        /// The seven flags are combined with OR. For example, if only
        /// DefectControlForCurrentModeEnabled and Barcode are true, the result is Inspection |
        /// Barcode, and if all are false it is SignalTypes.None.
        /// RewinderControlForCurrentModeEnabled, AlarmControlEnabled and
        /// InspectionActiveControlEnabled are not part of this mask.
        /// </summary>
        public SignalTypes EnabledSignals =>
            (DefectControlForCurrentModeEnabled ? SignalTypes.Inspection : SignalTypes.None)
            | (DistanceMonitoring ? SignalTypes.DistanceMonitoring : SignalTypes.None)
            | (DeltaE ? SignalTypes.DeltaE : SignalTypes.None)
            | (Barcode ? SignalTypes.Barcode : SignalTypes.None)
            | (Numbering ? SignalTypes.Numbering : SignalTypes.None)
            | (QLinkDefect ? SignalTypes.QLinkDefect : SignalTypes.None)
            | (QLinkWaste ? SignalTypes.QLinkWaste : SignalTypes.None);
        private RewindHandling m_RewindHandling;
        public RewindHandling RewindHandling { get { return m_RewindHandling; } set { SetProperty(ref m_RewindHandling, value); } }
        /// <summary>
        /// This is true only for RewindHandling.Pharma, and every other value gives false.
        /// </summary>
        public bool PharmaMode => RewindHandling == RewindHandling.Pharma;
        /// <summary>
        /// Both OutputSignalsEnabled and QueueClearedSignalEnabled must be true. If
        /// QueueClearedSignalEnabled is true while outputs are disabled, the result is false.
        /// </summary>
        public bool QueueClearedSignal => OutputSignalsEnabled && QueueClearedSignalEnabled;
        private bool m_QueueClearedSignalEnabled;
        public bool QueueClearedSignalEnabled { get { return m_QueueClearedSignalEnabled; } set { SetProperty(ref m_QueueClearedSignalEnabled, value); } }
        private bool m_IOManuallyActivated;
        public bool IOManuallyActivated { get { return m_IOManuallyActivated; } set { SetProperty(ref m_IOManuallyActivated, value); } }
        /// <summary>
        /// DefectControlToggleCounter and SlowDownToggleCounter are plain auto-properties that skip
        /// SetProperty and start at 0.
        /// </summary>
        public int DefectControlToggleCounter { get; set; }
        public int SlowDownToggleCounter { get; set; }
        private bool m_InspectionActiveIfNotProcessible;
        public bool InspectionActiveIfNotProcessible { get { return m_InspectionActiveIfNotProcessible; } set { SetProperty(ref m_InspectionActiveIfNotProcessible, value); } }
        /// <summary>
        /// The pins are computed on every read from DefectControlMethod, so changing that method
        /// changes this set and both occupied flags at once.
        /// </summary>
        public IOPins[] AvailableLaneIOPins
        {
            get
            {
                // LaneOutput4 maps to Out1 through Out4, LaneOutput6 to Out1 through Out6 and
                // LaneOutput10 to Out1 through Out10, always from Out1 upward.
                switch (DefectControlMethod)
                {
                    case DefectSignalOutputMethod.LaneOutput4:
                        return new[] { IOPins.Out1, IOPins.Out2, IOPins.Out3, IOPins.Out4 };
                    case DefectSignalOutputMethod.LaneOutput6:
                        return new[] { IOPins.Out1, IOPins.Out2, IOPins.Out3, IOPins.Out4, IOPins.Out5, IOPins.Out6 };
                    case DefectSignalOutputMethod.LaneOutput10:
                        return new[] { IOPins.Out1, IOPins.Out2, IOPins.Out3, IOPins.Out4, IOPins.Out5, IOPins.Out6, IOPins.Out7, IOPins.Out8, IOPins.Out9, IOPins.Out10 };
                    default:
                        // Any other method gives an empty array instead of null, so callers such
                        // as the occupied flags can call Contains without a null check.
                        return new IOPins[0];
                }
            }
        }
        private bool m_ForceSignalLength;
        public bool ForceSignalLength { get { return m_ForceSignalLength; } set { SetProperty(ref m_ForceSignalLength, value); } }
        private bool m_KeepControllerAlive;
        public bool KeepControllerAlive { get { return m_KeepControllerAlive; } set { SetProperty(ref m_KeepControllerAlive, value); } }
    }
}
