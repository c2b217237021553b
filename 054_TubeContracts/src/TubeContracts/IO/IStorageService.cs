using System;
using TubeContracts.Infrastructure;

namespace TubeContracts.IO
{
    /// <summary>
    /// Must be initialized before the storages are used; each load and save has a matching event.
    /// </summary>
    public interface IStorageService : IInitializableService
    {
        /// <summary>
        /// Occurs when the storage is going to load a job.
        /// </summary>
        event Action<IStorage> JobLoad;

        /// <summary>
        /// Occurs when the storage is going to save a job.
        /// </summary>
        event Action<IStorage> JobSave;

        /// <summary>
        /// Occurs when the storage is going to load an order.
        /// </summary>
        event Action<IStorage> OrderLoad;

        /// <summary>
        /// Occurs when the storage is going to save an order.
        /// </summary>
        event Action<IStorage> OrderSave;

        /// <summary>
        /// Occurs when the storage is going to load a roll.
        /// </summary>
        event Action<IStorage> RollLoad;

        /// <summary>
        /// Occurs when the storage is going to save a roll.
        /// </summary>
        event Action<IStorage> RollSave;

        /// <summary>
        /// The storage for the currently used roll.
        /// </summary>
        IStorage RollStorage { get; }

        /// <summary>
        /// Occurs when the storage is going to load the settings.
        /// </summary>
        event Action<IStorage> SystemLoad;

        /// <summary>
        /// Occurs when the storage is going to save the settings.
        /// </summary>
        event Action<IStorage> SystemSave;

        /// <summary>
        /// Occurs from a Storageservice, giving the new Jobstorage first and the previous one second.
        /// </summary>
        event Action<IStorage, IStorage> JobNameChanged;

        /// <summary>
        /// These events pass two storages, as JobNameChanged does with the new storage first.
        /// </summary>
        event Action<IStorage, IStorage> BeforeLoad;
        event Action<IStorage, IStorage> AfterLoad;
        event Action<IStorage, IStorage> BeforeSave;
        event Action<IStorage, IStorage> AfterSave;


        /// <summary>
        /// Load and Save work on all storages, with each of the load and save events raised along
        /// the way.
        /// </summary>
        void Load();
        void Save();

        /// <summary>
        /// Tells which settings file is being read or written, so handlers can tell a load from a
        /// user edit.
        /// </summary>
        SerializationState IsDeserializing { get; }
        SerializationState IsSerializing { get; }

        /// <summary>
        /// The storage for to store global system-settings (e.g. pathes).
        /// </summary>
        IStorage SystemStorage { get; }

        /// <summary>
        /// The storage for the current order job file.
        /// </summary>
        IStorage OrderStorage { get; }
        /// <summary>
        /// True when the configuration was set before Initialize.
        /// </summary>
        bool ConfigPreinitialized { get; }

        /// <summary>
        /// Returns a storage for the job in the given path without changing the current job.
        /// </summary>
        IStorage GetStorage(string path, string jobName);
        /// <summary>
        /// Copy jobs into a directory.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="jobFolder">Optionally specify a directory within the <see cref="folder"/> in which to copy the job files. Default is <see cref="jobName"/> if not specified.</param>
        void Backup(string folder, string jobName, string jobFolder = null);

        /// <summary>
        /// The storage for the current job.
        /// </summary>
        IStorage JobStorage { get; }


        /// <summary>
        /// True when JobStorage.IsValid == true.
        /// </summary>
        bool JobIsLoaded { get; }

        /// <summary>
        /// The directory that JobStorage uses.
        /// </summary>
        string CurrentJobDirectory { get; }

        /// <summary>
        /// Setting a new name changes the job and raises JobNameChanged.
        /// </summary>
        string CurrentJobName { get; set; }

        /// <summary>
        /// The display and report names can differ from CurrentJobName.
        /// </summary>
        string CurrentDisplayJobName { get; }

        string CurrentReportJobName { get; }

        /// <summary>
        /// True when no user job is loaded and the default job is used.
        /// </summary>
        bool UsingDefaultJob { get; }
    }
}
