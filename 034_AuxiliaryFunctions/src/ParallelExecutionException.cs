/*
 * Bundles several exceptions into one, keeping the full list and exposing the first as the inner
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuxiliaryFunctions
{
    public class ParallelExecutionException : Exception
    {
        /// <summary>
        /// The list must be non-empty, since First() throws on an empty one.
        /// </summary>
        public ParallelExecutionException(string message, List<Exception> exceptions)
            : base(message, exceptions.First())
        {
            InnerExceptions = exceptions;
        }

        public List<Exception> InnerExceptions { get; private set; }
    }
}
