using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace JalbeNix.Signaling.Signals
{
    /// <summary>
    /// Signal type used when the brake must explicitly be engaged (e.g. for inspection of the motor braking feature)
    /// </summary>
    internal class CalibrationSignal : InspectionSignal
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CalibrationSignal"/> class.
        /// </summary>
        /// <param name="signalLine">The signal line.</param>
        public CalibrationSignal(long signalLine) : base(signalLine)
        {
        }

        /// <summary>
        /// Sets the consumer process/thread to started
        /// </summary>
        public override void SetStarted(uint mask)
        {
            // Base bookkeeping runs first so the consumer is marked started even if the braking
            // curve settings are absent; the null-conditional skips Start() in that case.
            base.SetStarted(mask);
            (ServiceExtensions.Settings[SettingsType.BrakingCurve] as IBrakingCurveSettings)?.Start();
        }
    }
}
