namespace TubeContracts.IO
{
    /// <summary>
    /// No is 0, so a default value means no serialization is in progress.
    /// </summary>
    public enum SerializationState
    {
        /// <summary>
        /// No settings file is serialized or deserialized at the moment.
        /// </summary>
        No,

        /// <summary>
        /// The system settings file is serialized or deserialized at the moment.
        /// </summary>
        System,

        /// <summary>
        /// The job settings file is serialized or deserialized at the moment.
        /// </summary>
        Job,

        /// <summary>
        /// The order settings file is serialized or deserialized at the moment.
        /// </summary>
        Order,

        /// <summary>
        /// The roll settings file is serialized or deserialized at the moment.
        /// </summary>
        Roll
    }
}
