namespace TubeContracts.Enums
{
    /// <summary>
    /// Specifies the type of filter applied during gray value profile smoothing.
    /// </summary>
    public enum GrayValueProfileFilterType
    {
        /// <summary>
        /// No filtering applied.
        /// </summary>
        None,

        /// <summary>
        /// Gaussian smoothing filter.
        /// </summary>
        Gauss,

        /// <summary>
        /// Average (box) smoothing filter.
        /// </summary>
        Average,
    }
}
