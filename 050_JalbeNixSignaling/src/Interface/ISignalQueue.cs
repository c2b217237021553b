/*
 * Defines the signal queue contract: adding signals, removing them by type or all at once,
 * fetching them per repeat, and creating scheduled or immediate signals. The extensions build
 * skipping on GetSignals(repeat, 1). Skip flags each returned signal, and CanSkip only checks
 * whether any exist.
 */
using System.Linq;
using TubeContracts;
using TubeContracts.Enums;
using JalbeNix.Signaling.Signals;
using JalbeNix.Signaling.Queue;

namespace JalbeNix.Signaling.Interface
{
    public interface ISignalQueue
    {
        int Count { get; }

        void Add(ISignal signal);
        void Remove(TubeContracts.Enums.SignalTypes types);
        void RemoveAll();

        ISignal[] GetSignals(int repeat, int count = 1);

        ISignal CreateSignal(int repeat, int image, TubeContracts.Enums.SignalTypes types);
        ISignal CreateImmediateSignal(TubeContracts.Enums.SignalTypes types);
    }

    public static class ISignalQueueExtensions
    {
        public static bool Skip(this ISignalQueue me, int repeat, bool skip)
        {
            // Stays false when GetSignals yields nothing, so a caller can tell an empty repeat
            // from one whose signals were flagged.
            bool ret = false;
            foreach (ISignal signal in me.GetSignals(repeat, 1))
            {
                signal.Skipped = skip;
                ret = true;
            }
            return ret;
        }
        public static bool CanSkip(this ISignalQueue me, int repeat)
        {
            return me.GetSignals(repeat, 1).Any();
        }
    }

}
