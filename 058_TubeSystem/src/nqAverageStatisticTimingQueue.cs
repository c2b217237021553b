/*
 * Keeps a sliding window of up to AverageCount raw tick timestamps under a lock and derives a
 * rate, entries per tick, from the window's oldest timestamp and the newest one. Gaps left by
 * missed triggers are filled with evenly spaced synthetic timestamps, so the window keeps its
 * spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TubeSystem
{
    public class nqAverageStatisticTimingQueue
    {
        Queue<UInt64> queue;
        double entriesPerTick;

        public double EntriesPerTick
        {
            get { return this.entriesPerTick; }
        }

        public readonly int AverageCount;

        private object lockObject = new object();

        public nqAverageStatisticTimingQueue(int aAverageCount)
        {
            this.AverageCount = aAverageCount;
            this.queue = new Queue<UInt64>(aAverageCount);
        }

        public void NewValue(int missedTriggers, UInt64 value)
        {
            lock (this.lockObject)
            {
                UInt64 newEntry = value;
                int queueCount = this.queue.Count;
                if (queueCount > 0)
                {
                    // When the window is full, the oldest entry is removed to make room. For
                    // example, with AverageCount 4 holding 100, 200, 300 and 400, a new value of
                    // 500 gives a timespan of 400 and a rate of 4/400 = 0.01.
                    UInt64 oldEntry = (queueCount == this.AverageCount) ? this.queue.Dequeue() : this.queue.Peek();
                    double timespan = newEntry - oldEntry;
                    this.entriesPerTick = (double)queueCount / timespan;
                }

                // Incomplete average because of missed trigger
                if (missedTriggers > 0 && this.queue.Count > missedTriggers)
                {
                    // Interpolates between the previous timestamp and the new one. For example,
                    // last 400, new 700 and two missed triggers give a delta of 100. The two
                    // oldest entries are dropped and 500 and 600 are appended before 700, which
                    // keeps the window length.
                    UInt64 lastEntry = this.queue.Last();
                    UInt64 delta = (newEntry - lastEntry) / (ulong)(missedTriggers + 1);
                    for (int i = 1; i <= missedTriggers; i++)
                    {
                        this.queue.Dequeue();

                        // Add artificial entries to queue:
                        this.queue.Enqueue(lastEntry + (delta * (ulong)i));
                    }
                }
                this.queue.Enqueue(newEntry);
            }
        }

        public void Reset()
        {
            lock (this.lockObject)
            {
                this.entriesPerTick = 0D;
                this.queue.Clear();
            }
        }
    }
}
