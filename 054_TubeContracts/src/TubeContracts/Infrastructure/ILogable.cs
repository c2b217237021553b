namespace TubeContracts.Infrastructure
{
    /// <summary>
    /// Marks an item whose property changes are logged one by one by the settings logger.
    /// </summary>
    public interface ILogable
    {
    }
}
