/*
 * Reverse-direction state that stops the line at the recorded StopSignal. Each ProcessSignals call
 * keeps ReversePin driven. It drives the slow-down pin by distance when PharmaAccelerateOnReverse
 * is set and holds it otherwise. It drives FinalStopPin while the shifted position is near
 * StopSignal.StopPosition. Once the final-stop window has been passed, or MachineStopped consumes
 * something, the queued signals are consumed and tagged SelectorControl, and the state returns to
 * WaitForFirstDefect.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Processing.Pharma.Auxiliary;
using JalbeNix.Signaling.Signals;
using System.Collections.Generic;
using System.Linq;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Processing.Pharma.Reverse
{
    class StopBackwardsState : IPharmaStrategyState
    {
        public StopBackwardsState(IPharmaStrategy context, IPharmaStrategyState waitForFirstDefectState, IPharmaStrategyState errorState)
        {
            m_Context = context;
            m_WaitForFirstDefectState = waitForFirstDefectState;
            m_ErrorState = errorState;
        }

        /// <summary>
        /// These read the settings on every access, so a changed setting applies on the next call
        /// until the frozen copies below take over.
        /// </summary>
        private double TargetDistanceRepeats => m_Settings.DistanceToTargetRepeats;
        private double FinalStopProcessingDistanceRepeats => m_Settings.FinalStopDistanceRepeats;
        private double FinalStopDurationDistance => m_Settings.SignalDurationRepeats;
        private double SlowDownProcessingDistanceRepeats => m_Settings.SlowDownDistanceRepeats;

        /// <summary>
        /// NaN means not yet frozen. EnterState sets both back to NaN for each stop cycle.
        /// </summary>
        private double m_FrozenFinalStopProcessingDistanceRepeats;
        private double m_FrozenSlowDownProcessingDistanceRepeats;

        private IPharmaStrategy m_Context;
        private IPharmaStrategyState m_WaitForFirstDefectState;
        private IPharmaStrategyState m_ErrorState;
        private bool m_SlowDownDone;
        private ISignalQueueSettings m_Settings = (ServiceExtensions.Services[ServiceType.Settings] as ISettingsService)[SettingsType.SignalQueue] as ISignalQueueSettings;
        private IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Placement] as IPlacementSettings;
        private SignalOutputContext m_SignalOutput = ServiceExtensions.Services[ServiceType.SignalOutput] as SignalOutputContext;
        private NullSignal m_NullSignal = new NullSignal();
        
        public void EnterState()
        {
            m_SlowDownDone = false;
            m_FrozenFinalStopProcessingDistanceRepeats = m_FrozenSlowDownProcessingDistanceRepeats = double.NaN;
            m_Context.ReversePin.Set(0.0, m_NullSignal);
        }

        public void ExitState()
        {
            Reset();
        }

        public int MachineStopped(double targetPos)
        {
            // A positive count means the stop signal was consumed, so the cycle restarts from
            // WaitForFirstDefect. The count is returned to the caller.
            int numConsumed = Consume(targetPos);
            if (numConsumed > 0)
            {
                m_Context.CurrentState = m_WaitForFirstDefectState;
            }
            return numConsumed;
        }

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (m_Context.StopSignal != null)
            {
                m_Context.ReversePin.Set(0.0, m_NullSignal);
                if (!m_SlowDownDone)
                {
                    if (m_PlacementSettings.PharmaAccelerateOnReverse)
                    {
                        // HandleSlowDown returns true only once ProcessSignal finds the distance
                        // beyond the slow-down window. Until then the pin is handled on every
                        // call, and afterwards it is left alone until the next EnterState.
                        m_SlowDownDone = HandleSlowDown(currentPosition);
                    }
                    else
                    {
                        m_Context.SlowDownPin.Set(0.0, m_NullSignal);
                    }
                }
                if (HandleFinalStop(currentPosition))
                {
                    m_Context.CurrentState = m_WaitForFirstDefectState;
                }
            }
            else
            {
                m_Context.CurrentState = m_ErrorState;
            }
        }

        private bool HandleSlowDown(double currentPosition)
        {
            // Handle slow down
            double shiftRepeats = double.IsNaN(m_FrozenSlowDownProcessingDistanceRepeats) ? SlowDownProcessingDistanceRepeats : m_FrozenSlowDownProcessingDistanceRepeats;
            // StopPosition modifiers calculated from processing distances and settings... //
            double targetStopPosition = currentPosition - (TargetDistanceRepeats + shiftRepeats);
            // Example: position 120, TargetDistanceRepeats 10 and a shift of 5 give 105. A
            // StopPosition of 108 is inside the window (108 >= 105) and gives ProcessSignal a
            // distance of 3.
            if (m_Context.StopSignal.StopPosition >= targetStopPosition)
            {
                if (double.IsNaN(m_FrozenSlowDownProcessingDistanceRepeats))
                {
                    // The shift in force when the window is first reached is kept, so a later
                    // settings change cannot move the target during this stop.
                    m_FrozenSlowDownProcessingDistanceRepeats = shiftRepeats;
                }

                if (ProcessSignal(targetStopPosition, m_Context.StopSignal, m_FrozenSlowDownProcessingDistanceRepeats, m_Context.SlowDownPin))
                {
                    return true;
                }
            }
            return false;
        }

        private bool HandleFinalStop(double currentPosition)
        {
            // Handle final stop
            double shiftRepeats = double.IsNaN(m_FrozenFinalStopProcessingDistanceRepeats) ? FinalStopProcessingDistanceRepeats : m_FrozenFinalStopProcessingDistanceRepeats;
            double targetStopPosition = currentPosition - (TargetDistanceRepeats + shiftRepeats);
            if (m_Context.StopSignal.StopPosition >= targetStopPosition)
            {
                if (double.IsNaN(m_FrozenFinalStopProcessingDistanceRepeats))
                {
                    m_FrozenFinalStopProcessingDistanceRepeats = shiftRepeats;
                }
                
                // ProcessSignal returns true once the distance exceeds the duration plus the
                // stripe height. Consume counts only if StopPosition is strictly above
                // targetStopPosition, but this method returns true either way.
                if (ProcessSignal(targetStopPosition, m_Context.StopSignal, FinalStopDurationDistance, m_Context.FinalStopPin))
                {
                    Consume(targetStopPosition);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Callers pass their shifted target as currentPosition. With d as the absolute distance to
        /// StopPosition, the pin is reset when d is below StripeHeightRepeats or above duration
        /// plus StripeHeightRepeats, and only the latter returns true. Between those bounds the pin
        /// is Set with progress d / duration. Example: with a duration of 4 and a stripe of 1, d 3
        /// gives Set(0.75), d 0.5 resets and returns false, and d 6 resets and returns true.
        /// </summary>
        public bool ProcessSignal(double currentPosition, InspectionSignal s, double durationDistance, IIOStrategy pin)
        {
            bool result = false;
            bool reset = false;

            double processDistance = durationDistance;
            double lastSlowDownDistance = processDistance + m_Settings.StripeHeightRepeats;

            double dist = currentPosition - s.StopPosition; // Normally should be near zero
            if (dist < 0) dist = 0 - dist; // Abs is costly
            if (lastSlowDownDistance < dist)
            {
                result = true;
                reset = true;
            }

            if (m_Settings.StripeHeightRepeats > dist)
            {
                reset = true;
            }

            if (reset)
                pin.Reset();
            else
            {
                pin.Set(1 - (processDistance - dist) / processDistance, s);
            }
            return result;
        }

        private int Consume(double pos)
        {
            // Collects the ConsumerID bits of every SelectorControl strategy, so the stop signal
            // can be marked consumed for all of them at once.
            uint consumerID = 0;
            foreach (var strategy in m_SignalOutput.GetStrategies(TubeContracts.Enums.SignalTypes.SelectorControl))
            {
                consumerID |= strategy.ConsumerID;
            }

            int numConsumed = 0;
            // Nothing is consumed unless a stop signal exists and its StopPosition is strictly
            // greater than pos, and the result is then 0.
            if (m_Context.StopSignal != null && m_Context.StopSignal.StopPosition > pos)
            {
                m_Context.StopSignal.SetConsumed(m_Context.ConsumerID);
                ++numConsumed;
                m_Context.Log.Info("Consumed target reached {0} for {1} at StrategyTargetPos {2:0.0}", m_Context.StopSignal, m_Context.GetType().Name, pos);
            }
            if (numConsumed > 0)
            {
                InspectionSignal next;
                // Passing uint.MaxValue sets every consumer bit in the query. Each signal returned
                // is tagged SelectorControl and marked consumed by the context, and only signals
                // other than the stop signal add to the count.
                foreach (var s in m_Context.Queue.GetSignals(double.MaxValue, uint.MaxValue, out next))
                {
                    s.Types |= SignalTypes.SelectorControl;
                    s.SetConsumed(m_Context.ConsumerID);
                    if (m_Context.StopSignal == s)
                    {
                        s.SetConsumed(consumerID);
                    }
                    else
                    {
                        ++numConsumed;
                        m_Context.Log.Info("Consumed target reached {0} for {1} at StrategyTargetPos {2:0.0}", s, m_Context.GetType().Name, pos);

                    }
                }
            }
            return numConsumed;
        }

        public void Reset()
        {
            // ExitState calls this, so leaving the state resets all three pins.
            m_Context.SlowDownPin.Reset();
            m_Context.FinalStopPin.Reset();
            m_Context.ReversePin.Reset();
        }
    }
}
