/*
 * Turns each acquired camera line into output-pin activity driven by the shared signal queue.
 * Initialize looks up the queue, settings, camera info, inspection and IO services in the service
 * registry and subscribes to their events. Each line is converted to a camera repeat and passed
 * through every registered strategy, which picks its due signals, starts them and sets pins.
 * Signals consumed by every registered consumer are then removed, raise SignalReached, and IO is
 * refreshed. Machine stops go through each strategy's stop handling, and camera pauses empty the
 * queue; both end by resetting every output.
 */
using NLog;
using JalbeNix.Signaling.Interface;
using System;
using JalbeNix.Signaling.Queue;
using TubeContracts.Hardware;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using System.ComponentModel;
using System.Collections.Generic;
using JalbeNix.Signaling.Signals;
using System.Linq;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.Signaling.Processing
{
	/// <summary>
	/// Processes the outputs on each line
	/// </summary>
	public class SignalOutputContext : ISignalOutput, IInitializableService
	{
		#region members
		private IIOControlService m_IOControlService;
		private ISignalQueueSettings m_settings;
		private ISignalQueueInternal m_queue;
		private ICameraInfoService m_cameraInfoService;
		private IInspectionService m_inspectionService;
		private IIOControlSettings m_IOControlSettings;
		/// <summary>
		/// Together these gate output: while inspection is off and manual outputs are on, Process
		/// does nothing, and ResetAllOutputs also skips whenever manual outputs are on.
		/// </summary>
		private bool m_InspectionEnabled = false;
		private bool m_ManualOutputsEnabled = false;

		/// <inheritdoc />
		public ServiceType ServiceType => ServiceType.SignalOutput;

		/// <inheritdoc />
		public bool Initialized => m_queue != null && m_settings != null && m_cameraInfoService != null && m_inspectionService != null && m_IOControlSettings != null && m_IOControlService != null;

		/// <inheritdoc />
		public void Initialize()
		{
			// A repeated call after a successful lookup returns here, so events are never
			// subscribed twice.
			if (Initialized)
			{
				return;
			}

			m_queue = ServiceRegistry.ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueueInternal;
			m_settings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.SignalQueue] as ISignalQueueSettings;
			m_cameraInfoService = ServiceRegistry.ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
			m_inspectionService = ServiceRegistry.ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
			m_IOControlSettings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
			m_IOControlService = ServiceRegistry.ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;


			// Subscriptions are made only when every lookup succeeded; if any service is missing
			// nothing is hooked up, and a later call retries all lookups.
			if (Initialized)
			{
				m_cameraInfoService.AcquiredLine += Process;
				m_cameraInfoService.MachineStopped += ProcessMachineStop;
				m_cameraInfoService.CameraPaused += OnCameraPaused;
				m_inspectionService.InspectionChanged += InspectionServiceChanged;
				m_IOControlSettings.PropertyChanged += OnSettingsChanged;
			}
		}

		private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to IOManuallyActivated are mirrored; other setting changes are ignored.
			if(e.PropertyName == nameof(m_IOControlSettings.IOManuallyActivated))
			{
				m_ManualOutputsEnabled = m_IOControlSettings.IOManuallyActivated;
			}
		}

		private void InspectionServiceChanged(object sender, InspectionChangedEventArgs args)
		{
			m_InspectionEnabled = args.InspectionEnabled;
		}


		private void OnCameraPaused(object sender, CameraStripeEventArgs args)
		{
			// The count is logged before RemoveAll empties the queue.
			if (m_queue.Count > 0)
			{
				log.Info("Camera paused. Discarding all {0} signals from signal queue.", m_queue.Count);
			}
			else
			{
				log.Info("Camera paused. No signals to discard.");
			}
			// Discarding first and then resetting pins means no signal started before the pause
			// can keep a pin active afterwards.
			m_queue.RemoveAll();
			ResetAllOutputs();
		}

		/// <inheritdoc />
		public event Action<ISignal> SignalReached=(ISignal e)=> { };

		/// <inheritdoc />
		public event Action<ISignal, IOStrategies> SignalStarted = (ISignal e, IOStrategies s) => { };
		#endregion members

		#region construction
		/// <summary>
		/// Initializes a new instance of the <see cref="SignalOutputContext" /> class
		/// </summary>
		public SignalOutputContext()
		{
			// Registration alone subscribes to nothing; Initialize must run before camera events
			// reach this instance.
			ServiceRegistry.ServiceExtensions.Register(this);
		}
		#endregion construction

		#region methods
		internal List<ISignalStrategy> m_strategies = new List<ISignalStrategy>();

		private object m_lock = new object();
		/// <summary>
		/// Starts true so the first processed line logs a machine start.
		/// </summary>
		private bool m_MachineStopped = true;

		/// <summary>
		/// Processes a machine stop reported by the camera
		/// </summary>
		/// <param name="sender"> the sender </param>
		/// <param name="args"> the stripe at which the machine stopped </param>
		public void ProcessMachineStop(object sender, CameraStripeEventArgs args)
		{
			// Set so the next processed line logs the restart.
			m_MachineStopped = true;

			double cameraRepeat = m_settings.SignalLineToRepeat(args.Info.SignalLine);
			log.Info("Processing MachineStop at CameraRepeat {0:0.0}", cameraRepeat);

			int signalsConsumed = 0;
			// The value stays NaN unless a final-stop strategy started a signal since the last
			// stop; e.g. a start at 120.0 and a stop at 123.5 logs 3.5 repeats, then it is cleared
			// for the next run.
			if (!double.IsNaN(m_FinalStopStartRepeat))
			{
				log.Info("Distance after final stop in repeats: {0}", cameraRepeat - m_FinalStopStartRepeat);
				m_FinalStopStartRepeat = double.NaN;
			}
			foreach (var strategy in m_strategies)
			{
				// Knowledge about strategy.TargetDistanceRepeats and m_settings.HoldBeforeStopRepeats is
				// required here because <see cref="TrackingDistanceSignalStrategy" />'s implementation of MachineStopped()
				// does not add or remove any distances, so the caller must adjust the machine stop position.
				var startedSignals = m_queue.GetStartedSignals(strategy.ConsumerID);
				// The stop position is shifted per strategy, e.g. cameraRepeat 200,
				// TargetDistanceRepeats 10 and HoldBeforeStopRepeats 2 give 200 - (10 - 2) = 192;
				// the pharma strategies report a target of 0, so they get 202.
				var adjustedPosition = cameraRepeat - (strategy.TargetDistanceRepeats - m_settings.HoldBeforeStopRepeats);
				var machineStoppedSignals = m_queue.GetSignals(adjustedPosition, strategy.ConsumerID, out _, true);

				// The summed count is only used for the log line below.
				signalsConsumed += strategy.MachineStopped(adjustedPosition, machineStoppedSignals, startedSignals);
			}

			log.Info("Finished MachineStop at CameraRepeat {0:0.0} having consumed {1} signals", cameraRepeat, signalsConsumed);
			// Pins are reset only after every strategy has handled the stop.
			ResetAllOutputs();
		}

		/// <summary>
		/// Process outputs for a <see cref="CameraStripeInfo" /> object
		/// </summary>
		/// <param name="lineInfo"> the info to process </param>
		public void Process(CameraStripeInfo lineInfo)
		{
			// Since && binds tighter than ||, this returns when the queue is not yet looked up, or
			// when manual outputs are on while inspection is off, so manually set pins are not
			// overwritten.
			if(m_queue == null
				|| !m_InspectionEnabled && m_ManualOutputsEnabled)
			{
				return;
			}

			// With no strategies, no consumer would ever take these signals, so they are dropped
			// on every line.
			if (m_strategies.Count == 0)
			{
				m_queue.RemoveAll();
				return;
			}
			// An empty queue means nothing is pending, so every strategy is reset with false and
			// IO is refreshed before this line is processed.
			if (m_queue.IsEmpty)
			{
				lock (m_lock)
				{
					foreach (var strategy in m_strategies)
					{
						strategy.Reset(false);
					}
				}
				m_IOControlService.Refresh();
			}

			double cameraRepeat = m_settings.SignalLineToRepeat(lineInfo.SignalLine);
			if (m_MachineStopped)
			{
				m_MachineStopped = false;
				log.Info("Machine started at CameraRepeat {0:0.0} at CurrentSpeed {1:0.0}", cameraRepeat, m_cameraInfoService.CurrentSpeed * 60);
			}
			lock (m_lock)
			{
				foreach (var strategy in m_strategies)
				{
					// Besides the due signals, the strategy reports its own current position and
					// the next pending signal, both used only for logging here.
					var signals = strategy.GetSignals(cameraRepeat, out double currPos, out var nextSignal);

					// machinestop is based on actual camera data, but currPos is a little ahead, which confuses the log significantly
					double longestDuration = 0;
					double machineStopRepeat;
					// Computed only for logging, where ExpectedCameraRepeat is StopPosition plus
					// this value; e.g. cameraRepeat 50 and TargetDistanceRepeats 8 give 42, so a
					// signal with StopPosition 3 logs 45.
					if (strategy is BaseDistanceSignalStrategy distanceStrategy)
					{
						longestDuration = distanceStrategy.DurationDistance;
						machineStopRepeat = cameraRepeat - distanceStrategy.ExpectedMachineStopDistance;
					}
					else
					{
						machineStopRepeat = cameraRepeat - strategy.TargetDistanceRepeats;
					}
					var newSignals = strategy.ProcessSignals(currPos, signals);
					bool signalFoundLogged = false;
					foreach (var signal in newSignals)
					{
						// Only the first final-stop start since the last machine stop is recorded;
						// later starts keep the earlier value because of the NaN check.
						if (strategy is FinalStopSignalStrategy && double.IsNaN(m_FinalStopStartRepeat))
						{
							m_FinalStopStartRepeat = cameraRepeat;
						}

						SignalStarted(signal, strategy.StrategyType);
						// The header is written once per strategy per line, and only when that
						// strategy started at least one signal.
						if (!signalFoundLogged)
						{
							strategy.Log.Info("StrategyStart: CameraRepeat {0:0.0} at CurrentSpeed {1:0.0}, StrategyPosition {2:0.0}, SignalEndPosition {3:0.0}, TargetPosition {4:0.0}, MachineStopPosition: {5:0.0}, SignalsToBeProcessed: {6}: {7}",
								cameraRepeat, m_cameraInfoService.CurrentSpeed * 60, currPos, currPos - longestDuration, cameraRepeat - strategy.TargetDistanceRepeats, machineStopRepeat, signals.Length, strategy);
							signalFoundLogged = true;
						}
						strategy.Log.Info("Started signal: {0}, ExpectedCameraRepeat {1:0.0}", signal, signal.StopPosition + machineStopRepeat);
					}

					if (signalFoundLogged)
					{
						strategy.Log.Info("Next signal in queue: {0}, ExpectedCameraRepeat {1:0.0}", nextSignal, nextSignal == null ? double.NaN : nextSignal.StopPosition + machineStopRepeat);
					}
					foreach (var signal in signals)
					{
						// Reports each signal this strategy has finished with, whether or not
						// others still need it.
						if (signal.WasConsumed(strategy.ConsumerID))
							strategy.Log.Info("CameraRepeat {0:0.0}, ExpectedCameraRepeat {1:0.0}, Finished {2}", cameraRepeat, signal.StopPosition + machineStopRepeat, signal);
					}
					if (signalFoundLogged)
					{
						strategy.Log.Info("StrategyEnd: CameraRepeat {0:0.0}, StrategyPosition {1:0.0}", cameraRepeat, currPos);
					}
				}
			}


			// Every fully consumed signal raises SignalReached and is logged.
			foreach (var signal in m_queue.RemoveConsumed())
			{
				// Only signals consumed by all registered consumers raise SignalReached and are
				// logged.
				if (signal.WasConsumed(m_queue.RegisteredConsumers))
				{
					SignalReached?.Invoke(signal);
					log.Info("All strategies finished for {0} at CameraRepeat {1:0.0}", signal, cameraRepeat);
				}
			}
			// Pushes the pin states the strategies set during this line to the hardware.
			m_IOControlService.Refresh();
		}

		/// <summary>
		/// Resets all output pins
		/// </summary>
		public void ResetAllOutputs()
		{
			// In manual mode pins are left exactly as the operator set them.
			if (m_ManualOutputsEnabled)
			{
				return;
			}
			lock (m_lock)
			{
				foreach (var strategy in m_strategies)
				{
					strategy.Reset(true);
				}
				// A failing refresh is logged and swallowed so stop and pause handling still
				// finish.
				try
				{
					m_IOControlService.Refresh(true);
				}
				catch (Exception ex)
				{
					log.Warn(ex, "Couldn't reset Pins");
				}
			}
		}

		/// <summary>
		/// Creates and registers a <see cref="ISignalStrategy" />
		/// </summary>
		/// <param name="signalsToProcess"> the types of signal to process </param>
		/// <param name="signalStrategy"> the kind of strategy to create </param>
		/// <param name="usedIO"> the io pin to use </param>
		/// <returns> the created strategy </returns>
		public ISignalStrategy RegisterStrategy(SignalTypes signalsToProcess, SignalOutputStrategies signalStrategy, IOStrategies usedIO)
		{
			// The factory may build companion strategies; the overload below adds them as well.
			var strategy = SignalStrategyFactory.Create(m_queue, signalsToProcess, signalStrategy, usedIO);
			RegisterStrategy(strategy);

			return strategy;
		}

		/// <inheritdoc />
		public void UnregisterAllStrategies()
		{
			lock (m_lock)
			{
				foreach (var strategy in m_strategies)
				{
					// Each strategy leaves the queue's consumer list, has its pins reset and is
					// disposed if it supports it, which for the pharma strategies unsubscribes
					// from inspection events.
					m_queue.UnregisterConsumer(strategy.ConsumerID);
					strategy.Reset(true);

					if (strategy is IDisposable dstrategy)
					{
						dstrategy.Dispose();
					}
				}
				// Clearing happens after the loop because the list cannot change during foreach.
				m_strategies.Clear();
				try
				{
					m_IOControlService.Refresh();
				}
				catch (Exception ec)
				{
					log.Warn(ec, "Failed to refresh IO");
				}
			}
		}

		internal void RegisterStrategy(ISignalStrategy strategy)
		{
			lock (m_lock)
			{
				// A strategy already in the list is not added again. A pharma strategy's
				// final-stop and slow-down companions are added before it, so on each line they
				// run ahead of it.
				if (!m_strategies.Contains(strategy))
				{
					if (strategy is IPharmaStrategy pharmastrategy)
					{
						m_strategies.Add(pharmastrategy.AssociatedFinalStop);
						m_strategies.Add(pharmastrategy.AssociatedSlowDown);
					}
					m_strategies.Add(strategy);
				}
			}
		}

		/// <summary>
		/// Gets the registered strategies consuming any of the given signal types
		/// </summary>
		internal ISignalStrategy[] GetStrategies(SignalTypes types)
		{
			lock (m_lock)
			{
				// Matches on shared SignalTypes flag bits and returns an array copy, so callers
				// iterate it outside the lock.
				return m_strategies.FindAll(x => (x.ConsumingSignalTypes & types) != 0).ToArray();
			}
		}
		#endregion methods

		#region logging
		private static Logger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// NaN means no final-stop start is pending.
		/// </summary>
		private double m_FinalStopStartRepeat = double.NaN;
		#endregion logging
	}
}
