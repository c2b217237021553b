namespace TubeContracts.Enums 
{
    /// <summary>
    /// Specifies the image processing algorithm used for distance measurement.
    /// </summary>
    public enum DistanceMonitoringProcessingMethod
    {
        /// <summary>
        /// Detects measurement indices based on their edge transitions (sharp contrast between intensity levels) in the print area.
        /// </summary>
        EdgeBased,

        /// <summary>
        /// Detects measurement indices based on registration icons 
        /// (defined in JOB Settings > Variable Image > Bottom Variable Zone / Top Variable Zone or Left Variable Zone / Right Variable Zone).
        /// </summary>
        IconBased,
    }
}
