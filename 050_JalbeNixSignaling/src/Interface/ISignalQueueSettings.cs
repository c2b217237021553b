/*
 * Exposes the geometry and timing parameters used by signaling, mostly distances counted in
 * repeats, plus a conversion from camera line to repeat position. Because it extends
 * INotifyPropertyChanged, holders can subscribe and react when a setting changes.
 */
using System;
using System.ComponentModel;
using TubeContracts;
using TubeContracts.Enums;
using JalbeNix.Signaling.Signals;
using JalbeNix.Signaling.Queue;
using TubeContracts.Configuration;

namespace JalbeNix.Signaling.Interface{
    public interface ISignalQueueSettings : System.ComponentModel.INotifyPropertyChanged
    {
        int ImagesPerLane { get; }

        double RepeatHeight { get; }

        double LineHeight { get; }

        double LineHeightRepeats { get; }

        double StripeHeightRepeats { get; }

        double RewinderSyncOffsetRepeats { get; }

        double DistanceToDefectRepeats { get; }

        double DistanceToTargetRepeats { get; }

        double WasteOffsetRepeats { get; }

        double HoldBeforeStopRepeats { get; }

        double SlowDownDistanceRepeats { get; }

        double StartSlowDownDistanceRepeats { get; }

        double FinalStopDistanceRepeats { get; }

        double SignalDurationRepeats { get; }

        /// <summary>
        /// Unlike the distance settings around it, this is a time span rather than a repeat count.
        /// </summary>
        TimeSpan AlarmSignalDuration { get; }

        /// <summary>
        /// Converts a camera line number into a position in repeats, the unit the other distances
        /// use.
        /// </summary>
        double SignalLineToRepeat(long cameraLine);

        uint EnabledQLinkSignalLanes { get; }

        double QLinkDefectOffsetRepeats { get; }

        double MaxSpeedForTargetDistance { get; }

        double LastCameraPauseRepeat { get; }

        double LastMachineStopRepeat { get; }

        bool ClearSlowDownOnRisingFinalStop { get; }
    }
}
