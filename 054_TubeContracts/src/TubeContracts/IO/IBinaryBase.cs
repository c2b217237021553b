namespace TubeContracts.IO
{
    /// <summary>
    /// Exposes that the object may be serialized to the standard binary format.
    /// </summary>
    public interface IBinaryBase
    {
        /// <summary>
        /// Gets or sets the version. Increase by overloaded functions to create custom version numbers.
        /// This makes the consistency check between client and server easier when exchanging versions.
        /// </summary>
        short Version { get; set; }

        /// <summary>
        /// Gets a value indicating whether the eventual object size is fixed. This can bee a static array or the count of its elements is fixed.
        /// </summary>
        bool IsFixedSize { get; }

        /// <summary>
        /// Provides a measure of the estimated size of an object. Not fully supported and not very accurate.
        /// </summary>
        int StorageSize { get; }
    }
}
