/*
 * Runs a braking calibration against a single latched stop signal. ProcessSignals latches the
 * first incoming signal and raises the slow-down pin. It then tracks the lowest camera speed until
 * no new low has been seen for more than 1000 calls. Next it tracks the highest speed the same
 * way, and then raises the final-stop pin. Signals at other stop positions are consumed while one
 * is latched. MachineStopped releases both pins, consumes the latched signal, clears it for the
 * next run and logs both recorded speeds.
 */
namespace JalbeNix.Signaling.Processing
{
    using System.Collections.Generic;

    using Signals;
    using TubeContracts.Enums;
    using TubeContracts.Infrastructure;
    using JalbeNix.ServiceRegistry;
    using JalbeNix.Signaling.IO;
    using JalbeNix.Signaling.Interface;
    using JalbeNix.Signaling.Queue;
    using NLog;
    using TubeContracts.Hardware;

    /// <summary>Strategy to find out slow down speed and record braking curve - currently not in use</summary>
    [System.ComponentModel.Description("Strategy to find out slow down speed and record braking curve - currently not in use")]
    internal class BrakingCalibrationStrategy : BaseSignalStrategy
    {
        /// <summary>Logging</summary>
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Calibration phases, which only move forward inside ProcessSignals; latching a new stop
        /// signal restarts at WaitForSlowDownSpeed.
        /// </summary>
        private enum State
        {
            WaitForSlowDownSpeed,
            WaitForMaxSpeed,
            FinalStop
        }
       /// <summary>The Signal that is signaling currently</summary>
        public InspectionSignal StopSignal { get; set; }
        /// <summary>
        /// Both pins come from the factory when the object is created and are separate from the pin
        /// handed to the base constructor.
        /// </summary>
        internal IIOStrategy SlowDownPin { get; private set; } = IOStrategyFactory.Create(IOStrategies.SlowDownPin);
        internal IIOStrategy FinalStopPin { get; private set; } = IOStrategyFactory.Create(IOStrategies.FinalStopPin);
        private ICameraInfoService m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;

        /// <summary>
        /// Extremes of the rounded camera speed, seeded at latch time with MaxValue and MinValue so
        /// the first reading always replaces them.
        /// </summary>
        private double m_SlowDownSpeed, m_MaxSpeed;
        /// <summary>
        /// Consecutive calls without a new extreme; set back to 0 whenever the tracked extreme
        /// improves.
        /// </summary>
        private int m_SpeedCounter;
        private State m_State;

        public BrakingCalibrationStrategy(SignalTypes types, ISignalQueueInternal queue, IIOStrategy pin)
            : base(types, queue, pin)
        {
        }

        public override double TargetDistanceRepeats { get { return 0; } }
        public override double ProcessingDistanceRepeats { get { return 0; } }

        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            // Empty unless a signal is latched in this call, so the latched signal is reported as
            // started exactly once.
            var result = new InspectionSignal[0];
            // A later signal never replaces the latched one; only MachineStopped clears StopSignal
            // and allows a new run.
            if (signals.Length > 0 && StopSignal == null)
            {
                StopSignal = signals[0];
                m_SlowDownSpeed = double.MaxValue;
                m_MaxSpeed = double.MinValue;
                m_State = State.WaitForSlowDownSpeed;
                result = new[] { StopSignal };
            }

            if (StopSignal != null)
            {
                foreach (var signal in signals)
                {
                    // Signals sharing the latched stop position are left alone; every other signal
                    // is consumed so it cannot start its own run.
                    if (signal.StopPosition != StopSignal.StopPosition)
                    {
                        SetConsumed(signal);
                    }
                }
                // Rounding to two decimals means changes below 0.01 do not count as a new extreme
                // and do not reset the counter.
                var speed = System.Math.Round(m_CameraInfoService.CurrentSpeed, 2);
                if (m_State == State.WaitForSlowDownSpeed)
                {
                    SlowDownPin.Set(0, StopSignal);
                    // Example: readings 5.00, 4.80, 4.80, and so on keep 4.80 as the low; on the
                    // 1001st call without a lower reading the counter exceeds 1000 and the phase
                    // switches.
                    if (m_SlowDownSpeed > speed)
                    {
                        m_SlowDownSpeed = speed;
                        m_SpeedCounter = 0;
                    }
                    else
                    {
                        m_SpeedCounter++;
                        if (m_SpeedCounter > 1000)
                        {
                            m_State = State.WaitForMaxSpeed;
                        }
                    }
                }
                else
                {
                    // Runs on every call after the slow-down phase, so the slow-down pin is
                    // released from the next call on.
                    SlowDownPin.Reset();
                }

                // Checked in the same call as the phase change, so max tracking starts at once;
                // the counter of 1001 is reset because any speed beats MinValue.
                if (m_State == State.WaitForMaxSpeed)
                {
                    if (m_MaxSpeed < speed)
                    {
                        m_MaxSpeed = speed;
                        m_SpeedCounter = 0;
                    }
                    else
                    {
                        m_SpeedCounter++;
                        if (m_SpeedCounter > 1000)
                        {
                            m_State = State.FinalStop;
                        }
                    }
                }
                // FinalStop is final until MachineStopped, and the pin is set again on each call.
                if (m_State == State.FinalStop)
                {
                    FinalStopPin.Set(0, StopSignal);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns 1 only when a latched run was ended. m_State is not reset here because it is
        /// reinitialised when the next signal is latched. The log shows both extremes multiplied by
        /// 60.
        /// </summary>
        public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            if (StopSignal != null)
            {
                FinalStopPin.Reset();
                SlowDownPin.Reset();
                SetConsumed(StopSignal);
                StopSignal = null;
                log.Info("SlowDownSpeed {0:0.0}, MaxSpeed {1:0.0}", m_SlowDownSpeed * 60, m_MaxSpeed * 60);
                return 1;
            }
            return 0;
        }

        /// <inheritdoc />
        public override Logger Log => log;
    }
}
