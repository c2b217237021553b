/*
 * Estimates how many values arrive per unit of the values' own scale, such as ticks, over a
 * sliding window of at most AverageCount recent values. NewValue divides the count of held values
 * by the distance from the oldest held value to the new one, then enqueues the new value. A shared
 * lock guards the queue and the rate, and Reset clears both. Subclasses only supply the
 * subtraction for long or ulong.
 */
using System;
using System.Collections.Generic;

namespace TubeSystem
{
    public abstract class nqAverageStatisticTimingQueue<T>
    {
        private Queue<T> queue;

        private double entriesPerTick;

        public double EntriesPerTick { get { return entriesPerTick; } }

        public readonly int AverageCount;

        protected abstract double getDifference(T val1, T val2);

        private object lockObject = new object();

        public nqAverageStatisticTimingQueue(int aAverageCount)
        {
            this.AverageCount = aAverageCount;
            this.queue = new Queue<T>(aAverageCount);
        }


        public void NewValue(T value)
        {
            lock (this.lockObject)
            {
                T valNew = value;

                int itemCount = this.queue.Count;

                if (itemCount > 0)
                {
                    // With AverageCount 3 and values 0, 10, 20, the call for 20 holds two values
                    // and peeks 0, giving 2/20 = 0.1. A later 30 drops 0 from the full queue,
                    // giving 3/30 = 0.1.
                    T valOld = (itemCount == this.AverageCount) ?
                        this.queue.Dequeue() : // queue is full, remove first value out
                        this.queue.Peek(); // queue is not full, keep first value in queue

                    double diff = getDifference(valNew, valOld);

                    this.entriesPerTick = (double)itemCount / diff;

                }

                this.queue.Enqueue(valNew);
            }
        }

        public void Reset()
        {
            lock (this.lockObject)
            {
                this.entriesPerTick = 0;
                this.queue.Clear();
            }
        }

    } //class


    public class nqAverageStatisticLongTimingQueue : nqAverageStatisticTimingQueue<long>
    {
        public nqAverageStatisticLongTimingQueue(int aAverageCount) : base(aAverageCount) { }

        protected override double getDifference(long val1, long val2)
        {
            return val1 - val2;
        }

    }//class


    public class nqAverageStatisticULongTimingQueue : nqAverageStatisticTimingQueue<UInt64>
    {
        public nqAverageStatisticULongTimingQueue(int aAverageCount) : base(aAverageCount) { }

        protected override double getDifference(ulong val1, ulong val2)
        {
            return val1 - val2;
        }

    }//class

}//ns
