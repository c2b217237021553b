namespace TubeContracts.Enums
{
    /// <summary>
    /// Evaluation modes for scripted gray value profile. Defines how profile pixels are evaluated and reduced to a single numeric value.
    /// </summary>
    public enum GrayValueProfileEvaluationMode
    {
        /// <summary>
        /// Uses only the central profile element.
        /// </summary>
        CenterOnly,

        /// <summary>
        /// Combines the central element with the average of its immediate neighbors.
        /// </summary>
        CenterWithAverageOfNeighbors,

        /// <summary>
        /// Combines the central element with the median of its immediate neighbors.
        /// </summary>
        CenterWithMedianOfNeighbors,

        /// <summary>
        /// Evaluate the average of gray value profile pixels,
        /// that are hit by valid markings or whitespace.
        /// </summary>
        AverageOfAll,
    }
}
