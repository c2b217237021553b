namespace TubeContracts.Infrastructure
{
    /// <summary>
    /// Encapsulates the minimum contract for services.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Gets the type of the service for an easier identification in the context of the application.
        /// </summary>
        ServiceType ServiceType { get; }
    }
}
