using NLog;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using JalbeNix.Signaling.Processing.Pharma.Forward;
using JalbeNix.Signaling.Processing.Pharma;

namespace JalbeNix.Signaling.Processing
{
	/// <summary>
	/// This class is a big state machine that deals with stopping the rewinder.
	/// FinalStop pin must start off High  ( True ), and pull it LOW  ( False )  when
	/// the motor should be stopped.
	/// SlowDown pin must start off Low ( False ), and pull HIGH  ( True )  when the
	/// motor should be slowed down.
	/// 
	/// As a self correcting mechanism, this state machine not only processes inspection
	/// signals, but also data from the specialized device which tells the state
	/// machine the speed at which the motor is actually running.
	/// </summary>
	internal class PharmaForwardStrategy : BaseSignalStrategy, IDisposable, IPharmaStrategy
	{
		/// <summary>
		/// The forward machine cycles through waiting for the first defect, waiting for the last
		/// defect and rewinding; the error state is shared with the rewinding and last-defect
		/// states.
		/// </summary>
		internal Pharma.Forward.WaitForFirstDefectState m_WaitForFirstDefectState;
		internal Pharma.ErrorState m_ErrorState;
		Pharma.Forward.RewindingState m_RewindingState;

		private IPharmaStrategyState m_currentState;

		/// <summary>
		/// Access the current state
		/// </summary>
		public IPharmaStrategyState CurrentState
		{
			get => m_currentState;
			set
			{
				// Reassigning the same state does nothing, so the Queue.Count == 0 reset on every
				// call does not re-run EnterState while already waiting.
				if (value != m_currentState)
				{
					// ExitState of the old state runs before EnterState of the new one, so pin
					// changes made on exit can be overridden on entry.
					m_currentState.ExitState();
					m_currentState = value;
					m_currentState.EnterState();
				}
			}
		}

		#region members

		private IPharmaStrategyState m_WaitForLastDefectState;

		/// <summary>
		/// Gets or sets the stop signal, used to detect the rewinding speed
		/// </summary>
		public InspectionSignal StopSignal { get; set; }

		/// <summary>
		/// Gets the queue
		/// </summary>
		public ISignalQueueInternal Queue { get; private set; }

		/// <summary>
		/// Gets the target distance in repeats
		/// </summary>
		public override double TargetDistanceRepeats => 0.0;

		/// <summary>
		/// Gets the processing distance in repeats
		/// </summary>
		public override double ProcessingDistanceRepeats => 0.0;

		/// <summary>
		/// Gets the slow down pin
		/// </summary>
		public IIOStrategy SlowDownPin { get; private set; } = IOStrategyFactory.Create(JalbeNix.Signaling.Interface.IOStrategies.SlowDownPin);

		/// <summary>
		/// Gets the final stop pin
		/// </summary>
		public IIOStrategy FinalStopPin { get; private set; } = IOStrategyFactory.Create(JalbeNix.Signaling.Interface.IOStrategies.FinalStopPin);

		/// <summary>
		/// Gets the reverse pin
		/// </summary>
		public IIOStrategy ReversePin { get; private set; } = IOStrategyFactory.Create(JalbeNix.Signaling.Interface.IOStrategies.ReversePin);

		/// <summary>
		/// Gets the final stop strategy
		/// </summary>
		public ISignalStrategy AssociatedFinalStop { get; }

		/// <summary>
		/// Gets the slow down strategy
		/// </summary>
		public ISignalStrategy AssociatedSlowDown { get; }

		/// <summary>
		/// The service is looked up once when the instance is created, so it must be registered
		/// before any strategy is built.
		/// </summary>
		private IInspectionService m_InspectionService = ServiceRegistry.ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
		#endregion

		#region construction
		/// <summary>
		/// Initializes a new instance of the <see cref="PharmaForwardStrategy" /> class
		/// </summary>
		/// <param name="types"> the signal types that this strategy processes </param>
		/// <param name="queue"> the queue to use </param>
		/// <param name="pin"> the pin to act on </param>
		/// <param name="slowDown"> slow down strategy </param>
		/// <param name="finalStop"> final stop strategy </param>
		public PharmaForwardStrategy(SignalTypes types, ISignalQueueInternal queue, IIOStrategy pin, ISignalStrategy slowDown, ISignalStrategy finalStop)
			: base(types, queue, pin)
		{
			AssociatedFinalStop = finalStop;
			AssociatedSlowDown = slowDown;
			// This subscription keeps the strategy alive until Dispose removes it.
			m_InspectionService.InspectionChanged += OnInspectionChanged;
			Queue = queue;

			m_ErrorState = new Pharma.ErrorState();
			m_WaitForFirstDefectState = new Pharma.Forward.WaitForFirstDefectState(this);
			// States are built in dependency order: each constructor receives the states it can
			// move to, so those must exist first.
			m_RewindingState = new Pharma.Forward.RewindingState(this, m_WaitForFirstDefectState, m_ErrorState);
			m_WaitForLastDefectState = new Pharma.Forward.WaitForLastDefectState(this, m_RewindingState, m_ErrorState);
			// we need to set this later because after instantiating the classes the WaitForFirstWaitState has no next step
			m_WaitForFirstDefectState.WaitForLastDefect = m_WaitForLastDefectState;

			// The field is set directly because the CurrentState setter would call ExitState on a
			// null current state.
			m_currentState = m_WaitForFirstDefectState;
		}

		private void OnInspectionChanged(object sender, InspectionChangedEventArgs args)
		{
			// Turning inspection off returns the machine to its start state; turning it on changes
			// nothing.
			if (!args.InspectionEnabled)
			{
				CurrentState = m_WaitForFirstDefectState;
			}
		}

		#endregion construction

		#region methods

		/// <inheritdoc />
		public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
		{
			// An empty queue means every defect on the rewinder was handled, so the machine
			// restarts from the first-defect wait.
			if (Queue.Count == 0)
			{
				// when everything on the rewinder is done, set the states back to the start, so that they can be processed again
				CurrentState = m_WaitForFirstDefectState;
			}
			CurrentState.ProcessSignals(currentPosition, signals);

			// The stop signal is returned once per consumer; later calls return nothing until a
			// new StopSignal without this consumer's start mark is set.
			if (StopSignal != null && !StopSignal.HasStarted(ConsumerID))
			{
				StopSignal.SetStarted(ConsumerID);
				return new[] { StopSignal };
			}
			return Array.Empty<InspectionSignal>();
		}

		/// <inheritdoc />
		public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
		{
			// Stop handling is left entirely to the active state, so the count of consumed signals
			// comes from it.
			return CurrentState.MachineStopped(currentPosition);
		}

		/// <summary>
		/// Unsubscribes from the inspection service
		/// </summary>
		public void Dispose()
		{
			m_InspectionService.InspectionChanged -= OnInspectionChanged;
		}
		#endregion methods

		#region logging
		private static Logger log = LogManager.GetCurrentClassLogger();
		public override Logger Log => log;

		#endregion logging
	}
}
