/*
 * Orders inspection signals by ascending StopPosition, breaking ties by ID, and sorts null signals
 * after every non-null signal.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JalbeNix.Signaling.Signals;

namespace JalbeNix.Signaling.Queue {
  internal class SignalComparer : IComparer<InspectionSignal> {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int Compare(InspectionSignal x, InspectionSignal y) {
      if (y == null || (x != null && x.StopPosition < y.StopPosition)) return -1;
      if (x == null || x.StopPosition > y.StopPosition) return 1;
      return x.ID - y.ID;
    }
  }
}
