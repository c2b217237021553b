namespace TubeContracts.Enums
{
    /// <summary>
    /// Regular sends each lane signal once; the other members each send it twice with a different
    /// second output level.
    /// </summary>
    public enum DefectSignalOutputMethod
    {
        /// <summary>
        /// Each lane signal is sent once only
        /// </summary>
        Regular,

        /// <summary>
        /// Each lane signal is sent twice, the second signal has output level 4
        /// </summary>
        LaneOutput4,

        /// <summary>
        /// Each lane signal is sent twice, the second signal has output level 6
        /// </summary>
        LaneOutput6,

        /// <summary>
        /// Each lane signal is sent twice, the second signal has output level 10
        /// </summary>
        LaneOutput10
    }
}
