using System;

namespace TubeContracts.IO
{
    /// <summary>
    /// Exposes a standardized or simplified access to file system resources.
    /// </summary>
    public interface IStorage
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="IStorage"/> points to an existing folder.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets additional <see cref="EventArgs"/> for the current storage instance.
        /// </summary>
        IStorageEventArgs Info { get; }

        /// <summary>
        /// Overloads with a file name store to that file in the storage directory.
        /// </summary>
        void Save(string fileName, object toStore);
        /// <summary>
        /// ctorArgs are passed to the constructor when a new instance is created.
        /// </summary>
        T Load<T>(string fileName, params object[] ctorArgs) where T : class;
        /// <summary>
        /// Without a file name, the storage picks the file to use.
        /// </summary>
        void Save(object toStore);
        /// <summary>
        /// The non-generic form of Load, for types only known at run time.
        /// </summary>
        object Load(Type t, params object[] ctorArgs);
    }
}
