namespace TubeContracts.IO
{
    /// <summary>
    /// StorageType says which kind of directory Directory refers to.
    /// </summary>
    public interface IStorageEventArgs
    {
        string Directory { get; }

        /// <summary>
        /// Gets the storage type corresponding to the <see cref="Directory"/>.
        /// </summary>
        StoreIn StorageType { get; }
    }
}
