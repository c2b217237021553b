using System;

namespace TubeContracts.Pattern
{
    /// <summary>
    /// Class to support passing typed data as an event argument to any event
    /// </summary>
    public class TypedEventArgs<T> : EventArgs
    {
        #region ctor

        /// <summary>
        /// default constructor
        /// </summary>
        public TypedEventArgs()
        { }

        /// <summary>
        /// Constructor for event that provide data
        /// </summary>
        /// <param name="data">Event info</param>
        public TypedEventArgs(T data)
        {
            // The parameterless constructor leaves Data at default(T).
            Data = data;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the event info provided with the events
        /// </summary>
        public T Data { get; }

        #endregion
    }
}
