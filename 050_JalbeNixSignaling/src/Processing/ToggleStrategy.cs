/*
 * Produces a square wave on its pin from the number of ProcessSignals calls, not from signal
 * content. The pin stays driven for DefectControlToggleCounter calls, then stays reset for as
 * many. The strategy never returns signals, reports zero target and processing distances, and
 * resets the pin when the machine stops.
 */
using NLog;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Processing;
using JalbeNix.Signaling.Signals;
using System;
using System.Collections.Generic;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.Signaling.Processing
{
    class ToggleStrategy : BaseSignalStrategy
    {
        public ToggleStrategy(ISignalQueue queue, IIOStrategy pin)
            : base(SignalTypes.UserAndInspectionRequestToggle, queue, pin)
        {
            IIOControlSettings ioSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            m_MaxCounter = ioSettings.DefectControlToggleCounter;
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
        public override double TargetDistanceRepeats
        {
            get { return 0; }
        }

        public override double ProcessingDistanceRepeats
        {
            get { return 0; }
        }

        public override Logger Log
        {
            get { return log; }
        }

        private int m_ToggleCounter;
        private int m_MaxCounter;
        private bool m_High = true;

        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            // Example with a counter of 3: calls 1 to 3 drive the pin and calls 4 to 6 reset it. A
            // counter of 1 or less flips the pin on every call.
            if (m_High)
            {
                // A null signal is passed, so the pin given to this strategy must not read signal
                // members such as LaneMask.
                Pin.Set(0.0, null);
            }
            else
            {
                Pin.Reset();
            }
            m_ToggleCounter++;
            if (m_ToggleCounter >= m_MaxCounter)
            {
                m_High = !m_High;
                m_ToggleCounter = 0;
            }
            return Array.Empty<InspectionSignal>();
        }

        public override void Reset(bool force)
        {
        }

        public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            Pin.Reset();
            return 0;
        }
    }
}
