namespace TubeContracts.Infrastructure
{
    /// <summary>
    /// Encapsulates the contract for services with an additional initialization logic.
    /// </summary>
    public interface IInitializableService : IService
    {
        /// <summary>
        /// Gets a value indicating whether the implementing instance is initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Will be called by <see cref="Infrastructure.ServiceProvider"/> to do additional initialization.
        /// </summary>
        void Initialize();
    }
}
