/*
 * Runs body on every partition item in parallel, catching each item's exception so one failure
 * does not stop the rest. Failures are gathered in a list shared across worker threads and, after
 * the loop ends, rethrown together as one ParallelExecutionException; otherwise the loop result is
 * returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace AuxiliaryFunctions
{
    public static class HandledParallel
    {
        //partitioner
        public static ParallelLoopResult ForEach<TSource>(
            Partitioner<TSource> source, Action<TSource> body)
        {
            object l = new object();
            // Stays null unless some item throws; the null check before returning relies on that.
            List<Exception> internalExceptions = null;

            var loopResult = Parallel.ForEach(source, 
                [HandleProcessCorruptedStateExceptions]
                    (source) =>
                    {
                        try
                        {
                            body(source);
                        }
                        catch (Exception ex)
                        {
                            // List<T> is not thread-safe, and without the lock two threads could
                            // both create the list.
                            lock (l  /*thread lock to avoid race conditions*/)
                            {
                                if (internalExceptions == null)
                                    internalExceptions = new List<Exception>();
                                internalExceptions.Add(ex);
                            }
                        }
                    });
            if (internalExceptions != null)
            {
                throw new ParallelExecutionException("Error(s) during parallel execution", internalExceptions);
            }
            return loopResult;
        }
    }
}
