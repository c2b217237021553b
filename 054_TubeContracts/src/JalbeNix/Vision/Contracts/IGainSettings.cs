namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Gain values kept as integers. Their units are defined by the driver.
    /// </summary>
    public interface IGainSettings
    {
        /// <summary>
        /// Gets or sets the master gain.
        /// </summary>
        /// <value>The master gain.</value>
        int MasterGain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [boost enabled].
        /// </summary>
        /// <value><c>true</c> if [boost enabled]; otherwise, <c>false</c>.</value>
        bool BoostEnabled { get; set; }

        /// <summary>
        /// Gets or sets the red.
        /// </summary>
        /// <value>The red.</value>
        int RedGain { get; set; }

        /// <summary>
        /// Gets or sets the green.
        /// </summary>
        /// <value>The green.</value>
        int GreenGain { get; set; }

        /// <summary>
        /// Gets or sets the blue.
        /// </summary>
        /// <value>The blue.</value>
        int BlueGain { get; set; }
    }
}
