/*
 * Keeps a registry of settings objects keyed by settings type and loads and saves them through a
 * storage service. Each setting is wrapped in an adapter that tracks two things: whether the
 * setting initialized itself, and whether its stored values have been loaded. Initialize hooks the
 * storage service's load and save events, then initializes adapters in repeated passes until no
 * more succeed. The order in which adapters first become initialized fixes the load order; saves
 * run in reverse. Property changes on Job or System settings set modified flags, which read as
 * false while a load or save is running. When the WriteSettingsCSV switch is set, every setting's
 * properties are written to one CSV file with their default and loaded values.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using JalbeNix.Serialization.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;

namespace JalbeNix.ServiceRegistry
{
	public class SettingsService : ISettingsService, INotifyPropertyChanged, IInitializableService, IService
	{
		/// <summary>
		/// Fixes the CSV column order by index, independent of the order of the properties in
		/// Record.
		/// </summary>
		public class RecordMap : ClassMap<Record>
		{
			public RecordMap()
			{
				Map((Record m) => m.FileName, useExistingMap: true).Index(0, -1).Name("FileName");
				Map((Record m) => m.FileType, useExistingMap: true).Index(1, -1).Name("FileType");
				Map((Record m) => m.PropertyName, useExistingMap: true).Index(2, -1).Name("PropertyName");
				Map((Record m) => m.LoadedValue, useExistingMap: true).Index(3, -1).Name("LoadedValue");
				Map((Record m) => m.Description, useExistingMap: true).Index(4, -1).Name("Description");
				Map((Record m) => m.PropertyType, useExistingMap: true).Index(5, -1).Name("PropertyType");
				Map((Record m) => m.DefaultValue, useExistingMap: true).Index(6, -1).Name("DefaultValue");
			}
		}

		/// <summary>
		/// One CSV row per public property of a settings object; the writer and header flag are
		/// static, so rows for all settings go to one file.
		/// </summary>
		public class Record
		{
			private PropertyInfo m_Property;

			private static StreamWriter s_Writer;

			private static CsvWriter s_SettingsCSVWriter;

			public string Description { get; set; } = string.Empty;


			public string FileName { get; set; }

			public string FileType { get; set; }

			public string PropertyName { get; set; }

			/// <summary>
			/// Prefixes the captured value with a space; returns null when no value was captured.
			/// </summary>
			public string DefaultValue
			{
				get
				{
					if (defaultValue != null)
					{
						return " " + defaultValue.ToString();
					}
					return null;
				}
			}

			public string LoadedValue
			{
				get
				{
					if (loadedValue != null)
					{
						return " " + loadedValue.ToString();
					}
					return null;
				}
			}

			public string PropertyType { get; set; }

			private object defaultValue { get; set; }

			private object loadedValue { get; set; }

			/// <summary>
			/// Runs once per service construction; without the WriteSettingsCSV switch the writer
			/// stays null, which makes GetDefaultRecords return null and
			/// WriteRecordsWithLoadedValues do nothing.
			/// </summary>
			internal static void Init()
			{
				if (!Arguments.Instance["WriteSettingsCSV"].IsSet)
				{
					return;
				}
				// The StreamWriter opens the file for overwrite; AutoFlush writes each row out as
				// soon as it is written.
				s_Writer = new StreamWriter(Path.Combine(Directories.PathConfig, "SettingsOverview.csv"));
				s_Writer.AutoFlush = true;
				// Every field is quoted and separated by semicolons, with no trimming and no
				// injection escaping, so values appear as returned by GetValue.
				CsvConfiguration csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
				{
					SanitizeForInjection = false,
					ShouldQuote = (ShouldQuoteArgs args) => true,
					Delimiter = ";",
					TrimOptions = TrimOptions.None
				};
				s_SettingsCSVWriter = new CsvWriter(s_Writer, csvConfiguration);
				s_SettingsCSVWriter.Context.RegisterClassMap<RecordMap>();
			}

			/// <summary>
			/// Builds a template row from the class attributes and clones it once per property. It
			/// captures defaultValue at call time, so it must run before the setting is loaded;
			/// SettingsAdapter.Initialize calls it first for that reason.
			/// </summary>
			internal static List<Record> GetDefaultRecords(ISettings setting)
			{
				if (s_SettingsCSVWriter == null)
				{
					return null;
				}
				List<Record> list = new List<Record>();
				Record record = new Record();
				object[] customAttributes = setting.GetType().GetCustomAttributes(typeof(StoreInAttribute), inherit: false);
				StoreInAttribute storeInAttribute;
				// A class without a StoreIn attribute is listed as ReadOnly.
				if (customAttributes.Length != 0 && (storeInAttribute = customAttributes[0] as StoreInAttribute) != null)
				{
					record.FileType = storeInAttribute.StoreIn.ToString();
				}
				else
				{
					record.FileType = "ReadOnly";
				}
				if (setting.GetType().GetCustomAttribute<SaveAsAttribute>(inherit: false) is SaveAsAttribute saveAsAttribute)
				{
					record.FileName = saveAsAttribute.FileName;
				}
				else
				{
					// Without SaveAs the name is derived, e.g. a class named XSettings gives
					// "XSettings.xml".
					record.FileName = setting.GetType().Name + ".xml";
				}
				PropertyInfo[] properties = setting.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
				foreach (PropertyInfo propertyInfo in properties)
				{
					// Skips the Types, Initialized and indexer ("Item") properties and anything
					// marked obsolete.
					if (!(propertyInfo.Name == "Types") && !(propertyInfo.Name == "Initialized") && !(propertyInfo.Name == "Item") && propertyInfo.GetCustomAttribute<ObsoleteAttribute>() == null)
					{
						// MemberwiseClone carries the template's FileName and FileType into each
						// row.
						Record obj = (Record)record.MemberwiseClone();
						PropertyInfo property = setting.GetType().GetProperty(propertyInfo.Name);
						object[] array = propertyInfo.GetCustomAttributes(typeof(XmlIgnoreAttribute), inherit: false);
						// A property that is XmlIgnore'd or has no public setter is listed as
						// ReadOnly, even inside a stored class.
						if (array.Length != 0 || property.GetSetMethod() == null)
						{
							obj.FileType = "ReadOnly";
						}
						if (propertyInfo.GetCustomAttribute<DescriptionAttribute>() is DescriptionAttribute descriptionAttribute)
						{
							obj.Description = descriptionAttribute.Description;
						}
						obj.PropertyName = propertyInfo.Name;
						obj.PropertyType = propertyInfo.PropertyType.Name;
						obj.defaultValue = GetValue(setting, propertyInfo);
						obj.m_Property = propertyInfo;
						list.Add(obj);
					}
				}
				return list;
			}

			/// <summary>
			/// Reads each property again after loading, so a row shows both the default and the
			/// loaded value. The header and the comment line are written only before the first
			/// block in the file.
			/// </summary>
			internal static void WriteRecordsWithLoadedValues(List<Record> records, ISettings setting)
			{
				if (records == null)
				{
					return;
				}
				foreach (Record item in records)
				{
					item.UpdateCurrentValue(setting);
				}
				if (s_WriteHeaders)
				{
					s_SettingsCSVWriter.WriteHeader<Record>();
					s_SettingsCSVWriter.NextRecord();
					s_SettingsCSVWriter.WriteComment($"Settings written at {DateTime.Now} with version {nqTubeScanVersion.TubeScanVersion}");
					s_SettingsCSVWriter.NextRecord();
					s_WriteHeaders = false;
				}
				s_SettingsCSVWriter.WriteRecords(records);
				// Ends this setting's block after its rows.
				s_SettingsCSVWriter.NextRecord();
			}

			private void UpdateCurrentValue(ISettings setting)
			{
				loadedValue = GetValue(setting, m_Property);
			}

			/// <summary>
			/// Formats a property value as text. Strings pass through unchanged. One-dimensional
			/// arrays and other enumerables are joined, e.g. int[] {1, 2} gives "[1, 2]". Arrays of
			/// higher rank give "Array of rank 2". Getter exceptions become "not readable: Type -
			/// message".
			/// </summary>
			private static object GetValue(ISettings setting, PropertyInfo prop)
			{
				object obj;
				try
				{
					obj = prop.GetValue(setting);
					// Strings are excluded because a string is itself enumerable and would
					// otherwise print as a list of characters.
					if (obj != null && prop.PropertyType != typeof(string))
					{
						if (prop.PropertyType.IsArray)
						{
							if (prop.PropertyType.GetArrayRank() == 1)
							{
								// cs is lazy, so the elements are read inside string.Join; an
								// element whose ToString throws therefore lands in the catch
								// blocks below.
								obj = "[" + string.Join(", ", cs(obj as System.Collections.IEnumerable)) + "]";
							}
							else
							{
								obj = $"Array of rank {prop.PropertyType.GetArrayRank()}";
							}
						}
						else if (obj is System.Collections.IEnumerable x)
						{
							obj = "[" + string.Join(", ", cs(x)) + "]";
						}
					}
				}
				catch (TargetInvocationException ex)
				{
					// Reflection wraps getter exceptions, so the inner exception is reported to
					// show the getter's own error.
					Exception innerException = ex.InnerException;
					obj = "not readable: " + innerException.GetType().Name + " - " + innerException.Message;
				}
				catch (Exception ex2)
				{
					obj = "not readable: " + ex2.GetType().Name + " - " + ex2.Message;
				}
				return obj;
			}

			/// <summary>
			/// Shared by all Record instances and cleared after the first write, so the header
			/// appears once per file.
			/// </summary>
			private static bool s_WriteHeaders = true;

			internal static IEnumerable<string> cs(System.Collections.IEnumerable x)
			{
				foreach (object item in x)
				{
					yield return item.ToString();
				}
			}
		}

		/// <summary>
		/// Initialized is true only when the setting initialized itself and, for Job or System
		/// settings, its values have been loaded from storage.
		/// </summary>
		private class SettingsAdapter
		{
			public ISettings Setting;

			private bool m_initialized;

			/// <summary>
			/// Starts as true and is cleared in the constructor only for Job and System classes, so
			/// only those wait for a load in Initialize.
			/// </summary>
			private bool m_loaded = true;

			public bool Initialized
			{
				get
				{
					if (m_loaded)
					{
						return m_initialized;
					}
					return false;
				}
			}

			public SettingsAdapter(ISettings setting)
			{
				Setting = setting;
				// Settings that do not implement IInitializableSettings count as initialized at
				// once.
				m_initialized = !(setting is IInitializableSettings);
				object[] customAttributes = setting.GetType().GetCustomAttributes(typeof(StoreInAttribute), inherit: false);
				StoreInAttribute storeInAttribute;
				if (customAttributes.Length != 0 && (storeInAttribute = customAttributes[0] as StoreInAttribute) != null)
				{
					switch (storeInAttribute.StoreIn)
					{
					case StoreIn.Job:
					case StoreIn.System:
						m_loaded = false;
						break;
					}
				}
			}

			/// <summary>
			/// If the setting's own Initialize does not succeed, this returns early and can be
			/// retried by a later InitializeSettings pass.
			/// </summary>
			public void Initialize()
			{
				if (!m_initialized)
				{
					if (Setting is IInitializableSettings initializableSettings)
					{
						initializableSettings.Initialize();
						m_initialized = initializableSettings.Initialized;
						if (!m_initialized)
						{
							return;
						}
					}
				}
				List<Record> defaultRecords = Record.GetDefaultRecords(Setting);
				// Loading happens only when a storage service is registered; without one, m_loaded
				// stays false and the adapter stays uninitialized.
				if (!m_loaded && ServiceExtensions.Services[ServiceType.Storage] is IStorageService storageService)
				{
					switch (Setting.GetStoreType())
					{
					case StoreIn.Roll:
						LoadSetting(storageService.RollStorage, Setting);
						break;
					case StoreIn.Order:
						LoadSetting(storageService.OrderStorage, Setting);
						break;
					case StoreIn.Job:
						LoadSetting(storageService.JobStorage, Setting);
						break;
					case StoreIn.System:
					{
						bool flag = Setting.IsSplitable();
						// A splittable System setting loads system storage without obsolete
						// handling and then overlays job storage.
						LoadSetting(storageService.SystemStorage, Setting, !flag);
						if (flag)
						{
							LoadSetting(storageService.JobStorage, Setting);
						}
						break;
					}
					}
					if (Setting is IObsoleteHandling obsoleteHandling)
					{
						obsoleteHandling.HandleObsoleteSettings();
					}
					m_loaded = true;
				}
				// Rows are written whether or not anything was loaded, using the values present at
				// this point.
				Record.WriteRecordsWithLoadedValues(defaultRecords, Setting);
			}
		}

		/// <summary>
		/// Under unit tests there is no shared instance, and Instance falls back to one service per
		/// thread.
		/// </summary>
		private static SettingsService instance = (ServiceExtensions.RunsAsUnitTest() ? null : new SettingsService());

		private static ThreadLocal<SettingsService> threadLocalInstance = new ThreadLocal<SettingsService>(() => new SettingsService());

		/// <summary>
		/// One adapter can be stored under several SettingsType keys (one per entry in
		/// setting.Types), which is why RegisteredSettings applies Distinct.
		/// </summary>
		private Dictionary<SettingsType, SettingsAdapter> m_registeredSettings = new Dictionary<SettingsType, SettingsAdapter>();

		/// <summary>
		/// Makes sure each adapter is logged and added to m_initializationOrder only once.
		/// </summary>
		private HashSet<SettingsAdapter> m_initializedAdapters = new HashSet<SettingsAdapter>();

		/// <summary>
		/// Initialization order, which GetStoreableSettings follows for loads and Save reverses for
		/// saves.
		/// </summary>
		private List<SettingsAdapter> m_initializationOrder = new List<SettingsAdapter>();

		private IStorageService m_storageService;

		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		private bool m_isModifiedJob;

		private bool m_isModifiedSystem;

		/// <summary>
		/// While these are set, the IsModified getters return false even if property changes set
		/// the backing fields.
		/// </summary>
		private bool m_IsSystemLoadingSaving;

		private bool m_IsJobLoadingSaving;

		private Delegate m_PropertyChangedDelegate;

		internal static ISettingsService Instance
		{
			get
			{
				if (instance != null)
				{
					return instance;
				}
				return threadLocalInstance.Value;
			}
		}

		public bool IsModified => IsModifiedJob || IsModifiedSystem;

		public bool IsModifiedJob
		{
			get
			{
				if (m_IsJobLoadingSaving)
				{
					return false;
				}
				return m_isModifiedJob;
			}
			// Raises notifications only on a real change, both for this property and for the
			// combined IsModified.
			private set
			{
				if (value != m_isModifiedJob)
				{
					m_isModifiedJob = value;
					NotifyPropertyChange("IsModifiedJob");
					NotifyPropertyChange("IsModified");
				}
			}
		}

		public bool IsModifiedSystem
		{
			get
			{
				if (m_IsSystemLoadingSaving)
				{
					return false;
				}
				return m_isModifiedSystem;
			}
			private set
			{
				if (value != m_isModifiedSystem)
				{
					m_isModifiedSystem = value;
					NotifyPropertyChange("IsModifiedSystem");
					NotifyPropertyChange("IsModified");
				}
			}
		}

		public ServiceType ServiceType => ServiceType.Settings;

		public IEnumerable<ISettings> InitializedSettings => from adapter in RegisteredSettings
			where adapter.Initialized
			select adapter.Setting;

		public IEnumerable<ISettings> UninitializedSettings => from adapter in RegisteredSettings
			where !adapter.Initialized
			select adapter.Setting;

		/// <summary>
		/// True once a storage service has been obtained; before that it reports
		/// ServiceExtensions.NoStorageSystem.
		/// </summary>
		public bool Initialized
		{
			get
			{
				if (m_storageService == null)
				{
					return ServiceExtensions.NoStorageSystem;
				}
				return true;
			}
		}

		private IEnumerable<SettingsAdapter> RegisteredSettings => m_registeredSettings.Values.Distinct();

		/// <summary>
		/// Returns null for unknown or not yet initialized types. Such lookups are logged as
		/// warnings once the registry is initialized, and as debug messages before that.
		/// </summary>
		public ISettings this[SettingsType type]
		{
			get
			{
				if (!m_registeredSettings.TryGetValue(type, out var value))
				{
					logger.Log(ServiceRegistry.Instance.Initialized ? LogLevel.Warn : LogLevel.Debug, "Tried to load unknown settings type {0}", type);
					return null;
				}
				if (!value.Initialized)
				{
					logger.Log(ServiceRegistry.Instance.Initialized ? LogLevel.Warn : LogLevel.Debug, "Tried to load uninitialized settings type {0}", type);
					return null;
				}
				return value.Setting;
			}
		}

		public bool HasSetting(SettingsType type)
		{
			if (m_registeredSettings.TryGetValue(type, out var value))
			{
				return value.Initialized;
			}
			return false;
		}

		public static void Register()
		{
			ServiceExtensions.Register(Instance as IService);
		}

		/// <summary>
		/// Empty handlers let the events be raised without null checks.
		/// </summary>
		public event Action<ISettings> RegisteredEvent = delegate
		{
		};

		public event Action<ISettings> UnregisteredEvent = delegate
		{
		};

		public event PropertyChangedEventHandler PropertyChanged = delegate
		{
		};

		public event PropertyChangedEventHandler PersistentSettingChanged = delegate
		{
		};

		private SettingsService()
		{
			Record.Init();
			// Binds the private OnPropertyChanged by name. The same delegate instance is used by
			// Subscribe and Unsubscribe so that removal matches; renaming the method breaks this
			// at runtime.
			m_PropertyChangedDelegate = Delegate.CreateDelegate(typeof(PropertyChangedEventHandler), this, "OnPropertyChanged");
		}

		/// <summary>
		/// Acts only for Job or System classes. A change counts when the property name is null or
		/// unknown, when the property has ForceLogging, or when it is writable and lacks XmlIgnore
		/// and NoLogging. For example, a StoreAsUser property in a System setting marks the job as
		/// modified.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			object[] customAttributes = sender.GetType().GetCustomAttributes(typeof(StoreInAttribute), inherit: false);
			if (customAttributes.Length != 0 && customAttributes[0] is StoreInAttribute storeInAttribute)
			{
				PropertyInfo property = (e.PropertyName == null) ? null : sender.GetType().GetProperty(e.PropertyName);
				if (property == null || property.GetCustomAttributes<ForceLoggingAttribute>().Any() || (!property.GetCustomAttributes<XmlIgnoreAttribute>().Any() && !property.GetCustomAttributes<NoLoggingAttribute>().Any() && property.CanWrite))
				{
					switch (storeInAttribute.StoreIn)
					{
					case StoreIn.Job:
						IsModifiedJob = true;
						PersistentSettingChanged(sender, e);
						break;
					case StoreIn.System:
					{
						if (property != null && property.GetCustomAttributes<StoreAsUserAttribute>().Any())
						{
							IsModifiedJob = true;
						}
						else
						{
							IsModifiedSystem = true;
						}
						PersistentSettingChanged(sender, e);
						break;
					}
					}
				}
			}
		}

		/// <summary>
		/// Types must not be empty, since First throws otherwise. RuntimeDebug settings are
		/// skipped. The handler is attached by reflection to any PropertyChanged event the class
		/// exposes.
		/// </summary>
		public void Subscribe(ISettings set)
		{
			if (set.Types.First() != SettingsType.RuntimeDebug)
			{
				object[] customAttributes = set.GetType().GetCustomAttributes(typeof(StoreInAttribute), inherit: false);
				StoreInAttribute storeInAttribute;
				if (customAttributes.Length != 0 && (storeInAttribute = customAttributes[0] as StoreInAttribute) != null)
				{
					switch (storeInAttribute.StoreIn)
					{
					case StoreIn.Job:
					case StoreIn.System:
						set.GetType().GetEvent("PropertyChanged")?.AddEventHandler(set, m_PropertyChangedDelegate);
						break;
					}
				}
			}
		}

		public void Unsubscribe(ISettings set)
		{
			if (set.Types.First() != SettingsType.RuntimeDebug)
			{
				object[] customAttributes = set.GetType().GetCustomAttributes(typeof(StoreInAttribute), inherit: false);
				StoreInAttribute storeInAttribute;
				if (customAttributes.Length != 0 && (storeInAttribute = customAttributes[0] as StoreInAttribute) != null)
				{
					switch (storeInAttribute.StoreIn)
					{
					case StoreIn.Job:
					case StoreIn.System:
						set.GetType().GetEvent("PropertyChanged")?.RemoveEventHandler(set, m_PropertyChangedDelegate);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Yields, in initialization order, each setting whose StoreIn matches any requested type;
		/// a Job request also yields splittable settings of other types. The break stops a setting
		/// from being yielded twice. Adapters never initialized are not in the list, so they are
		/// never loaded or saved.
		/// </summary>
		public IEnumerable<ISettings> GetStoreableSettings(params StoreIn[] storeTypes)
		{
			foreach (SettingsAdapter item in m_initializationOrder)
			{
				object[] customAttributes = item.Setting.GetType().GetCustomAttributes(typeof(StoreInAttribute), inherit: false);
				StoreInAttribute storeInAttribute;
				if (customAttributes.Length == 0 || (storeInAttribute = customAttributes[0] as StoreInAttribute) == null)
				{
					continue;
				}
				StoreIn[] array = storeTypes;
				foreach (StoreIn storeIn in array)
				{
					if (storeInAttribute.StoreIn == storeIn)
					{
						yield return item.Setting;
						break;
					}
					if (storeIn == StoreIn.Job && item.Setting.IsSplitable())
					{
						yield return item.Setting;
						break;
					}
				}
			}
		}

		/// <summary>
		/// If the registry is already initialized, the adapter is initialized at once and rejected
		/// on failure; otherwise InitializeSettings handles it later. Only free keys are taken. For
		/// example, with types A and B where A is already taken, only B maps to the new adapter,
		/// and it is still subscribed.
		/// </summary>
		public void Add(ISettings setting)
		{
			bool flag = false;
			SettingsAdapter settingsAdapter = new SettingsAdapter(setting);
			if (ServiceRegistry.Instance.Initialized)
			{
				settingsAdapter.Initialize();
				if (!settingsAdapter.Initialized)
				{
					logger.Warn("Tried to add uninitializable setting in initialized SettingsService");
					return;
				}
				LogInitialization(settingsAdapter);
			}
			IEnumerable<SettingsType> types = setting.Types;
			foreach (SettingsType settingsType in types)
			{
				if (!m_registeredSettings.ContainsKey(settingsType))
				{
					m_registeredSettings.Add(settingsType, settingsAdapter);
					flag = true;
				}
				else
				{
					logger.Warn("Tried to add already existing setting {0} to SettingsRegistry, ignoring!", setting);
				}
			}
			if (flag)
			{
				Subscribe(setting);
				this.RegisteredEvent(setting);
			}
		}

		/// <summary>
		/// Removes only keys that map to this exact instance, then drops the matching adapters from
		/// the order list and the logged set.
		/// </summary>
		public void Remove(ISettings setting)
		{
			bool flag = false;
			IEnumerable<SettingsType> types = setting.Types;
			foreach (SettingsType key in types)
			{
				if (m_registeredSettings.TryGetValue(key, out var value) && value.Setting == setting)
				{
					Unsubscribe(value.Setting);
					flag |= m_registeredSettings.Remove(key);
				}
			}
			if (flag)
			{
				m_initializationOrder.RemoveAll((SettingsAdapter x) => x.Setting.Types == setting.Types);
				m_initializedAdapters.RemoveWhere((SettingsAdapter x) => x.Setting.Types == setting.Types);
				this.UnregisteredEvent(setting);
			}
		}

		/// <summary>
		/// Throws if the type is unknown or not initialized. It needs Initialize to have set
		/// m_storageService first.
		/// </summary>
		public void ReloadSetting(SettingsType type)
		{
			ISettings settings = this[type];
			if (settings == null)
			{
				throw new ArgumentException($"Settings {type} not initialized!");
			}
			switch (settings.GetStoreType())
			{
			case StoreIn.Roll:
				LoadSetting(m_storageService.RollStorage, settings);
				break;
			case StoreIn.Order:
				LoadSetting(m_storageService.OrderStorage, settings);
				break;
			case StoreIn.Job:
				LoadSetting(m_storageService.JobStorage, settings);
				break;
			case StoreIn.System:
			{
				bool flag = settings.IsSplitable();
				LoadSetting(m_storageService.SystemStorage, settings, !flag);
				if (flag)
				{
					LoadSetting(m_storageService.JobStorage, settings);
				}
				break;
			}
			}
		}

		/// <summary>
		/// Runs only once a storage service is available and m_storageService is still unset; a
		/// repeated call returns early.
		/// </summary>
		public void Initialize()
		{
			if (m_storageService != null || !(ServiceExtensions.GetRegistry(this)[ServiceType.Storage] is IStorageService storageService))
			{
				return;
			}
			m_storageService = storageService;
			m_storageService.JobLoad += OnArticleLoad;
			m_storageService.JobSave += OnArticleSave;
			m_storageService.SystemLoad += OnSystemLoad;
			m_storageService.SystemSave += OnSystemSave;
			m_storageService.RollLoad += OnRollLoad;
			m_storageService.RollSave += OnRollSave;
			m_storageService.OrderLoad += OnOrderLoad;
			m_storageService.OrderSave += OnOrderSave;
			InitializeSettings();
		}

		/// <summary>
		/// Detaches the storage handlers and the property handlers of each distinct setting, then
		/// empties the key map.
		/// </summary>
		public void Uninitialize()
		{
			if (m_storageService != null)
			{
				m_storageService.JobLoad -= OnArticleLoad;
				m_storageService.JobSave -= OnArticleSave;
				m_storageService.SystemLoad -= OnSystemLoad;
				m_storageService.SystemSave -= OnSystemSave;
				m_storageService.RollLoad -= OnRollLoad;
				m_storageService.RollSave -= OnRollSave;
				m_storageService.OrderLoad -= OnOrderLoad;
				m_storageService.OrderSave -= OnOrderSave;
			}
			IEnumerable<SettingsAdapter> enumerable = m_registeredSettings.Values.Distinct();
			foreach (SettingsAdapter item in enumerable)
			{
				Unsubscribe(item.Setting);
			}
			m_registeredSettings.Clear();
		}

		/// <summary>
		/// Repeats passes while a pass lowered the uninitialized count, so settings that need
		/// others first get another try. For example, 3 uninitialized leaving 1 triggers another
		/// pass, and 1 leaving 1 stops. Both flags are held so loading does not count as a
		/// modification.
		/// </summary>
		internal void InitializeSettings()
		{
			if (!Initialized)
			{
				return;
			}
			IsModifiedJob = false;
			IsModifiedSystem = false;
			m_IsJobLoadingSaving = true;
			m_IsSystemLoadingSaving = true;
			int num;
			do
			{
				num = UninitializedSettings.Count();
				foreach (SettingsAdapter registeredSetting in RegisteredSettings)
				{
					if (!registeredSetting.Initialized)
					{
						registeredSetting.Initialize();
					}
					LogInitialization(registeredSetting);
				}
			}
			while (num > UninitializedSettings.Count());
			m_IsJobLoadingSaving = false;
			m_IsSystemLoadingSaving = false;
			IsModifiedJob = false;
			IsModifiedSystem = false;
		}

		/// <summary>
		/// Runs the first time an adapter is seen initialized, which fixes its place in the load
		/// order.
		/// </summary>
		private void LogInitialization(SettingsAdapter setting)
		{
			if (setting.Initialized && !m_initializedAdapters.Contains(setting))
			{
				logger.Info("Initialized setting: {0} {1}", setting.Setting.GetType().Name, setting.Setting.GetTypeString());
				m_initializedAdapters.Add(setting);
				m_initializationOrder.Add(setting);
			}
		}

		private void OnOrderLoad(IStorage obj)
		{
			Load(obj, StoreIn.Order);
		}

		private void OnOrderSave(IStorage obj)
		{
			Save(obj, StoreIn.Order);
		}

		private void OnRollSave(IStorage obj)
		{
			Save(obj, StoreIn.Roll);
		}

		private void OnRollLoad(IStorage obj)
		{
			Load(obj, StoreIn.Roll);
		}

		/// <summary>
		/// Clears the flag, hides changes raised during the save, and clears it again so they do
		/// not remain afterwards.
		/// </summary>
		private void OnSystemSave(IStorage obj)
		{
			IsModifiedSystem = false;
			m_IsSystemLoadingSaving = true;
			Save(obj, StoreIn.System);
			m_IsSystemLoadingSaving = false;
			IsModifiedSystem = false;
		}

		private void OnSystemLoad(IStorage obj)
		{
			IsModifiedSystem = false;
			m_IsSystemLoadingSaving = true;
			Load(obj, StoreIn.System);
			m_IsSystemLoadingSaving = false;
			IsModifiedSystem = false;
		}

		private void OnArticleSave(IStorage obj)
		{
			IsModifiedJob = false;
			m_IsJobLoadingSaving = true;
			Save(obj, StoreIn.Job);
			m_IsJobLoadingSaving = false;
			IsModifiedJob = false;
		}

		/// <summary>
		/// The JobLoad event is handled here; the Job flag is treated the same way as in the System
		/// handlers.
		/// </summary>
		private void OnArticleLoad(IStorage obj)
		{
			IsModifiedJob = false;
			m_IsJobLoadingSaving = true;
			Load(obj, StoreIn.Job);
			m_IsJobLoadingSaving = false;
			IsModifiedJob = false;
		}

		/// <summary>
		/// Saves in reverse initialization order; Load below uses forward order.
		/// </summary>
		private void Save(IStorage sve, StoreIn storeAs)
		{
			foreach (ISettings item in GetStoreableSettings(storeAs).Reverse())
			{
				sve.Save(item);
			}
		}

		private void Load(IStorage ld, StoreIn storeAs)
		{
			foreach (ISettings storeableSetting in GetStoreableSettings(storeAs))
			{
				LoadSetting(ld, storeableSetting);
			}
		}

		/// <summary>
		/// A null result means nothing is stored, and the setting keeps its current values.
		/// Obsolete handling runs afterwards unless the caller disables it.
		/// </summary>
		private static void LoadSetting(IStorage ld, ISettings setting, bool obsoleteHandling = true)
		{
			object obj = ld.Load(setting.GetType());
			if (obj == null)
			{
				return;
			}
			if (setting is IAssignableSetting assignableSetting)
			{
				assignableSetting.AssignAs(obj, ld.Info.StorageType);
			}
			else
			{
				setting.AssignAs(obj, ld.Info.StorageType, new string[0]);
			}
			if (obsoleteHandling && setting is IObsoleteHandling obsoleteHandling2)
			{
				obsoleteHandling2.HandleObsoleteSettings();
			}
		}

		protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
		{
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// HasFlag tests bits, so a value combining Job and System sets both flags.
		/// </summary>
		public void Invalidate(StoreIn store)
		{
			if (store.HasFlag(StoreIn.Job))
			{
				IsModifiedJob = true;
			}
			if (store.HasFlag(StoreIn.System))
			{
				IsModifiedSystem = true;
			}
		}

		/// <summary>
		/// The counterpart of Invalidate: it clears the flags selected in the same way.
		/// </summary>
		public void Validate(StoreIn store)
		{
			if (store.HasFlag(StoreIn.Job))
			{
				IsModifiedJob = false;
			}
			if (store.HasFlag(StoreIn.System))
			{
				IsModifiedSystem = false;
			}
		}
	}
}
