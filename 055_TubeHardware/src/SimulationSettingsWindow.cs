/*
 * Keeps a shared simulation settings object and this form's controls in step, in both directions.
 * The constructor copies the settings into the controls and then subscribes to the settings'
 * PropertyChanged. Each control handler writes the user's change back into the settings.
 * OnModelChange moves settings changes back into the controls on the dispatcher captured at
 * construction. Speeds are shown in m/min but stored per second (divided by 60), and a
 * deceleration is derived from the brake speed and brake time. A user close only minimizes the
 * window, the window position is saved, and choosing an incompatible .raw file offers to restart
 * the program with that file.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.Simulation;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TubeHardware
{
    public partial class SimulationSettingsWindow : Form
    {
        /// <summary>
        /// Fetched once when the form is built; every handler below reads or writes this same
        /// instance.
        /// </summary>
        SimulationSettings m_SimSettings = ServiceExtensions.Settings[SettingsType.Simulation] as SimulationSettings;
        /// <summary>
        /// Holds the handle of the open "Machine stopped" popup, or 0 when none is open, so a
        /// manual start can close that popup.
        /// </summary>
        private MessageHandle handle;
        /// <summary>
        /// Captured on the thread that constructs the form; OnModelChange runs its control updates
        /// on it.
        /// </summary>
        private System.Windows.Threading.Dispatcher Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        public SimulationSettingsWindow(int resolution)
        {
            InitializeComponent();
            this.labelResolution.Text = resolution.ToString();
            // Assigning Text raises TextChanged, which writes the same file name back into the
            // settings.
            this.textSimulationFile.Text = m_SimSettings.FileName;
            {
                // Runs before the brake controls are loaded, so it first uses the designer
                // defaults: 20 m/min over 3 s gives 0.333/3 ≈ 0.111 m/s².
                SetDeceleration();
                this.udBreakSpeed.Value = (decimal)m_SimSettings.BreakSpeed;
                this.udBreakTime.Value = (decimal)m_SimSettings.BreakTime;
                // NumericUpDown throws if a value falls outside its range, so ForwardSpeed * 60
                // must lie between 0.1 and 500; for example, 0.5 m/s shows as 30 m/min.
                this.udSpeed.Value = (decimal)m_SimSettings.ForwardSpeed * 60;
                AdjustSpeedIncrement();
                this.udRewindDistance.Value = (decimal)m_SimSettings.BackwardsDistance;
                this.cbxFlash.Checked = m_SimSettings.Flash;
                this.cbxReverse.Checked = m_SimSettings.MachineDirection == MachineDirection.Backwards;
                // Checking one radio button clears the others in the group, and its handler stores
                // the same mode back; an unknown mode falls back to Ignore.
                switch (m_SimSettings.StopMode)
                {
                    case SimulationStopMode.Ignore:
                        this.rbIgnore.Checked = true;
                        break;
                    case SimulationStopMode.Rewinder:
                        this.rbRewinder.Checked = true;
                        break;
                    case SimulationStopMode.PharmaDefectFound:
                        this.rbPharma.Checked = true;
                        break;
                    case SimulationStopMode.PharmaRewinderControl:
                        this.rbPharmaRewindControl.Checked = true;
                        break;
                    case SimulationStopMode.RewindReverse:
                        this.rbRewindReverse.Checked = true;
                        break;
                    default:
                        this.rbIgnore.Checked = true;
                        break;
                }
            }
            // Subscribed only after the controls are filled, so the writes their handlers make
            // during construction do not come back through OnModelChange.
            m_SimSettings.PropertyChanged += OnModelChange;
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The dialog opens in the folder of the current file and preselects that file.
            openFileDialog.InitialDirectory = Path.GetDirectoryName(m_SimSettings.FileName);
            openFileDialog.Filter = "raw files (*.raw)|*.raw|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.FileName = m_SimSettings.FileName;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var filename = openFileDialog.FileName;
                // The film needs a restart only when its name parses into metadata that is
                // incompatible with the simulation metadata from the command line; a name that
                // cannot be parsed is accepted as it is.
                if (FileNameParser.Read(filename, out MetaData m) && !CommandLineParser.UseSimArg.SimulationMetaData.IsCompatible(m))
                {
                    var statusService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                    // The restart runs only if the user confirms with OK; on Cancel the stored
                    // file name stays unchanged.
                    statusService.PopupMessage("The selected film requires a restart. Do you want to restart?", () =>
                    {
                        // The new process gets "/usesim" and the chosen file first, followed by
                        // all of this process's original arguments.
                        List<string> copy = new List<string>();
                        copy.Add("/usesim");
                        copy.Add(filename);
                        copy.AddRange(CommandLineParser.Arguments.Instance.Args);
                        Processes.Run(Assembly.GetEntryAssembly().Location, copy.ToArray(), false);
                        var disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                        var applicationService = ServiceExtensions.Services[ServiceType.Application] as IApplicationService;
                        // Instead of running inline in the popup callback, the clearing of the
                        // file name and the application exit are queued onto the dispatcher
                        // captured inside the callback.
                        _ = Task.Run(() =>
                         {
                             disp.InvokeAsync(() =>
                             {
                                 m_SimSettings.FileName = string.Empty;
                                 applicationService.Exit(false);
                             });
                         });
                    }, null, null, MessageButtons.OkCancel, InteractionWindowStatus.Active, null, false);
                }
                else
                {
                    m_SimSettings.FileName = filename;
                }
            }
        }

        private void textSimulationFile_TextChanged(object sender, EventArgs e)
        {
            // Every edit, including each keystroke, is stored at once with no check that the file
            // exists.
            m_SimSettings.FileName = this.textSimulationFile.Text;
        }

        private void udSpeed_ValueChanged(object sender, EventArgs e)
        {
            AdjustSpeedIncrement();
            // The control shows m/min and the setting holds per-second speed: 30 m/min is stored
            // as 0.5.
            m_SimSettings.ForwardSpeed = ((double)this.udSpeed.Value) / 60.0;
        }

        /// <summary>
        /// Sets the step size from the current value: 0.5 steps by 0.1, 3 steps by 1, and 10 or
        /// more steps by 5.
        /// </summary>
        private void AdjustSpeedIncrement()
        {
            if (this.udSpeed.Value < 10 && this.udSpeed.Value >= 1)
            {
                this.udSpeed.Increment = 1;
            }
            else if (this.udSpeed.Value < 1)
            {
                this.udSpeed.Increment = (decimal)0.1;
            }
            else
            {
                this.udSpeed.Increment = 5;
            }
        }

        private void SimulationSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close of a visible window is turned into a minimize; other close
            // reasons, such as an application shutdown, go through.
            if (Visible && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
            }
        }

        private void cbxFlash_CheckedChanged(object sender, EventArgs e)
        {
            m_SimSettings.Flash = cbxFlash.Checked;
        }
        private void cbxReverse_CheckedChanged(object sender, EventArgs e)
        {
            if (cbxReverse.Checked)
            {
                m_SimSettings.MachineDirection = MachineDirection.Backwards;
            }
            else
            {
                m_SimSettings.MachineDirection = MachineDirection.Forward;
            }
        }

        private void OnModelChange(object sender, PropertyChangedEventArgs e)
        {
            // Once the form is disposed, the next change notification detaches this handler, and
            // nothing further is applied to the controls.
            if (IsDisposed)
            {
                m_SimSettings.PropertyChanged -= OnModelChange;
            }
            else
            {
                // Task.Run keeps the thread that raised the event from waiting; Dispatcher.Invoke
                // then runs the update on the UI dispatcher and waits for it at most 500 ms.
                Task.Run(() =>
                    {
                        Dispatcher.Invoke((Action)(() =>
                        {

                            // Setting a control here raises its own changed handler, which writes
                            // the same value back into the settings.
                            switch (e.PropertyName)
                            {
                                case nameof(m_SimSettings.Flash):
                                    {
                                        cbxFlash.Checked = m_SimSettings.Flash;
                                        break;
                                    }

                                case nameof(m_SimSettings.MachineDirection):
                                    {
                                        cbxReverse.Checked = m_SimSettings.MachineDirection == MachineDirection.Backwards;
                                        break;
                                    }
                                case nameof(m_SimSettings.MotorState):
                                    {
                                        btnStartStop.Text = m_SimSettings.MotorState == MotorState.Stopped ? "Start" : "Stop";
                                        var statusService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                                        if (!(statusService is null))
                                        {
                                            // The restart prompt appears only on a stop while the
                                            // stop mode is Rewinder, PharmaDefectFound or
                                            // PharmaRewinderControl; Ignore and RewindReverse stop
                                            // silently.
                                            if (m_SimSettings.StopMode != SimulationStopMode.Ignore
                                            && m_SimSettings.StopMode != SimulationStopMode.RewindReverse
                                            && m_SimSettings.MotorState == MotorState.Stopped)
                                            {
                                                // StartMotor runs only if the user presses OK; the
                                                // handle is kept so that a Start button press can
                                                // close this popup.
                                                handle = statusService.PopupMessage("Machine stopped. Start again?", StartMotor
                                                                    , null, null, MessageButtons.OkCancel, InteractionWindowStatus.Passive, null, false);
                                            }
                                        }
                                        break;
                                    }
                                case nameof(m_SimSettings.ForwardSpeed):
                                    {
                                        // Converts per-second speed to m/min; the result must lie
                                        // within the control's 0.1 to 500 range.
                                        this.udSpeed.Value = (decimal)(m_SimSettings.ForwardSpeed * 60.0);
                                        break;
                                    }
                                case nameof(m_SimSettings.Pins):
                                    {
                                        // Each box mirrors one output flag, so several boxes can
                                        // be checked at once.
                                        cbInspectionActive.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out2_InspectionActive);
                                        cbDefectIO.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out1_DefectFound);
                                        cbSlowDown.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out3_SlowDown);
                                        cbFinalStop.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out4_FinalStop);
                                        // The signal boxes use the 0-based signal numbers:
                                        // Out5 feeds "Signal 4", up to Out10 feeding "Signal 9".
                                        cbSignal4.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out5);
                                        cbSignal5.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out6);
                                        cbSignal6.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out7);
                                        cbSignal7.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out8);
                                        cbSignal8.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out9);
                                        cbSignal9.Checked = m_SimSettings.Pins.HasFlag(IOPins.Out10);
                                        break;
                                    }
                                case nameof(m_SimSettings.FileName):
                                    {
                                        this.textSimulationFile.Text = m_SimSettings.FileName;
                                        break;
                                    }
                            }
                        }), TimeSpan.FromMilliseconds(500));
                    });
            }
        }

        /// <summary>
        /// Callback for the popup's OK button; clearing the handle marks that no popup is open any
        /// more.
        /// </summary>
        private void StartMotor()
        {
            m_SimSettings.MotorState = MotorState.Running;
            handle = 0;
        }

        private void btnStartStop_Click(object sender, EventArgs e)
        {
            // The button toggles the motor. A manual start also closes any pending "Machine
            // stopped" popup, so it cannot later restart the motor a second time.
            if (m_SimSettings.MotorState == MotorState.Stopped)
            {
                m_SimSettings.MotorState = MotorState.Running;
                var statusService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                if (!(statusService is null) && handle != 0)
                {
                    statusService.CloseMessage(handle);
                    handle = 0;
                }
            }
            else
            {
                m_SimSettings.MotorState = MotorState.Stopped;
            }
        }

        private void rbRewinder_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the button being cleared, so only the newly checked
            // button writes its mode.
            if (rbRewinder.Checked)
            {
                m_SimSettings.StopMode = SimulationStopMode.Rewinder;
            }
        }

        private void rbPharmaRewindControl_CheckedChanged(object sender, EventArgs e)
        {
            if (rbPharmaRewindControl.Checked)
            {
                m_SimSettings.StopMode = SimulationStopMode.PharmaRewinderControl;
            }
        }

        private void rbPharma_CheckedChanged(object sender, EventArgs e)
        {
            if (rbPharma.Checked)
            {
                m_SimSettings.StopMode = SimulationStopMode.PharmaDefectFound;
            }
        }

        private void rbIgnore_CheckedChanged(object sender, EventArgs e)
        {
            if (rbIgnore.Checked)
            {
                m_SimSettings.StopMode = SimulationStopMode.Ignore;
            }
        }

        private void rbRewindReverse_CheckedChanged(object sender, EventArgs e)
        {
            if (rbRewindReverse.Checked)
            {
                m_SimSettings.StopMode = SimulationStopMode.RewindReverse;
            }
        }

        private void udRewindDistance_ValueChanged(object sender, EventArgs e)
        {
            // Stored in metres; the control limits it to the range 0 to 50.
            m_SimSettings.BackwardsDistance = (double)this.udRewindDistance.Value;
        }

        private void udBreakTime_ValueChanged(object sender, EventArgs e)
        {
            // SetDeceleration reads both controls rather than the settings, so calling it before
            // BreakTime is stored still gives the new value.
            SetDeceleration();
            m_SimSettings.BreakTime = (int)this.udBreakTime.Value;
        }

        private void udBreakSpeed_ValueChanged(object sender, EventArgs e)
        {
            SetDeceleration();
            m_SimSettings.BreakSpeed = (int)this.udBreakSpeed.Value;
        }

        private void SetDeceleration()
        {
            // Converts m/min to per-second speed: for example, 60 m/min over 2 s gives 1.0 / 2 =
            // 0.5 per second squared. The time control's minimum of 1 keeps the divisor non-zero.
            var speed = (double)this.udBreakSpeed.Value / 60.0;
            var time = (double)this.udBreakTime.Value;
            m_SimSettings.Deceleration = speed / time;
        }

        private void SimulationSettingsWindow_Load(object sender, EventArgs e)
        {
            // The saved position is restored before LocationChanged is hooked, so the restore
            // itself is not saved again.
            Location = m_SimSettings.Location;
            LocationChanged += SimulationSettingsWindow_LocationChanged;
        }
        private void SimulationSettingsWindow_LocationChanged(object sender, EventArgs e)
        {
            // Positions taken while minimized or maximized are not saved, so only a normal window
            // position is kept.
            if (WindowState == FormWindowState.Normal)
            {
                m_SimSettings.Location = Location;
            }
        }
    }
}
