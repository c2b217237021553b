namespace TubeSystem.Objects
{
    /// <summary>
    /// Fixed sizes of the roll map data.
    /// </summary>
    public static class TubeConstants
    {
        /// <summary>
        /// Number of event tracks shown next to the lanes.
        /// </summary>
        public const int MaxNoOfTracks = 4;
    }

    /// <summary>
    /// Event track numbers; each track's list uses its number as its remote update bit.
    /// </summary>
    public static class eTrack
    {
        public const int Track_0 = 0;
        public const int Track_1 = 1;
        public const int Track_2 = 2;
        public const int Track_3 = 3;
    }
}
