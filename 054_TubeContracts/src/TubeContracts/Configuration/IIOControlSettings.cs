using System;
using System.ComponentModel;
using JalbeNix.Controller.Contracts;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Controls which digital output signals go to the rewinder and how they are sent.
  /// </summary>
  public interface IIOControlSettings : INotifyPropertyChanged
  {
    /// <summary>
    ///   Control, whether Inspection sends Digital output signals to Rewinder.
    /// </summary>
    bool OutputSignalsEnabled { get; set; }

    /// <summary>
    ///   Defines whether Inspection sends Rewind-Defect-Signals in the activated operation mode.
    /// </summary>
    bool DefectControlForCurrentModeEnabled { get; set; }

    /// <summary>
    ///   Defines whether Inspection sends Rewinder-Control-Signals in the activated operation mode.
    /// </summary>
    bool RewinderControlForCurrentModeEnabled { get; set; }

    /// <summary>
    ///   Enumeration of Defect Sizes expected by rewinder.
    /// </summary>
    LaneDefectSize InspectionDefectSize { get; set; }

    /// <summary>
    /// If true, for each lane defined in IO channel 1, a Distance Monitoring signal is sent
		/// </summary>
    bool DistanceMonitoring { get; set; }

    /// <summary>
    /// If true, for each lane defined in IO channel 1, a Barcode signal is sent.
    /// Please note the explicit exectution sequence. This sequence is automatically followed when the property is set.
    /// </summary>
    bool Barcode { get; set; }

    /// <summary>
    /// If true, for each lane defined in IO channel 1, a DeltaE signal is sent
    /// </summary>
    bool DeltaE { get; set; }

    /// <summary>
    /// If true, for each lane defined in IO channel 1, a Numbering signal is sent.
    /// </summary>
    bool Numbering { get; set; }

    /// <summary>
    /// QLink defect and waste signals are switched on separately.
    /// </summary>
    bool QLinkDefect { get; set; }

    bool QLinkWaste { get; set; }

    /// <summary>
    /// Switch for alarm signal output.
    /// </summary>
    bool AlarmControlEnabled { get; set; }

    /// <summary>
    /// Get/Set the Digital-IO-Pin from which the Ready/Standby output signal is sent.
    /// </summary>
    IOPins InspectionReadyOutput { get; set; }

    /// <summary>
    ///   Defines whether Inspection sends defect signals once or duringthe whole stripe scan progress
    /// </summary>
    DefectSignalOutputMethod DefectControlMethod { get; set; }

    /// <summary>
    /// If enabled and this machine is not running as Master, the inspection machines
		/// will try to synchronize with the Master inspection machine using the IO lines 12 and 13.
    /// </summary>
    bool InspectionActiveControlEnabled { get; set; }

    /// <summary>
    /// Returns true, if the inspectionActiveSignal is occupied by the IO control. False means, it is not occupied, and
		/// some external master machine can use it to configure this machine as slave.
    /// </summary>
    bool InspectionActiveOccupied { get; }

    /// <summary>
    /// Returns true, if the defectFoundSignal is occupied by the IO control. False means, it is not occupied, and
		/// some external master machine can use it to configure this machine as slave.
    /// </summary>
    bool DefectFoundOccupied { get; }

    /// <summary>
    /// Read-only set of the signal types currently enabled.
    /// </summary>
    SignalTypes EnabledSignals { get; }

    RewindHandling RewindHandling { get; set; }

    /// <summary>
    /// Kept for existing callers. New code reads RewindHandling.
    /// </summary>
    [Obsolete("Use RewindHandling instead.")]
    bool PharmaMode { get; }

    /// <summary>
    /// Read-only state of the signal, paired with the settable QueueClearedSignalEnabled.
    /// </summary>
    bool QueueClearedSignal { get; }
    bool QueueClearedSignalEnabled { get; set; }
    /// <summary>
    /// Marks IO as switched on by hand.
    /// </summary>
    bool IOManuallyActivated { get; set; }

    /// <summary>
    /// Read-only toggle counters, exposed for display or monitoring.
    /// </summary>
    int DefectControlToggleCounter { get; }

	  int SlowDownToggleCounter { get; }

    /// <summary>
    /// If the content of the roll is not processible in inspection, still the inspection gets active. 
    /// So all signals of the roll are processed in inspection.
    /// </summary>
    bool InspectionActiveIfNotProcessible { get; set; }

		/// <summary>
		/// Pins that can be given to lanes.
		/// </summary>
		IOPins[] AvailableLaneIOPins { get; }

		/// <summary>
		/// Switch that forces the output signal length.
		/// </summary>
		bool ForceSignalLength { get; set; }

    /// <summary>
    /// Switch to keep the controller alive.
    /// </summary>
    bool KeepControllerAlive { get; set; }
  }
}
