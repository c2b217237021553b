/*
 * Base storage event arguments holding a directory and a storage type. Setting the directory
 * creates it on disk.
 */
using System.IO;
using TubeContracts;
using TubeContracts.IO;

namespace TubeSystem.Objects.Storage {
    public class StorageEventArgs : IStorageEventArgs {

        private string m_directory = null;
        public StorageEventArgs(string path, StoreIn storageType) {
            Directory = path;
            StorageType = storageType;
        }

        public string Directory {
            // Falls back to the assembly path whenever the stored directory does not exist at read
            // time.
            get => System.IO.Directory.Exists(m_directory) ? m_directory : AuxiliaryFunctions.IO.Directories.PathAssembly;
            private set {
                m_directory = value;
                System.IO.Directory.CreateDirectory(value);
            }
        }

        public StoreIn StorageType { get; private set; }
    }
}
