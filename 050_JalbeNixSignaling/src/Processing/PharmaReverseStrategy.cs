using NLog;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Signals;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System;
using JalbeNix.Signaling.Processing.Pharma;
using JalbeNix.Signaling.Processing.Pharma.Reverse;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;

namespace JalbeNix.Signaling.Processing
{
	/// <summary>
	/// This class is a big state machine that deals with stopping the rewinder when moving
	/// backwards. FinalStop pin must start off High  ( True ), and pull it LOW  ( False )  when
	/// the motor should be stopped.
	/// SlowDown pin must start off Low ( False ), and pull HIGH  ( True )  when the
	/// motor should be slowed down.
	/// ReversePin must start off Low ( False ), and pull HIGH ( True )  when the
	/// motor should move backwards.
	/// 
	/// As a self correcting mechanism, this state machine not only processes inspection
	/// signals, but also data from the specialized device which tells the state
	/// machine the speed at which the motor is actually running.
	/// </summary>
	internal class PharmaReverseStrategy : BaseSignalStrategy, IDisposable, IPharmaStrategy
	{
		/// <summary>
		/// The reverse machine waits for the first defect, waits for a good repeat, slows down,
		/// then stops backwards; StopBackwardsState leads back to the first-defect wait or to the
		/// error state.
		/// </summary>
		internal WaitForFirstDefectState m_waitForFirstDefectState;
		internal WaitForGoodRepeatState m_waitForGoodRepeatState;
		internal SlowingDownState m_slowingDownState;
		internal Pharma.ErrorState m_errorState;
		internal StopBackwardsState m_stopBackwardsState;

		private IPharmaStrategyState m_currentState;

		/// <summary>
		/// Access the current state
		/// </summary>
		public IPharmaStrategyState CurrentState
		{
			get => m_currentState;
			set
			{
				// Reassigning the same state does nothing, so the reset on an empty queue does not
				// re-enter the start state every line.
				if (value != m_currentState)
				{
					m_currentState.ExitState();
					m_currentState = value;
					m_currentState.EnterState();
				}
			}
		}

		#region members

		/// <summary>
		/// Gets or sets the stop signal, used to detect the rewinding speed
		/// </summary>
		public InspectionSignal StopSignal { get; set; }

		/// <summary>
		/// Gets the queue
		/// </summary>
		public ISignalQueueInternal Queue { get;  private set; }

		/// <summary>
		/// Gets the target distance in repeats
		/// </summary>
		public override double TargetDistanceRepeats => 0.0;

		/// <summary>
		/// Gets the processing distance in repeats
		/// </summary>
		public override double ProcessingDistanceRepeats => 0.0;

		/// <summary>
		/// Gets the slowing down pin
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
		#endregion members

		#region construction
		/// <summary>
		/// Initializes a new instance of the <see cref="PharmaReverseStrategy" /> class
		/// </summary>
		/// <param name="types"> the signal types to process </param>
		/// <param name="queue"> the queue holding inspection signals </param>
		/// <param name="pin"> the output pin to toggle </param>
		/// <param name="slowDown"> slow down strategy </param>
		/// <param name="finalStop"> final stop strategy</param>
		public PharmaReverseStrategy(SignalTypes types, ISignalQueueInternal queue, IIOStrategy pin, ISignalStrategy slowDown, ISignalStrategy finalStop)
			: base(types, queue, pin)
		{
			AssociatedFinalStop = finalStop;
			AssociatedSlowDown = slowDown;
			// m_inspectionService is a field initializer, so it is already assigned when the
			// constructor body runs.
			m_inspectionService.InspectionChanged += OnInspectionChanged;
			Queue = queue;

			m_errorState = new Pharma.ErrorState();
			m_slowingDownState = new SlowingDownState(this);
			// Construction follows dependency order: slowing down is needed by good-repeat, and
			// both are needed by first-defect.
			m_waitForGoodRepeatState = new WaitForGoodRepeatState(this, m_slowingDownState);
			m_waitForFirstDefectState = new WaitForFirstDefectState(this, m_slowingDownState, m_waitForGoodRepeatState);
			m_stopBackwardsState = new StopBackwardsState(this, m_waitForFirstDefectState, m_errorState);
			// StopBackwardsState needs first-defect, which needs slowing down, so this link closes
			// the loop after construction.
			m_slowingDownState.StopBackwardsState = m_stopBackwardsState;
			// Set directly because the CurrentState setter would call ExitState on a null state.
			m_currentState = m_waitForFirstDefectState;
		}

		private IInspectionService m_inspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;

		private void OnInspectionChanged(object sender, InspectionChangedEventArgs args)
		{
			if (!args.InspectionEnabled)
			{
				CurrentState = m_waitForFirstDefectState;
			}
		}

		#endregion construction

		#region methods

		/// <inheritdoc />
		public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
		{
			// An empty queue means every defect was handled, so the machine restarts from the
			// first-defect wait.
			if (Queue.Count == 0)
			{
				// when everything on the rewinder is done, set the states back to the start, so that they can be processed again
				CurrentState = m_waitForFirstDefectState;
			}
			CurrentState.ProcessSignals(currentPosition, signals);

			// The stop signal is reported once per consumer; repeated calls return an empty set.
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
			return CurrentState.MachineStopped(currentPosition);
		}

		/// <summary>
		/// Unsubscribes from the inspection service and disposes the states
		/// </summary>
		public void Dispose()
		{
			m_inspectionService.InspectionChanged -= OnInspectionChanged;
			// Only the good-repeat state is disposed here; the other states are not.
			m_waitForGoodRepeatState.Dispose();
		}
		#endregion methods

		#region logging
		private static Logger log = LogManager.GetCurrentClassLogger();
		public override Logger Log => log;

		#endregion logging
	}
}
