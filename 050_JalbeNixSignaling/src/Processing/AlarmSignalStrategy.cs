/*
 * Drives an alarm output for a fixed time span: the timer base class consumes every reached
 * signal, sets the pin and resets it once Settings.AlarmSignalDuration has passed. Signals are
 * read at DistanceToDefectRepeats behind the camera, with no processing offset.
 */
using NLog;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;
using System;
using System.Diagnostics.CodeAnalysis;
using TubeContracts.Enums;
using AuxiliaryFunctions;

namespace JalbeNix.Signaling.Processing
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1652:Enable XML documentation output", Justification = "Reviewed.")]
    internal class AlarmSignalStrategy : BaseTimerSignalStrategy
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        protected override TimeSpan Duration
        {
            get
            {
                return this.Settings.AlarmSignalDuration;
            }
        }

        public override double ProcessingDistanceRepeats { get { return 0; } }
        
        /// <summary>
        /// With ProcessingDistanceRepeats at 0, GetSignals reads the queue at camPosition minus
        /// this value; e.g. camera at 500 with 120 repeats gives strategy position 380.
        /// </summary>
        public override double TargetDistanceRepeats { get { return this.Settings.DistanceToDefectRepeats; } }     // To be sure repeat index to line up!

        public AlarmSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin)
            : base(types, queue, pin)
        {
        }

        internal AlarmSignalStrategy(ISingleShotTimer timer, SignalTypes types, ISignalQueueInternal queue, IIOStrategy pin)
            : base(timer, types, (ISignalQueue)queue, pin)
        {
        }

        /// <summary>
        /// Returns 0 and marks nothing, so reached signals stay unconsumed for this consumer and
        /// GetSignals can return them again.
        /// </summary>
        public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            return 0;
        }

        public override Logger Log
        {
            get
            {
                return log;
            }
        }
    }
}
