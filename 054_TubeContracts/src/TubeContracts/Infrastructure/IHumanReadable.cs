namespace TubeContracts.Infrastructure
{
    /// <summary>
    /// Exposes a method for dumping current information into a string
    /// </summary>
    public interface IHumanReadable
    {
        /// <summary>
        /// For logs and display; the format is up to each implementation.
        /// </summary>
        string ToHumanReadableText();
    }
}
