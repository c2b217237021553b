using NLog;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System;
using System.Linq;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace JalbeNix.Signaling.Processing
{
	/// <summary>
	/// This asks the machine to slow down before reaching the final position.
	/// It does not actually stop the machine, just continuously asks it to slow
	/// down.
	/// </summary>
	internal class SlowDownSignalStrategy : BaseSignalStrategy
	{
		private double m_CurrentProcessingDistance;

		/// <summary>
		/// Gets the distance in repeats required to actuate a sensor, e.g. the hot stamp
		/// </summary>
		public override double TargetDistanceRepeats => Settings.DistanceToTargetRepeats - Settings.StripeHeightRepeats;

		/// <summary>
		/// Gets the distance in repeats required to process a signal
		/// </summary>
		public override double ProcessingDistanceRepeats
		{
			get
			{
				double processing = SlowDownDistanceRepeats;
				// The larger of the live slow-down distance and the one latched at processing time
				// wins, so the distance never shrinks while signals are active.
				return processing > m_CurrentProcessingDistance ? processing : m_CurrentProcessingDistance;
			}
		}

		private ICameraInfoService m_CamInfo = ServiceRegistry.ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;

		#region construction
		/// <summary>
		/// Initializes a new instance of the <see cref="SlowDownSignalStrategy" /> class
		/// </summary>
		/// <param name="types"> the signal types the strategy processes </param>
		/// <param name="queue"> the queue to use </param>
		/// <param name="pin"> the out pin </param>
		public SlowDownSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin)
			: base(types, queue, pin)
		{
		}
		#endregion construction

		#region methods

		/// <inheritdoc />
		public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
		{
			if (signals.Length > 0)
			{
				List<InspectionSignal> newSignals = new List<InspectionSignal>(signals.Length);
				// Latching the distance here keeps the window from shrinking while signals remain;
				// it drops to zero only once no signals are left.
				m_CurrentProcessingDistance = ProcessingDistanceRepeats;

				// there may be multiple signals before anything is processed (in case of closely spaced signals).
				// Make sure we use the longest processing distance, not the first one in the list
				InspectionSignal firstSignal = signals[0];
				// The pin is set from the first signal only; every signal is still marked as
				// started below.
				Pin.Set(0, firstSignal);

				foreach (var signal in signals)
				{
					if (!signal.HasStarted(ConsumerID))
					{
						signal.SetStarted(ConsumerID);
						newSignals.Add(signal);
					}
				}
				return newSignals;
			}
			else
			{
				m_CurrentProcessingDistance = 0.0;
				// The pin drops only when no signal lies within the processing distance.
				Pin.Reset();
				return Array.Empty<InspectionSignal>();
			}
		}

		/// <inheritdoc />
		public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
		{
			// Slowing down consumes no signals at a machine stop.
			return 0;
		}

		/// <summary>
		/// Gets the distance in repeats at which slowing down starts
		/// </summary>
		private double SlowDownDistanceRepeats
		{
			get
			{
				var accelDelay = Settings.StartSlowDownDistanceRepeats;
				if (accelDelay > 0)
				{
					// The distance in camera lines since the last machine stop, used to tell
					// whether the machine has only just started.
					long lastStripeDistance = m_CamInfo.LastCameraStripe.StartCameraLine - m_CamInfo.LastMachineStop.StartCameraLine;
					// Example: 500 lines at 0.001 repeats per line is 0.5 repeats, under one
					// repeat since the stop, so the start distance applies.
					if (lastStripeDistance > 0 && lastStripeDistance * Settings.LineHeightRepeats < 1.0)
					{
						// sometimes accelDelay is so large that an inspection signal may have not reached the slowdown position AND
						// the final stop position prior to the camera missing stripes. When this happens
						// accelDelay needs to meet some rule/standard.
						return Math.Max(Settings.SlowDownDistanceRepeats, accelDelay);
					}
				}
				return Settings.SlowDownDistanceRepeats;
			}
		}
		#endregion methods

		#region logging
		private static Logger log = LogManager.GetCurrentClassLogger();
		public override Logger Log => log;
		#endregion logging
	}
}
