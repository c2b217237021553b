namespace TubeContracts.Enums
{
    /// <summary>
    /// Specifies the orientation for measurement tasks, indicating whether measurements are taken vertically or horizontally.
    /// </summary>
    public enum MeasurementOrientation
    {
        /// <summary>
        /// Vertical is 0 and therefore the default.
        /// </summary>
        Vertical,
        Horizontal,
    }
}
