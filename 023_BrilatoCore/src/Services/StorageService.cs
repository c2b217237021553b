/*
 * Builds XmlStorage objects for each settings scope from the configured folders and the current
 * job name. Load and Save drive reading and writing by raising events in a fixed order: system,
 * job, order, then roll, between Before and After events. Subscribers do the actual work on the
 * storage they are handed. IsDeserializing or IsSerializing names the scope in progress and
 * returns to No even when a handler throws. Order and roll storage follow the last OrderChanged or
 * RollChanged call; until then they use the default order folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AuxiliaryFunctions.IO;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeSystem.Objects.Storage;
using TubeSystem.Workflow.NetCounters;

namespace Brilato.Core.Services
{
    /// <summary>
    /// Where the settings files lie: the system settings in the configuration folder, the job
    /// settings in the folder of the current job under the jobs folder (the default job when no
    /// job is chosen), order and roll settings in the folder of the default order. Load and Save
    /// raise the events the settings service reads and writes the settings on.
    /// </summary>
    public class StorageService : IStorageService
    {
        /// <summary>
        /// Starts on the default job, the same value an empty or null name is mapped to.
        /// </summary>
        private string m_CurrentJobName = Directories.NO_JOB_SUBDIR;

        public StorageService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.Storage;

        public bool Initialized { get; private set; }

        public void Initialize()
        {
            // CreateDirectory does nothing when the folder exists, so repeated initialisation is
            // harmless.
            Directory.CreateDirectory(Directories.PathConfig);
            Initialized = true;
        }

        /// <summary>
        /// The empty delegate initialisers let every event be raised without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event Action<IStorage> JobLoad = delegate { };
        public event Action<IStorage> JobSave = delegate { };
        public event Action<IStorage> OrderLoad = delegate { };
        public event Action<IStorage> OrderSave = delegate { };
        public event Action<IStorage> RollLoad = delegate { };
        public event Action<IStorage> RollSave = delegate { };
        public event Action<IStorage> SystemLoad = delegate { };
        public event Action<IStorage> SystemSave = delegate { };
        public event Action<IStorage, IStorage> JobNameChanged = delegate { };
        public event Action<IStorage, IStorage> BeforeLoad = delegate { };
        public event Action<IStorage, IStorage> AfterLoad = delegate { };
        public event Action<IStorage, IStorage> BeforeSave = delegate { };
        public event Action<IStorage, IStorage> AfterSave = delegate { };

        public SerializationState IsDeserializing { get; private set; }

        public SerializationState IsSerializing { get; private set; }

        /// <summary>
        /// Each read creates a new XmlStorage, so callers never share an instance; only the path
        /// and scope carry over.
        /// </summary>
        public IStorage SystemStorage => new XmlStorage(Directories.PathConfig, StoreIn.System);

        public IStorage JobStorage => new XmlStorage(CurrentJobDirectory, StoreIn.Job);

        /// <summary>
        /// Until OrderChanged is called, each read gives a fresh storage on the default order
        /// folder.
        /// </summary>
        public IStorage OrderStorage => m_OrderStorage ?? new XmlStorage(Directories.PathDefaultOrder, StoreIn.Order);

        public IStorage RollStorage => m_RollStorage ?? new XmlStorage(Directories.PathDefaultOrder, StoreIn.Roll);

        private IStorage m_OrderStorage;

        private IStorage m_RollStorage;

        /// <summary>
        /// The roll storage follows the current roll's folder; its Info carries the ticket.
        /// </summary>
        public void RollChanged(IRollTicket roll)
        {
            var info = new RollStorageEventArgs(roll);
            m_RollStorage = new XmlStorage(info.Directory, StoreIn.Roll, info);
            // Subscribers read the new roll's settings at once; a later Load reaches the same
            // storage through RollStorage.
            RollLoad(m_RollStorage);
        }

        /// <summary>
        /// The order storage follows the current order's folder; its Info carries the order.
        /// </summary>
        public void OrderChanged(IOrder order)
        {
            var info = new OrderStorageEventArgs(order.Directory, order);
            m_OrderStorage = new XmlStorage(info.Directory, StoreIn.Order, info);
            OrderLoad(m_OrderStorage);
        }

        /// <summary>
        /// True once system settings files exist in the configuration folder.
        /// </summary>
        public bool ConfigPreinitialized => Directory.Exists(Directories.PathConfig) && Directory.EnumerateFiles(Directories.PathConfig, "*.xml").Any();

        public string CurrentJobName
        {
            get { return m_CurrentJobName; }
            set
            {
                // Example: setting "" or null gives NO_JOB_SUBDIR, so choosing no job and choosing
                // the default job are the same state. Setting the current name again raises no
                // event.
                var newName = string.IsNullOrEmpty(value) ? Directories.NO_JOB_SUBDIR : value;
                if (newName != m_CurrentJobName)
                {
                    // The old storage must be taken before the name changes, because JobStorage is
                    // built from CurrentJobName.
                    var old = JobStorage;
                    m_CurrentJobName = newName;
                    JobNameChanged(old, JobStorage);
                }
            }
        }

        public bool UsingDefaultJob => CurrentJobName == Directories.NO_JOB_SUBDIR;

        /// <summary>
        /// Example: job "A" lies in PathJobs\A, while the default job uses PathNoJobInJobs.
        /// </summary>
        public string CurrentJobDirectory => UsingDefaultJob ? Directories.PathNoJobInJobs : Path.Combine(Directories.PathJobs, CurrentJobName);

        /// <summary>
        /// The default job never counts as loaded, even when its folder exists.
        /// </summary>
        public bool JobIsLoaded => !UsingDefaultJob && Directory.Exists(CurrentJobDirectory);

        public string CurrentDisplayJobName => UsingDefaultJob ? string.Empty : CurrentJobName;

        public string CurrentReportJobName => CurrentJobName;

        public IStorage GetStorage(string path, string jobName)
        {
            return new XmlStorage(Path.Combine(path, jobName), StoreIn.Job);
        }

        public void Load()
        {
            // Both storages are built once, so the Before, scope and After events all see the same
            // job folder even if a handler changes the job name.
            var system = SystemStorage;
            var job = JobStorage;
            try
            {
                BeforeLoad(system, job);
                IsDeserializing = SerializationState.System;
                SystemLoad(system);
                IsDeserializing = SerializationState.Job;
                JobLoad(job);
                IsDeserializing = SerializationState.Order;
                OrderLoad(OrderStorage);
                IsDeserializing = SerializationState.Roll;
                RollLoad(RollStorage);
                // Set to No before AfterLoad, so After handlers see loading as finished. The
                // finally block repeats this when a handler throws.
                IsDeserializing = SerializationState.No;
                AfterLoad(system, job);
            }
            finally
            {
                IsDeserializing = SerializationState.No;
            }
        }

        public void Save()
        {
            var system = SystemStorage;
            var job = JobStorage;
            try
            {
                BeforeSave(system, job);
                IsSerializing = SerializationState.System;
                SystemSave(system);
                IsSerializing = SerializationState.Job;
                JobSave(job);
                IsSerializing = SerializationState.Order;
                OrderSave(OrderStorage);
                IsSerializing = SerializationState.Roll;
                RollSave(RollStorage);
                IsSerializing = SerializationState.No;
                AfterSave(system, job);
            }
            finally
            {
                IsSerializing = SerializationState.No;
            }
        }

        /// <summary>
        /// Copies the system settings and the settings of the job into folder (the job's into
        /// folder\jobName).
        /// </summary>
        public void Backup(string folder, string jobName, string jobFolder = null)
        {
            CopyFiles(Directories.PathConfig, folder);
            // Without jobFolder the job files come from PathJobs\jobName; either way they land in
            // folder\jobName.
            CopyFiles(jobFolder ?? Path.Combine(Directories.PathJobs, jobName), Path.Combine(folder, jobName));
        }

        private static void CopyFiles(string source, string target)
        {
            if (!Directory.Exists(source))
            {
                return;
            }
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                // Existing target files are overwritten. Only the top level of the source folder
                // is copied.
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
        }
    }

    /// <summary>
    /// Settings objects as XML files in one folder, one file per type.
    /// </summary>
    public class XmlStorage : IStorage, IStorageEventArgs
    {
        /// <summary>
        /// Found once by name among the public generic methods, so Load(Type) can call the generic
        /// Load for a type known only at run time.
        /// </summary>
        private static readonly MethodInfo s_LoadMethod = typeof(XmlStorage).GetMethods().First(m => m.Name == nameof(Load) && m.IsGenericMethod);

        private readonly IStorageEventArgs m_Info;

        public XmlStorage(string directory, StoreIn storageType, IStorageEventArgs info = null)
        {
            Directory = directory;
            StorageType = storageType;
            m_Info = info;
        }

        public string Directory { get; }

        public StoreIn StorageType { get; }

        public bool IsValid => System.IO.Directory.Exists(Directory);

        /// <summary>
        /// Without info given to the constructor, the storage describes itself.
        /// </summary>
        public IStorageEventArgs Info => m_Info ?? this;

        public void Save(object toStore)
        {
            Save(SaveAsAttribute.GetFileName(toStore.GetType(), StorageType), toStore);
        }

        /// <summary>
        /// Job storage of a system setting writes only its [StoreAsUser] members, system storage
        /// all the others.
        /// </summary>
        public void Save(string fileName, object toStore)
        {
            var options = MemberSerializationOptions.DontCare;
            if (StorageType == StoreIn.System)
            {
                // System scope writes the members stored as system. Job scope writes only the user
                // members of a settings object whose store type is System. Anything else writes
                // all members.
                options = MemberSerializationOptions.MemberStoreAsSystem;
            }
            else if (StorageType == StoreIn.Job && toStore is ISettings settings && settings.GetStoreType() == StoreIn.System)
            {
                options = MemberSerializationOptions.MemberStoreAsUser;
            }
            // Creating the folder first lets a new job or order folder be written without separate
            // setup.
            System.IO.Directory.CreateDirectory(Directory);
            CustomXmlSerializer.SerializeToFile(toStore, Path.Combine(Directory, fileName), 0, toStore.GetType().Name, FileOptions.None, options);
        }

        /// <summary>
        /// Null when no file of that name exists.
        /// </summary>
        public T Load<T>(string fileName, params object[] ctorArgs) where T : class
        {
            // Callers get null for a missing file and can fall back to defaults.
            if (!File.Exists(Path.Combine(Directory, fileName)))
            {
                return null;
            }
            return CustomXmlDeserializer.DeserializeTypeFile<T>(fileName, int.MaxValue, Directory);
        }

        public object Load(Type t, params object[] ctorArgs)
        {
            // The file name comes from SaveAsAttribute for the type and this storage's scope, the
            // same name Save(object) uses, so a saved object is found again.
            return s_LoadMethod.MakeGenericMethod(t).Invoke(this, new object[] { SaveAsAttribute.GetFileName(t, StorageType), ctorArgs });
        }
    }
}
