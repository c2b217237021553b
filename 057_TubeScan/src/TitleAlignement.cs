namespace TubeScan {
    /// <summary>
    /// Where a title is placed; Auto is the default value because it is first.
    /// </summary>
    public enum TitleAlignement {
        /// <summary>
        /// Automatic selection of the best fitting alignement at each interval.
        /// </summary>
        Auto,
        /// <summary>
        /// Title is always an the left.
        /// </summary>
        Left,
        /// <summary>
        /// Title is always at the top.
        /// </summary>
        Top,
        /// <summary>
        /// Title is hidden.
        /// </summary>
        Hidden
    }
}
