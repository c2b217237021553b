using System;
using System.IO;

namespace TubeStorage.Persistence
{
    /// <summary>
    /// Watches one folder for files matching a filter and reports when the folder becomes
    /// accessible or is lost.
    /// </summary>
    public interface IFileSystemWatcher
    {
        event FileSystemEventHandler Created;
        event FileSystemEventHandler Changed;
        event FileSystemEventHandler Deleted;
        event RenamedEventHandler Renamed;

        /// <summary>
        /// Raised with true when the folder becomes accessible and with false when it is lost.
        /// </summary>
        event Action<bool> StateChanged;

        bool EnableRaisingEvents { get; set; }

        string Path { get; }

        /// <summary>
        /// Compares the folder with the files already reported and raises the events for the
        /// differences; false if the folder is not accessible.
        /// </summary>
        bool ForceUpdate();
    }
}
