namespace TubeContracts.IO
{
    /// <summary>
    /// Encapsulates the different available storage types.
    /// </summary>
    [System.Flags]
    public enum StoreIn
    {
        /// <summary>
        /// Not specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// The roll directory.
        /// </summary>
        Roll = 1,

        /// <summary>
        /// The order directory.
        /// </summary>
        Order = 2,

        /// <summary>
        /// The job directory.
        /// </summary>
        Job = 4,

        /// <summary>
        /// The application directory.
        /// </summary>
        System = 8,

        /// <summary>
        /// Comes with the program and is not kept in a storage directory.
        /// </summary>
        Program = 16,

        /// <summary>
        /// A storage that writes nothing (NullStorage).
        /// </summary>
        SuppressSerialization = 32
    }
}
