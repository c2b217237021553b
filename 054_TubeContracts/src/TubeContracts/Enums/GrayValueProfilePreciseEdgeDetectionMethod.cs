namespace TubeContracts.Enums
{
    /// <summary>
    /// Specifies the method used for precise edge detection in the gray value profile.
    /// </summary>
    public enum GrayValueProfilePreciseEdgeDetectionMethod
    {
        /// <summary>
        /// Detect edges using center of mass method.
        /// </summary>
        Centroid,

        /// <summary>
        /// Detect edges using locating the extremum of the first gradient of the gray value profile.
        /// </summary>
        InflectionPoint,
    }
}
