/*
 * Maps a SignalOutputStrategies value to a concrete strategy after creating the output pin from
 * usedIO, passing it with the queue and signal types. The two pharma rewinder cases call Create
 * recursively to build a final-stop and slow-down pair on their fixed pins, give the final stop
 * its slow-down partner, and wrap both in the composite strategy. An unknown value throws
 * ArgumentException.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Queue;
using TubeContracts.Hardware;
using TubeContracts.Enums;
using System;

namespace JalbeNix.Signaling.Processing
{
	internal static class SignalStrategyFactory
	{
		public static ISignalStrategy Create(ISignalQueueInternal queue, SignalTypes signalsToProcess, SignalOutputStrategies signalStrategy, IOStrategies usedIO)
		{
			var pin = IOStrategyFactory.Create(usedIO);

			switch (signalStrategy)
			{

				case SignalOutputStrategies.Alarm:
					return new AlarmSignalStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.DefectFound:
					return new DefectFoundSignalStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.ForcedLengthDefectFound:
					return new DefectFoundForceSignalStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.DefectFoundReverse:
					return new DefectFoundReverseSignalStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.FinalStop:
					// A final stop also consumes RewindedPharma signals in addition to the
					// requested types.
					return new FinalStopSignalStrategy(signalsToProcess | SignalTypes.RewindedPharma, queue, pin);
				case SignalOutputStrategies.SlowDown:
					return new SlowDownSignalStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.PharmaRewinderControl: // pharma combined functionality for rewinding
					// The reverse pair listens only to DefectBackwards whatever signalsToProcess
					// holds, unlike the forward pair below, which uses the requested types.
					var finalstop = Create(queue, SignalTypes.DefectBackwards, SignalOutputStrategies.FinalStop, IOStrategies.FinalStopPin) as FinalStopSignalStrategy;
					var slowdown = Create(queue, SignalTypes.DefectBackwards, SignalOutputStrategies.SlowDown, IOStrategies.SlowDownPin);

					// The as-cast holds because the FinalStop case always returns a
					// FinalStopSignalStrategy.
					finalstop.SlowDownStrategy = slowdown;
					return new PharmaReverseStrategy(signalsToProcess, queue, pin, slowdown, finalstop);
				case SignalOutputStrategies.PharmaRewinderForwardControl:
					var finalstop2 = Create(queue, signalsToProcess, SignalOutputStrategies.FinalStop, IOStrategies.FinalStopPin) as FinalStopSignalStrategy;
					var slowdown2 = Create(queue, signalsToProcess, SignalOutputStrategies.SlowDown, IOStrategies.SlowDownPin);

					finalstop2.SlowDownStrategy = slowdown2;
					return new PharmaForwardStrategy(signalsToProcess, queue, pin, slowdown2, finalstop2);
				case SignalOutputStrategies.Calibration:
					return new BrakingCalibrationStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.Immediate:
					return new ImmediateSignalStrategy(signalsToProcess, queue, pin);
				case SignalOutputStrategies.TogglePin:
					return new ToggleStrategy(queue, pin);
				default:
					throw new ArgumentException($"Unknown signalStrategy {signalStrategy}");
			}
		}

	}
}
