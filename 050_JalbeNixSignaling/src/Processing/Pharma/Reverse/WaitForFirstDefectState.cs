/*
 * Two reverse-direction states. WaitForFirstDefectState takes the first signal of a non-empty
 * batch as the context's StopSignal. It then goes to the slowing-down state if
 * PharmaSlowDownAtFirstDefect is set and to WaitForGoodRepeatState otherwise.
 * WaitForGoodRepeatState listens to the inspection service between EnterState and ExitState. It
 * moves to its slow-down state after a repeat has been inspected with no defect.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Signals;
using System;
using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Processing.Pharma.Reverse
{
    class WaitForFirstDefectState : IPharmaStrategyState
    {
        public WaitForFirstDefectState(IPharmaStrategy context, IPharmaStrategyState slowingDownState, IPharmaStrategyState waitForGoodRepeatState)
        {
            m_Context = context;
            m_Context.StopSignal = null;
            m_SlowingDownState = slowingDownState;
            m_WaitForGoodRepeatState = waitForGoodRepeatState;
        }

        IPharmaStrategy m_Context;

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            // An existing StopSignal is not checked here, unlike the forward state, because
            // EnterState has already cleared it.
            if (signals.Length != 0)
            {
                m_Context.StopSignal = signals[0];
                if (m_PlacementSettings.PharmaSlowDownAtFirstDefect)
                {
                    m_Context.CurrentState = m_SlowingDownState;
                }
                else
                {
                    m_Context.CurrentState = m_WaitForGoodRepeatState;
                }
            }
        }

        public void Reset()
        {
        }

        public int MachineStopped(double targetPos)
        {
            return 0;
        }

        private IPharmaStrategyState m_SlowingDownState;
        private IPharmaStrategyState m_WaitForGoodRepeatState;
        private IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Placement] as IPlacementSettings;

        public void EnterState()
        {
            m_Context.StopSignal = null;
        }

        public void ExitState()
        {
            // SelectorControl is the type StopBackwardsState.Consume adds to consumed signals, so
            // leaving this state asks the queue to remove those.
            m_Context.Queue.Remove(SignalTypes.SelectorControl);
        }
    }

    class WaitForGoodRepeatState : IPharmaStrategyState, IDisposable
    {
        public WaitForGoodRepeatState(IPharmaStrategy context, IPharmaStrategyState slowDownState)
        {
            m_Context = context;
            m_SlowDownState = slowDownState;
        }

        private IPharmaStrategy m_Context;
        private IPharmaStrategyState m_SlowDownState;
        private IInspectionService m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
        private bool m_FoundGood;

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            // The event handler only sets the flag and this method acts on it, so the switch
            // happens on the first ProcessSignals call after a good repeat.
            if(m_FoundGood)
            {
                m_Context.CurrentState = m_SlowDownState;
            }
        }

        public void Reset()
        {
        }

        private void OnRepeatInspected(IRegisteredRepeat repeat, IInspectionResult inspectionResult)
        {
            if(inspectionResult.DefectType == TubeContracts.Enums.InspectionDefectType.NoDefect)
            {
                m_FoundGood = true;
            }
        }

        public void EnterState()
        {
            // Clearing the flag before subscribing stops a good repeat from an earlier visit from
            // causing an immediate switch.
            m_FoundGood = false;
            m_InspectionService.RepeatInspected += OnRepeatInspected;
        }

        public int MachineStopped(double targetPos)
        {
            return 0;
        }

        public void ExitState()
        {
            m_InspectionService.RepeatInspected -= OnRepeatInspected;
        }

        public void Dispose()
        {
            // Removing a handler that is not subscribed does nothing for C# events, so calling
            // this after ExitState is harmless.
            m_InspectionService.RepeatInspected -= OnRepeatInspected;
        }
    }
}
