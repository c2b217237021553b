/*
 * Holds the settings and live state of a simulated machine that moves material forward or
 * backwards, and ramps its speed one step per call. Persisted values (file name, speeds,
 * deceleration, window location) sit beside XmlIgnore'd runtime state: direction, flash, motor and
 * defect state, current speed and IO pins. Initialize looks up the IO control service and
 * subscribes to its events. OnIOChanged then moves DefectState to Break on rising output-pin
 * edges, according to StopMode. Each UpdateSpeed call dispatches on StopMode to a small state
 * machine, which changes CurrentSpeed through CalcSpeed using Deceleration and a stripe delay
 * taken from the scan-mode inspection settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using TubeContracts.Hardware;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;

namespace TubeHardware
{
  using System.Text.RegularExpressions;

  [StoreIn(StoreIn.Job)]
  [Browsable(false)]
  public class SimulationSettings : INotifyPropertyChanged, IInitializableSettings
  {
    private bool m_flash = true;
    private MachineDirection m_direction;
    private string m_fileName = string.Empty;
    private double m_forwardSpeed = 0.2;
    private double m_deceleration;
    /// <summary>
    /// Backs BreakTime; m_MaxSpeed below backs BreakSpeed.
    /// </summary>
    private int m_DecelerationTime = 4;
    private int m_MaxSpeed = 240;
    private SimulationStopMode m_stopMode;
    private MotorState m_motorState;
    private double m_currentSpeed;
    private IOPins m_pins;
    private DefectState m_defectState;
    /// <summary>
    /// TotalDistance captured when the PharmaDefectFound rewind begins; the rewind's travelled
    /// distance is measured against it.
    /// </summary>
    private double m_rewindStartDistance;
    private double m_backwardsDistance;
    private string m_lastFileWithMetaData;
    private int m_DiscardLinesOnReverseStart;
    private Point m_Location;
    /// <summary>
    /// Looked up lazily by TotalDistance and SpeedToStripeDelay on first use, then cached.
    /// </summary>
    private IScanModeInspectionSetting m_ScanModeInspectionSettings;
    private IIOControlService m_IOControl;
    private bool m_TriggerDisabled;

    /// <summary>
    /// Subscription depends on the lookup, because Initialized is simply m_IOControl != null. Each
    /// successful call attaches both handlers again.
    /// </summary>
    public void Initialize()
    {
      m_IOControl = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
      if(Initialized)
      {
        m_IOControl.IOChanged += OnIOChanged;
        m_IOControl.TriggerDisabledChanged += OnTriggerDisabledChanged;
      }
    }

    private void OnTriggerDisabledChanged(bool disabled)
    {
      TriggerDisabled = disabled;
    }

    /// <summary>
    /// While FlashOffAtReverse holds, direction and Flash mirror each other. Setting Backwards sets
    /// Flash false, which sets Backwards again; the value-equality check ends that recursion after
    /// one round.
    /// </summary>
    [XmlIgnore]
    public MachineDirection MachineDirection
    {
      get => m_direction;
      set
      {
        if(value != m_direction)
        {
          m_direction = value;
          NotifyPropertyChange();
          if(FlashOffAtReverse)
          {
            Flash = value == MachineDirection.Forward;
          }
        }
      }
    }

    public bool Flash
    {
      get => m_flash;
      set
      {
        if(value != m_flash)
        {
          m_flash = value;
          NotifyPropertyChange();
          if(FlashOffAtReverse)
          {
            MachineDirection = value ? MachineDirection.Forward : MachineDirection.Backwards;
          }
        }
      }
    }

    /// <summary>
    /// True in the three stop modes where reversing must turn the flash off.
    /// </summary>
    public bool FlashOffAtReverse => StopMode == SimulationStopMode.PharmaDefectFound
                                     || StopMode == SimulationStopMode.PharmaRewinderControl
                                     || StopMode == SimulationStopMode.RewindReverse;

    /// <summary>
    /// m_stopMode is assigned before the resets, so FlashOffAtReverse already reflects the new mode
    /// while MachineDirection and Flash are reset. The StopMode notification fires last, after
    /// those of the reset properties.
    /// </summary>
    [XmlIgnore]
    public SimulationStopMode StopMode
    {
      get => m_stopMode;
      set
      {
        if(value != m_stopMode)
        {
          m_stopMode = value;
          MotorState = MotorState.Running;
          DefectState = DefectState.Running;
          MachineDirection = MachineDirection.Forward;
          CurrentSpeed = 0;
          Flash = true;
          NotifyPropertyChange();
        }
      }
    }

    public int DiscardLinesOnReverseStart
    {
      get => m_DiscardLinesOnReverseStart;
      set
      {
        if(value != m_DiscardLinesOnReverseStart)
        {
          m_DiscardLinesOnReverseStart = value;
          NotifyPropertyChange();
        }
      }
    }

    [XmlIgnore]
    public DefectState DefectState
    {
      get => m_defectState;
      set
      {
        if(value != m_defectState)
        {
          m_defectState = value;
          NotifyPropertyChange();
        }
      }
    }

    [XmlIgnore]
    public MotorState MotorState
    {
      get => m_motorState;
      set
      {
        if(value != m_motorState)
        {
          m_motorState = value;
          NotifyPropertyChange();
        }
      }
    }

    [XmlIgnore]
    public ulong TotalLinesRead { get; set; }

    /// <summary>
    /// Metres read so far. Lines are divided into whole stripes with ulong integer division, then
    /// scaled by the stripe height in mm. Example: 1050 lines, 100-line stripes and 2 mm gives 10
    /// stripes, 20 mm, 0.02 m; the partial stripe is dropped. When the settings lookup fails the
    /// result is 0; otherwise it recurses once with the cached value.
    /// </summary>
    [XmlIgnore]
    public double TotalDistance
    {
      get
      {
        if(m_ScanModeInspectionSettings != null)
        {
          return TotalLinesRead / (ulong)m_ScanModeInspectionSettings.CameraStripeHeight_lines * m_ScanModeInspectionSettings.CameraPhysicalStripeHeight_mm / 1000.0;
        }
        m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
        return m_ScanModeInspectionSettings != null ? TotalDistance : 0;
      }
    }

    /// <summary>
    /// A fifth of ForwardSpeed; at 0.2 this is 0.04.
    /// </summary>
    public double SlowDownSpeed => 0.2 * ForwardSpeed;

    public double ForwardSpeed
    {
      get => m_forwardSpeed;
      set
      {
        if(value != m_forwardSpeed)
        {
          m_forwardSpeed = value;
          NotifyPropertyChange();
        }
      }
    }

    public double BackwardsSpeed => ForwardSpeed;

    /// <summary>
    /// Seconds per stripe at the current speed, or 0 when stopped; CalcSpeed uses it as the time
    /// step.
    /// </summary>
    public double CurrentDelayS => CurrentSpeed != 0 ? SpeedToStripeDelay(CurrentSpeed) : 0;

    /// <summary>
    /// Raises no PropertyChanged, unlike most other setters.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public double CurrentSpeed
    {
      get => m_currentSpeed;
      set
      {
        if(value != m_currentSpeed)
        {
          m_currentSpeed = value;
        }
      }
    }

    [XmlIgnore]
    [Browsable(false)]
    public IOPins Pins
    {
      get => m_pins;
      set
      {
        if(value != m_pins)
        {
          m_pins = value;
          NotifyPropertyChange();
        }
      }
    }

    [XmlIgnore]
    public bool TriggerDisabled
    {
      get { return m_TriggerDisabled; }
      set
      {
        if(value != m_TriggerDisabled)
        {
          m_TriggerDisabled = value;
          NotifyPropertyChange();
        }
      }
    }

    public double BackwardsDistance
    {
      get => m_backwardsDistance;
      set
      {
        if(value != m_backwardsDistance)
        {
          m_backwardsDistance = value;
          NotifyPropertyChange();
        }
      }
    }

    public double Deceleration
    {
      get => m_deceleration;
      set
      {
        if(value != m_deceleration)
        {
          m_deceleration = value;
          NotifyPropertyChange();
        }
      }
    }

    public int BreakTime
    {
      get => m_DecelerationTime;
      set
      {
        if(value != m_DecelerationTime)
        {
          m_DecelerationTime = value;
          NotifyPropertyChange();
        }
      }
    }

    public int BreakSpeed
    {
      get => m_MaxSpeed;
      set
      {
        if(value != m_MaxSpeed)
        {
          m_MaxSpeed = value;
          NotifyPropertyChange();
        }
      }
    }

    public string FileName
    {
      get => m_fileName;
      set
      {
        if(value != m_fileName)
        {
          m_fileName = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Matches a name ending in a space, one digit and an extension. The digit is replaced by
    /// camHandle - 1, and the new name is used only if that file exists. Example: "scan 0.raw" with
    /// camHandle 2 gives "scan 1.raw".
    /// </summary>
    private static readonly Regex s_FilmNamePattern = new Regex(@"^(.* )(\d)(\.\S+?)$");
    public string GetFileName(int camHandle)
    {
      if(s_FilmNamePattern.IsMatch(FileName))
      {
        string newName = s_FilmNamePattern.Replace(FileName, @"${1}" + (camHandle - 1) + @"${3}");
        if(System.IO.File.Exists(newName))
        {
          return newName;
        }
      }

      return FileName;
    }

    /// <summary>
    /// A point that lies on no screen is replaced by the primary screen's top-left corner, so the
    /// window can't be restored off-screen. The change notification fires even when the stored
    /// point differs from the one given.
    /// </summary>
    public Point Location
    {
      get => m_Location;
      set
      {
        if(value != m_Location)
        {
          if(!Screen.AllScreens.Any(s => s.Bounds.Contains(value)))
          {
            Screen primary = Screen.PrimaryScreen;
            if(primary != null)
            {
              m_Location = primary.Bounds.Location;
            }
            else
            {
              m_Location = value;
            }
          }
          else
          {
            m_Location = value;
          }

          NotifyPropertyChange();
        }
      }
    }

    public string LastFileWithMetaData
    {
      get => m_lastFileWithMetaData;
      set
      {
        if(value != m_lastFileWithMetaData)
        {
          m_lastFileWithMetaData = value;
          NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// True when no metadata file is recorded or when the current FileName is a different file.
    /// </summary>
    public bool MetaDataNotApplied => string.IsNullOrEmpty(m_lastFileWithMetaData) || m_fileName != m_lastFileWithMetaData;

    public bool Initialized => m_IOControl != null;
    public IEnumerable<SettingsType> Types
    {
      get
      {
        return new[]
               {
                 SettingsType.Simulation,
               };
      }
    }

    /// <summary>
    /// The empty delegate lets NotifyPropertyChange invoke the event without a null check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    /// <summary>
    /// One speed step. RewindReverse uses the Ignore logic, but CalcSpeed ramps it instead of
    /// jumping. Modes with no case here leave CurrentSpeed unchanged.
    /// </summary>
    public void UpdateSpeed()
    {
      switch(StopMode)
      {
        case SimulationStopMode.Ignore:
        case SimulationStopMode.RewindReverse:
          UpdateSpeedIgnore();
          break;
        case SimulationStopMode.Rewinder:
          UpdateSpeedRewinder();
          break;
        case SimulationStopMode.PharmaDefectFound:
          UpdateSpeedPharmaDefectFound();
          break;
        case SimulationStopMode.PharmaRewinderControl:
          UpdateSpeedRewinderControl();
          break;
      }
    }

    /// <summary>
    /// Out1_DefectFound selects the direction: set means backwards, clear means forward. When the
    /// direction disagrees with the pin, the machine first brakes to 0, then reverses and starts
    /// from standstill. Break becomes Stop at 0. Stop halts the motor and re-arms DefectState to
    /// Running, so the motor must be set to Running again before it moves.
    /// </summary>
    public void UpdateSpeedRewinderControl()
    {
      if(MotorState != MotorState.Running)
      {
        CurrentSpeed = 0;
        return;
      }

      switch(DefectState)
      {
        case DefectState.Stop:
          MotorState = MotorState.Stopped;
          DefectState = DefectState.Running;
          MachineDirection = m_pins.HasFlag(IOPins.Out1_DefectFound) ? MachineDirection.Backwards : MachineDirection.Forward;
          Flash = MachineDirection == MachineDirection.Forward;
          break;
        case DefectState.Break:
          StopMachine();
          if(m_currentSpeed == 0)
          {
            DefectState = DefectState.Stop;
          }

          break;
        case DefectState.Running:
          double targetSpeed = MachineDirection == MachineDirection.Forward ? ForwardSpeed : BackwardsSpeed;
          if(m_pins.HasFlag(IOPins.Out3_SlowDown))
          {
            targetSpeed = SlowDownSpeed;
          }

          if(m_pins.HasFlag(IOPins.Out1_DefectFound) && MachineDirection == MachineDirection.Forward
             || !m_pins.HasFlag(IOPins.Out1_DefectFound) && MachineDirection == MachineDirection.Backwards)
          {
            StopMachine();
            if(m_currentSpeed == 0)
            {
              MachineDirection = m_pins.HasFlag(IOPins.Out1_DefectFound) ? MachineDirection.Backwards : MachineDirection.Forward;
              Flash = MachineDirection == MachineDirection.Forward;
              RunMachine(targetSpeed);
            }
          }
          else
          {
            RunMachine(targetSpeed);
          }

          break;
      }
    }

    /// <summary>
    /// Same Break, Stop and Running sequence as the rewinder-control mode, but the direction is
    /// never changed here.
    /// </summary>
    public void UpdateSpeedRewinder()
    {
      if(MotorState != MotorState.Running)
      {
        CurrentSpeed = 0;
        return;
      }

      switch(DefectState)
      {
        case DefectState.Stop:
          MotorState = MotorState.Stopped;
          DefectState = DefectState.Running;
          break;
        case DefectState.Break:
          StopMachine();
          if(m_currentSpeed == 0)
          {
            DefectState = DefectState.Stop;
          }

          break;
        case DefectState.Running:
          double targetSpeed = MachineDirection == MachineDirection.Forward ? ForwardSpeed : BackwardsSpeed;
          if(m_pins.HasFlag(IOPins.Out3_SlowDown))
          {
            targetSpeed = SlowDownSpeed;
          }

          RunMachine(targetSpeed);
          break;
      }
    }

    /// <summary>
    /// In Ignore mode CalcSpeed returns ForwardSpeed immediately, so there is no ramp.
    /// </summary>
    public void UpdateSpeedIgnore()
    {
      if(MotorState != MotorState.Running)
      {
        CurrentSpeed = 0;
        return;
      }

      RunMachine(ForwardSpeed);
    }

    /// <summary>
    /// Sequence: Break brakes to 0, records the start distance and enters Rewind. Rewind runs
    /// backwards until it reaches BackwardsSpeed (when BackwardsDistance is 0), or else until half
    /// of BackwardsDistance has been travelled. RewindBreak brakes, restores forward direction and
    /// flash, and goes to Stop. Stop halts the motor and re-arms Running.
    /// </summary>
    public void UpdateSpeedPharmaDefectFound()
    {
      if(MotorState != MotorState.Running)
      {
        CurrentSpeed = 0;
        return;
      }

      switch(DefectState)
      {
        case DefectState.Break:
          StopMachine();
          if(m_currentSpeed == 0)
          {
            DefectState = DefectState.Rewind;
            m_rewindStartDistance = TotalDistance;
          }

          break;
        case DefectState.Rewind:
          MachineDirection = MachineDirection.Backwards;
          Flash = false;
          RunMachine(BackwardsSpeed);
          if(m_currentSpeed >= BackwardsSpeed && BackwardsDistance == 0 || BackwardsDistance != 0 && TotalDistance - m_rewindStartDistance >= 0.5 * BackwardsDistance)
          {
            DefectState = DefectState.RewindBreak;
          }

          break;
        case DefectState.RewindBreak:
          StopMachine();
          if(m_currentSpeed == 0)
          {
            MachineDirection = MachineDirection.Forward;
            DefectState = DefectState.Stop;
            Flash = true;
          }

          break;
        case DefectState.Stop:
          MotorState = MotorState.Stopped;
          DefectState = DefectState.Running;
          break;
        case DefectState.Running:
          RunMachine(ForwardSpeed);
          break;
      }
    }

    private void RunMachine(double targetSpeed)
    {
      double speed = CalcSpeed(targetSpeed);
      CurrentSpeed = speed;
    }

    /// <summary>
    /// Ramps toward 0 and snaps anything below 0.03 to exactly 0. The state machines test
    /// m_currentSpeed == 0 before advancing.
    /// </summary>
    private void StopMachine()
    {
      if(m_currentSpeed > 0)
      {
        double speed = CalcSpeed(0);
        if(speed < 0.03)
        {
          speed = 0;
        }

        CurrentSpeed = speed;
      }
      else
      {
        CurrentSpeed = 0;
      }
    }

    /// <summary>
    /// Returns 0 at once for a stop request when stopped or when the delay exceeds 1 s. From
    /// standstill a fixed 0.1 s step is used. Otherwise the speed moves by Deceleration * delay
    /// toward the target, without clamping at it. Example: speed 0, target 0.2, Deceleration 1
    /// gives 0.1. A negative result is replaced by the target.
    /// </summary>
    private double CalcSpeed(double targetSpeed)
    {
      double delayS = CurrentDelayS;
      if(targetSpeed == 0 && (delayS == 0 || delayS > 1))
      {
        return 0;
      }

      if(targetSpeed > 0 && delayS == 0)
      {
        delayS = 0.1;
      }

      if(m_stopMode == SimulationStopMode.Ignore)
      {
        return targetSpeed;
      }

      double newSpeed = m_currentSpeed > targetSpeed ? m_currentSpeed - Deceleration * delayS : m_currentSpeed + Deceleration * delayS;
      if(newSpeed < 0)
      {
        newSpeed = targetSpeed;
      }

      return newSpeed;
    }

    /// <summary>
    /// Seconds for one stripe to pass: stripe height in metres divided by speed, capped at 0.9.
    /// Example: 2 mm at 0.2 m/s gives 0.01 s. Without inspection settings the delay is 0.2.
    /// </summary>
    private double SpeedToStripeDelay(double speedMpS)
    {
      if(m_ScanModeInspectionSettings != null)
      {
        double delay = m_ScanModeInspectionSettings.CameraPhysicalStripeHeight_mm / 1000.0 / speedMpS;
        return Math.Min(0.9, delay);
      }

      m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
      return m_ScanModeInspectionSettings != null ? SpeedToStripeDelay(speedMpS) : 0.2;
    }

    /// <summary>
    /// m_pins still holds the previous pins here, so each test is a rising edge from old to new;
    /// Pins is updated only afterwards. Only edges seen while DefectState is Running start a Break.
    /// Rewinder reacts to either Out4_FinalStop or Out1_DefectFound.
    /// </summary>
    private void OnIOChanged(IOPins obj)
    {
      if(m_pins != obj)
      {
        switch(StopMode)
        {
          case SimulationStopMode.PharmaRewinderControl:
            if(!m_pins.HasFlag(IOPins.Out4_FinalStop) && obj.HasFlag(IOPins.Out4_FinalStop) && DefectState == DefectState.Running)
            {
              DefectState = DefectState.Break;
            }

            break;
          case SimulationStopMode.PharmaDefectFound:
            if(!m_pins.HasFlag(IOPins.Out1_DefectFound) && obj.HasFlag(IOPins.Out1_DefectFound) && DefectState == DefectState.Running)
            {
              DefectState = DefectState.Break;
            }

            break;
          case SimulationStopMode.Rewinder:
            if(!m_pins.HasFlag(IOPins.Out4_FinalStop) && obj.HasFlag(IOPins.Out4_FinalStop) && DefectState == DefectState.Running)
            {
              DefectState = DefectState.Break;
            }

            if(!m_pins.HasFlag(IOPins.Out1_DefectFound) && obj.HasFlag(IOPins.Out1_DefectFound) && DefectState == DefectState.Running)
            {
              DefectState = DefectState.Break;
            }

            break;
        }

        Pins = obj;
      }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter notifies its own name.
    /// </summary>
    private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
