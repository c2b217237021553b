/*
 * Do-nothing storage service whose storages never read or write. Every storage property and
 * GetStorage hand out a NullStorage, and load, save and backup do nothing. The job state reports
 * the default job name, no loaded job and no directory. Its events are declared for the interface
 * but never raised, so subscribers are never called.
 */
using System;
using TubeContracts.Infrastructure;
using TubeContracts.IO;

namespace JalbeNix.ServiceRegistry {
	public class NullStorageService : IStorageService {
		/// <summary>
		/// Each read builds a new NullStorage, so two reads never return the same reference.
		/// </summary>
		public IStorage RollStorage => new NullStorage();

		public IStorage SystemStorage => new NullStorage();

		public IStorage OrderStorage => new NullStorage();

		public bool Initialized => true;

		public ServiceType ServiceType => ServiceType.Storage;

		/// <summary>
		/// Always No, so code that waits for serialization to finish never blocks.
		/// </summary>
		public SerializationState IsDeserializing => SerializationState.No;

		public SerializationState IsSerializing => SerializationState.No;

		public IStorage JobStorage => new NullStorage();

		public bool JobIsLoaded => false;

		public string CurrentJobDirectory => String.Empty;

		/// <summary>
		/// The setter discards the value, so the name stays DEFAULT_JOB after any assignment.
		/// </summary>
		public string CurrentJobName {
			get => "DEFAULT_JOB";
			set { }
		}

		public string CurrentDisplayJobName => String.Empty;

		public string CurrentReportJobName => "DEFAULT_JOB";

		public bool UsingDefaultJob => true;

		public bool ConfigPreinitialized => true;

		public event Action<IStorage> JobLoad;
		public event Action<IStorage> JobSave;
		public event Action<IStorage> OrderLoad;
		public event Action<IStorage> OrderSave;
		public event Action<IStorage> RollLoad;
		public event Action<IStorage> RollSave;
		public event Action<IStorage> SystemLoad;
		public event Action<IStorage> SystemSave;
		public event Action<IStorage, IStorage> JobNameChanged;
		public event Action<IStorage, IStorage> BeforeLoad;
		public event Action<IStorage, IStorage> AfterLoad;
		public event Action<IStorage, IStorage> BeforeSave;
		public event Action<IStorage, IStorage> AfterSave;

		public void Backup(string folder, string jobName, string jobFolder = null) { /* nop */ }

		public IStorage GetStorage(string path, string jobName) => new NullStorage();

		public void Initialize() { /* nop */ }

		public void Load() { /* nop */ }

		public void Save() { /* nop */ }
	}

	/// <summary>
	/// Storage whose loads always return null and whose saves discard their input. IsValid is
	/// false, so callers can tell it holds nothing.
	/// </summary>
	public class NullStorage : IStorage {
		public bool IsValid => false;

		public IStorageEventArgs Info => new NullEventArgs();

		public T Load<T>(string fileName, params object[] ctorArgs) where T : class => null;

		public object Load(Type t, params object[] ctorArgs) => null;

		public void Save(string fileName, object toStore) { /* nop */ }

		public void Save(object toStore) { /* nop */ }

		public void Save(object toStore, JalbeNix.Serialization.MemberSerializationOptions memberOptions) { /* nop */ }
	}

	public class NullEventArgs : IStorageEventArgs {
		/// <summary>
		/// Points at the system temp folder and pairs it with SuppressSerialization as the storage
		/// type.
		/// </summary>
		public string Directory => System.IO.Path.GetTempPath();
		public StoreIn StorageType => StoreIn.SuppressSerialization;
	}
}
