/*
 * Turns placement, scan-mode, roll, braking-curve and rewinder settings into distances measured in
 * repeats for the signal queue, using camera, inspection and roll-counter services along the way.
 * Most inputs are copied into fields by UpdatePlacement, UpdateScanMode and UpdateRollSettings,
 * and PropertyChanged handlers refresh those copies. Speed-dependent properties instead read live
 * values on every get. The parameterless constructor needs Initialize to resolve every dependency,
 * subscribe to events and fill the cached fields. The internal constructor marks the instance
 * initialized without doing either, so the cached fields keep their defaults until the internal
 * Update methods run. Machine-stop and camera-pause events record a repeat position, and a
 * roll-counter reset zeroes both positions.
 */
using NLog;

namespace JalbeNix.Signaling.Settings {
  #region Using Clauses

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;
  using JalbeNix.ServiceRegistry;
  using TubeContracts.Configuration;
  using TubeContracts.Hardware;
  using TubeContracts.Infrastructure;
  using TubeContracts.Inspection;
  using TubeContracts.Pattern;
  using Interface;

  #endregion

  #region Settings Adapter

  public class SignalQueueSettingsAdapter : NotifyPropertyChanged, IInitializableSettings, ISignalQueueSettings {
    #region Constructors

    /// <summary>
    /// Uses the four settings objects passed in and resolves the other dependencies from the
    /// ServiceExtensions registries. The lane service is not resolved here.
    /// </summary>
    internal SignalQueueSettingsAdapter( TubeContracts.Configuration.IPlacementSettings           settings,
                                         TubeContracts.Configuration.IQLinkRewinderSettings       rewinderSettings,
                                         TubeContracts.Configuration.IScanModeInspectionSetting   scanMode,
                                         TubeContracts.Configuration.IRollSettings                roll) {
      m_settings     = settings;
      m_cameraInfo   = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
      m_rollSettings = roll;
      m_inspectionInfo      = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
      m_BrakingCurveSettings = ServiceExtensions.Settings[SettingsType.BrakingCurve] as IBrakingCurveSettings;
      m_InspectionSettings   = ServiceExtensions.Settings[SettingsType.Inspection]   as IInspectionSettings;
      m_RepeatCounterReadService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
      m_ScanModeSettings  = scanMode;
      m_QLinkRewinderSettings     = rewinderSettings;
      Initialized         = true;
    }

    /// <summary>
    /// Leaves every dependency null. Initialize must succeed before any property is read, because
    /// the properties dereference these fields.
    /// </summary>
    public SignalQueueSettingsAdapter() { }

    #endregion Constructors

    #region Properties

    public IEnumerable<SettingsType> Types => new[] {SettingsType.SignalQueue};

    public int ImagesPerLane => m_ImagesPerLane;

    public double RepeatHeight => m_RepeatHeight;
    public double LineHeight => m_LineHeight;

    public double RewinderSyncOffsetRepeats => m_QLinkRewinderSyncOffset;
    public double LastMachineStopRepeat => m_LastMachineStopRepeat;
    public double LastCameraPauseRepeat => m_LastCameraPauseRepeat;

    /// <summary>
    /// A CameraToDefect of zero means no defect distance, so the result is 0 even when a placement
    /// offset is set. Example: 1200 mm plus a 50 mm offset with a 250 mm repeat is 5 repeats.
    /// </summary>
    public double DistanceToDefectRepeats => m_CameraToDefect != 0 ? MMToRepeats(m_CameraToDefect + m_PlacementOffset_mm) : 0;

    /// <summary>
    /// Unlike DistanceToDefectRepeats, this has no zero check, so the placement offset alone still
    /// yields a distance.
    /// </summary>
    public double DistanceToTargetRepeats => MMToRepeats(m_CameraToTarget + m_PlacementOffset_mm);

    /// <summary>
    /// Reads the rewinder offset live on each get instead of from a cached copy.
    /// </summary>
    public double WasteOffsetRepeats => MMToRepeats(m_QLinkRewinderSettings.WorkflowToWasteOffset);

    public double HoldBeforeStopRepeats => MMToRepeats(m_HoldBeforeStop_mm);

    public double SignalDurationRepeats => LinesToRepeats(m_SignalDurationLines);
    public TimeSpan AlarmSignalDuration => TimeSpan.FromMilliseconds(m_AlarmSignalDuration_ms);

    public double LineHeightRepeats => MMToRepeats(m_LineHeight);
    public double StripeHeightRepeats => LinesToRepeats(m_CameraStripeHeight_lines);
    /// <summary>
    /// Returns the distance needed to stop from the current speed, either from a
    /// constant-deceleration model or from the calibrated braking curve.
    /// </summary>
    public double SlowDownDistanceRepeats {
      get {
        // The kinematic model is used when the braking curve is switched off or not yet
        // calibrated.
        if (!m_UseBrakingCurve || !m_BrakingCurveSettings.Calibrated) {
          var v = m_cameraInfo.CurrentSpeed;
          // Deceleration in m/s² is maximum speed converted from m/min to m/s, divided by the
          // deceleration time. Example: 300 m/min over 5 s gives 1 m/s².
          var acceleration = (m_MaxSpeed_mpmin / 60.0)/m_DecelTime_s;
          // Stopping distance v²/(2a) in metres, then divided by the repeat height in mm and
          // multiplied by 1000. Example: v=2, a=1 gives 2 m; with a 500 mm repeat that is 4
          // repeats.
          return 0.5 * (v * v) / acceleration / m_RepeatHeight*1000;
        }
        var lines         = m_BrakingCurveSettings.GetCurrentBrakeDistanceLines();
        // The curve's braking distance is extended by the slow-down running distance, which
        // FinalStopDistanceRepeats does not add.
        var slowDownLines = LinesToRepeats(lines) + MMToRepeats(m_BrakingCurveSettings.SlowDownRunningDistance);
        return slowDownLines;
      }
    }
    public double MaxSpeedForTargetDistance {
      get {
        // Distance in mm left before the target once the reference image's repeats plus one are
        // subtracted. Example: 3000 − (1+1)×500 = 2000 mm.
        var distanceToTheEnd = m_CameraToTarget + m_PlacementOffset_mm - (m_InspectionSettings.RepeatsInReferenceImage + 1) * m_RepeatHeight;
        if (!m_UseBrakingCurve || !m_BrakingCurveSettings.Calibrated) {
          var acceleration = (m_MaxSpeed_mpmin / 60.0)/m_DecelTime_s;
          // Solves v = √(2ad) with the slow-down distance added and mm converted to metres.
          // Example: (2000+500)/1000 = 2.5 m at 1 m/s² gives about 2.24 m/s. A negative total
          // gives NaN.
          return Math.Sqrt(2.0 * (distanceToTheEnd + m_SlowDownDistance_mm) / 1000.0 * acceleration);
        }
        // The cast truncates toward zero, so any partial line is dropped before the curve is
        // queried.
        var lines = (long)(distanceToTheEnd /m_LineHeight);
         
        return m_BrakingCurveSettings.GetMaxSpeedForDistance(lines);
      }
    }
    public double StartSlowDownDistanceRepeats => MMToRepeats(m_StartSlowDownDistance_mm);
    /// <summary>
    /// Returns the final stopping distance within the slow-down zone, using either a
    /// constant-deceleration model or the braking curve.
    /// </summary>
    public double FinalStopDistanceRepeats {
      get {
        if (!m_UseBrakingCurve || !m_BrakingCurveSettings.Calibrated) {
          var speed                 = m_SlowDownSpeed_mpmin/60.0;
          var distance              = m_SlowDownDistance_mm/1000.0;
          // With no configured slow-down speed or distance, there is no final-stop distance.
          if (speed == 0 || distance == 0) {
            return 0;
          }
          var currentSpeed          = m_cameraInfo.CurrentSpeed;
          // Capping the current speed at the slow-down speed limits the result to at most the
          // configured slow-down distance.
          if (currentSpeed > speed) {
            currentSpeed = speed;
          }
          // The deceleration is chosen so that the slow-down speed comes to rest exactly over the
          // slow-down distance. Example: 30 m/min (0.5 m/s) over 0.25 m gives 0.5 m/s².
          var acceleration = speed*speed/(2.0*distance);
          // Continuing that example, a current speed of 0.4 m/s gives 0.16 m, which is 0.32
          // repeats for a 500 mm repeat.
          var distanceMeters = acceleration ==0? 0 :  0.5 * currentSpeed*currentSpeed / acceleration;

          return  distanceMeters/m_RepeatHeight*1000;
        }
        var lines = m_BrakingCurveSettings.GetCurrentBrakeDistanceLines();
        return LinesToRepeats(lines);
      }
    }

    /// <summary>
    /// Constant mask with all 32 bits set; no setting is consulted.
    /// </summary>
    public uint EnabledQLinkSignalLanes => 0xFFFF_FFFF;

    public bool Initialized { get; private set; }

    public double QLinkDefectOffsetRepeats => m_QLinkDefectOffsetRepeats;
    public bool ClearSlowDownOnRisingFinalStop => m_ClearSlowDownOnRisingFinalStop;

    #endregion

    /// <summary>
    /// Returns at once if the instance is already initialized, so a successful call never
    /// subscribes twice. If any dependency fails to resolve, nothing is subscribed, Initialized
    /// stays false, and a later call retries.
    /// </summary>
    public void Initialize() {
      if (Initialized) {
        return;
      }

      m_settings                 = ServiceExtensions.Settings[SettingsType.Placement]        as IPlacementSettings;
      m_rollSettings             = ServiceExtensions.Settings[SettingsType.Roll]     as IRollSettings;
      m_cameraInfo               = ServiceExtensions.Services[ServiceType.CameraInfo]            as ICameraInfoService;
      m_inspectionInfo           = ServiceExtensions.Services[ServiceType.Inspection]        as IInspectionService;
      m_QLinkRewinderSettings    = ServiceExtensions.Settings[SettingsType.QLinkRewinder]    as IQLinkRewinderSettings;
      m_LaneService              = ServiceExtensions.Services[ServiceType.Lane]      as ILaneService;
      m_ScanModeSettings         = ServiceExtensions.Settings[SettingsType.ScanModeInspection]         as IScanModeInspectionSetting;
      m_BrakingCurveSettings     = ServiceExtensions.Settings[SettingsType.BrakingCurve]  as IBrakingCurveSettings;
      m_RepeatCounterReadService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
      m_InspectionSettings       = ServiceExtensions.Settings[SettingsType.Inspection]  as IInspectionSettings;

      Initialized = m_settings != null
                    && m_cameraInfo != null
                    && m_rollSettings != null
                    && m_inspectionInfo != null
                    && m_QLinkRewinderSettings != null
                    && m_LaneService != null
                    && m_ScanModeSettings != null
                    && m_BrakingCurveSettings != null 
                    && m_InspectionSettings != null
                    && m_RepeatCounterReadService != null;

      if (Initialized) {
        m_cameraInfo.MachineStopped          += OnMachineStopped;
        m_cameraInfo.CameraPaused            += OnCameraPause;
        m_RepeatCounterReadService.AfterReset+= OnRepeatCounterReset;

        m_ScanModeSettings.PropertyChanged   += OnScanModeSettingsChanged;
        m_settings.PropertyChanged           += OnPlacementSettingsChanged;
        m_rollSettings.PropertyChanged       += OnRollSettingsChanged;

        // The caches are filled only after the handlers are attached, so a change made in between
        // is not lost.
        UpdatePlacement();
        UpdateScanMode();
        UpdateRollSettings();
      }
    }


    #region Implementation
    internal void UpdateRollSettings() {
      m_ImagesPerLane = m_rollSettings.ImagesPerLane;
    }

    private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        // A null or empty property name means every property changed, so it also triggers a
        // refresh.
        case null:
        case "":
        case nameof(m_rollSettings.ImagesPerLane):
          UpdateRollSettings();
          break;
      }
    }

    /// <summary>
    /// Any change refreshes every placement value, with no filtering by property name.
    /// </summary>
    private void OnPlacementSettingsChanged(object sender, PropertyChangedEventArgs e) {
      UpdatePlacement();
    }

    internal void UpdatePlacement() {
      m_CameraToDefect                = m_settings.CameraToDefect;
      m_CameraToTarget                = m_settings.CameraToTarget;
      m_HoldBeforeStop_mm             = m_settings.HoldBeforeStop_mm;
      m_SignalDurationLines           = m_settings.SignalDurationLines;
      // This cached copy feeds the speed formulas, while MMToRepeats reads RepeatHeight live from
      // the settings.
      m_RepeatHeight                  = m_settings.RepeatHeight;
      m_LineHeight                    = m_settings.LineHeight;
      m_QLinkRewinderSyncOffset       = m_settings.QLinkRewinderSyncOffset;
      m_AlarmSignalDuration_ms        = m_settings.AlarmSignalDuration_ms;
      m_UseBrakingCurve               = m_settings.UseBrakingCurve;
      m_SlowDownDistance_mm           = m_settings.SlowDownDistance_mm;
      m_MaxSpeed_mpmin                = m_settings.MaxSpeed_mpmin;
      m_QLinkDefectOffsetRepeats      = m_settings.QLinkDefectOffsetRepeats;
      m_DecelTime_s                   = m_settings.DecelTime_s;
      m_StartSlowDownDistance_mm      = m_settings.StartSlowDownDistance_mm;
      m_SlowDownSpeed_mpmin           = m_settings.SlowDownSpeed_mpmin;
      m_ClearSlowDownOnRisingFinalStop= m_settings.ClearSlowDownOnRisingFinalStop;
    }

    private void OnScanModeSettingsChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case null:
        case "":
        case nameof(m_ScanModeSettings.PlacementOffset_mm):
        case nameof(m_ScanModeSettings.CameraStripeHeight_lines):
          UpdateScanMode();
          break;
      }
    }

    internal void UpdateScanMode() {
      m_PlacementOffset_mm = m_ScanModeSettings.PlacementOffset_mm;
      m_CameraStripeHeight_lines = m_ScanModeSettings.CameraStripeHeight_lines;
    }

    /// <summary>
    /// Zeroes both recorded positions, because they were measured against the count that was just
    /// reset.
    /// </summary>
    private void OnRepeatCounterReset(int oldCount) {
      m_LastCameraPauseRepeat = m_LastMachineStopRepeat = 0;
    }

    private void OnCameraPause(object sender, CameraStripeEventArgs obj) {
      m_LastCameraPauseRepeat = SignalLineToRepeat(obj.Info.SignalLine);
    }

    private void OnMachineStopped(object sender, CameraStripeEventArgs obj) {
      m_LastMachineStopRepeat = SignalLineToRepeat(obj.Info.SignalLine);
    }

    /// <summary>
    /// Divides by the lines per repeat that the inspection service reports.
    /// </summary>
    public double LinesToRepeats(long lines) {
      return lines / m_inspectionInfo.RepeatLines;
    }

    /// <summary>
    /// Divides by the placement settings' current RepeatHeight in mm. This is double division, so a
    /// zero height gives infinity or NaN rather than an exception.
    /// </summary>
    public double MMToRepeats(double distance) {
      return distance / m_settings.RepeatHeight;
    }

    public double SignalLineToRepeat(long signalLine) {
      if (signalLine < m_cameraInfo.MaxSignalLine) {
        return m_cameraInfo.MaxCameraRepeat - LinesToRepeats(m_cameraInfo.MaxSignalLine - signalLine);
      }

      // Otherwise the position is measured from the signal line of the last inspected reference
      // image.
      var currentRepeat = m_RepeatCounterReadService.RepeatIndex;
      var referenceImage = m_inspectionInfo.LastInspectedRepeat;
      return LinesToRepeats(signalLine - m_cameraInfo.QuerySignalLine(referenceImage.CameraLine))
             + (currentRepeat > 0 ? referenceImage.RepeatIndex : 0);
    }

    private static Logger log = LogManager.GetCurrentClassLogger();

    private ILaneService                       m_LaneService;
    private int                                m_ImagesPerLane;
    /// <summary>
    /// Added to both the camera-to-defect and camera-to-target distances.
    /// </summary>
    private int                                m_PlacementOffset_mm;
    private int                                m_CameraStripeHeight_lines;
    private IScanModeInspectionSetting         m_ScanModeSettings;
    private int                                m_CameraToDefect;
    private int                                m_CameraToTarget;
    private int                                m_HoldBeforeStop_mm;
    private int                                m_SignalDurationLines;
    private double                             m_LineHeight;
    private double                             m_QLinkRewinderSyncOffset;
    private int                                m_AlarmSignalDuration_ms;
    private bool                               m_UseBrakingCurve;
    private int                                m_SlowDownDistance_mm;
    private int                                m_MaxSpeed_mpmin;
    private double                             m_QLinkDefectOffsetRepeats;
    private int                                m_DecelTime_s;
    private int                                m_StartSlowDownDistance_mm;
    private double                             m_SlowDownSpeed_mpmin;
    private double                             m_RepeatHeight;
    /// <summary>
    /// Repeat of the last machine stop and of the last camera pause. They are set by the camera
    /// events and zeroed on a roll-counter reset.
    /// </summary>
    private double                             m_LastMachineStopRepeat;
    private double                             m_LastCameraPauseRepeat;
    private TubeContracts.Configuration.IBrakingCurveSettings m_BrakingCurveSettings;
    private IInspectionSettings m_InspectionSettings;
    private IQLinkRewinderSettings      m_QLinkRewinderSettings;
    private TubeContracts.Configuration.IPlacementSettings    m_settings;
    private ICameraInfoService          m_cameraInfo;
    private IInspectionService          m_inspectionInfo;
    private IRollSettings               m_rollSettings;
    private IRollCounterReadService     m_RepeatCounterReadService;
    private bool                        m_ClearSlowDownOnRisingFinalStop;

    #endregion
  }

  #endregion Settings Adapter
}
