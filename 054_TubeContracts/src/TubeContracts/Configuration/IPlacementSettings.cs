using System.ComponentModel;
using TubeContracts.Enums;
using TubeContracts.QLink;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Distances from the camera to the defect and the target, with derived line and repeat values.
  /// Only the base values can be set.
  /// </summary>
  public interface IPlacementSettings : INotifyPropertyChanged
  {
    #region Distances and time periods in immutable relation

    /// <summary>
    /// The derived lines and repeats follow from this value.
    /// </summary>
    int CameraToDefect { get; set; }

    long CameraToDefectLines { get; }
    double CameraToDefectRepeats { get; }

    /// <summary>
    /// Base value for the target line and repeat counts.
    /// </summary>
    int CameraToTarget { get; set; }

    long CameraToTarget_lines { get; }
    double CameraToTarget_repeats { get; }
    /// <summary>
    /// Read-only sync offset.
    /// </summary>
    double QLinkRewinderSyncOffset { get; }
    double RepeatHeight { get; }

    /// <summary>
    /// Stop distances in millimetres.
    /// </summary>
    int HoldBeforeStop_mm { get; set; }

    /// <summary> Distance the web is advanced after stop. </summary>
    int ResumeAfterStart_mm { get; set; }

    /// <summary>
    /// ResumeAfterStart_mm expressed in repeats.
    /// </summary>
    int ResumeAfterStart_repeats { get; }

    /// <summary>
    /// Duration counted in stripes.
    /// </summary>
    int DefectSignalDuration_stripes { get; set; }
    double LineHeight { get; }
    /// <summary>
    /// Read-only millisecond value, next to the settable AlarmSignalDuration_s.
    /// </summary>
    int AlarmSignalDuration_ms { get; }

    /// <summary>
    /// Range 5 .. 20 s (default: 10 s)
    /// </summary>
    int AlarmSignalDuration_s { get; set; }
    /// <summary>
    /// Signal duration in lines.
    /// </summary>
    int SignalDurationLines { get; }
    int MinSignalLengthMicros { get; }
    /// <summary>
    /// Speed and deceleration inputs. DecelerationDistance_mm is read-only and derived.
    /// </summary>
    int MaxSpeed_mpmin { get; set; }
    int DecelTime_s { get; set; }
    double DecelerationDistance_mm { get; }
    /// <summary>
    /// Slow-down speed and distances.
    /// </summary>
    double SlowDownSpeed_mpmin { get; set; }
    int SlowDownDistance_mm { get; set; }
    int StartSlowDownDistance_mm { get; set; }

    #endregion Distances and time periods in immutable relation

    /// <summary>
    /// Number of repeats before the defect where reinspection starts.
    /// </summary>
    int StartReinspectionBeforeDefect_repeats { get; set; }
    /// <summary>
    /// Pharma mode behaviour flags.
    /// </summary>
    bool PharmaSlowDownAtFirstDefect { get; set; }
    bool PharmaStopInspectionAtFirstDefect { get; set; }
    bool PharmaAccelerateOnReverse { get; set; }

    /// <summary>
    /// Accumulation count for defect repeats.
    /// </summary>
    int DefectRepeatAccumulation { get; set; }

    /// <summary>
    /// QLink defect offset in repeats.
    /// </summary>
    double QLinkDefectOffsetRepeats { get; set; }

    /// <summary>
    /// Distance limit that applies when NewStopSignalOnlyAfterMachineStop is set.
    /// </summary>
    int NewStopSignalOnlyAfterMachineStopDistanceLimit_mm { get; set; }
    bool NewStopSignalOnlyAfterMachineStop { get; set; }
    /// <summary>
    /// Switch for the braking curve.
    /// </summary>
    bool UseBrakingCurve { get; set;}
    /// <summary>
    /// Forward and reverse repeat count in pharma mode.
    /// </summary>
    int PharmaForwardReverseRepeats { get; set; }

    /// <summary>
    /// Gets a value indicating whether the falling edge of the m/min signal shall clear the rising final stop signal.
    /// This is always true, except if the <see cref="GlobalVars.FailSafe"/> is not null and the final stop rising edge is produced
    /// by the failsafe system and not by the normal stop logic in inspection.
    /// </summary>
    bool ClearSlowDownOnRisingFinalStop { get; }

    /// <summary>
    /// Subscribes to the rewinder.
    /// </summary>
    void SubscribeToRewinder();
  }
}
