/*
 * Records each change to registered settings objects as an NLog message and as rows in three CSV
 * logs, for system, job and current roll. Initialize resolves its dependencies, opens the logs and
 * subscribes to storage and settings events, but no settings object is tracked until Start replays
 * registration. A tracked object gets its own logger and a baseline copy; each PropertyChanged is
 * compared with that baseline, written as a Record, then copied into it. Storage events close,
 * delete, reopen or flush the files, and GetSnapshot hands out clones.
 */
using AuxiliaryFunctions;
using CsvHelper;
using CsvHelper.Configuration;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Infrastructure.Observables;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeHardware;
using TubeScan.Settings.Logging;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.Storage;
using BF = System.Reflection.BindingFlags;

namespace TubeScan
{
    /// <summary>
    /// Logs changes made to settings.
    /// </summary>
    class SettingsLogger : IInitializableService, ISettingsLogger
    {
        #region Fields
        /// <summary>
        /// The roll log uses this name inside each roll's directory; the other two files live in
        /// the system and job directories.
        /// </summary>
        private const string SETTINGS_LOG_FILE = "SettingsLog.csv";
        private const string USER_SETTINGS_LOG_FILE = "UserSettingsLog.csv";
        private const string SYSTEM_SETTINGS_LOG_FILE = "SystemSettingsLog.csv";

        private ISettingsService m_SettingsService;
        private IRollCounterReadService m_RollCounterService;
        private IQLinkProductionService m_QLinkProductionService;
        private IPdfReportSettings m_ReportSettings;
        private IStorageService m_StorageService;

        /// <summary>
        /// Keyed by a settings object's main type; Data is the baseline holding the last logged
        /// values, against which the next change is compared.
        /// </summary>
        private Dictionary<SettingsType, (NLog.Logger Logger, ISettings Data)> m_DataCache = new Dictionary<SettingsType, (NLog.Logger, ISettings)>();


        /// <summary>
        /// Keyed by SettingsType; several keys can share one clone, and all reads and writes take
        /// m_SnapshotLock.
        /// </summary>
        private Dictionary<SettingsType, ISettings> m_Snapshots = new Dictionary<SettingsType, ISettings>();
        private object m_SnapshotLock = new object();

        /// <summary>
        /// Each may be null between storage events; writes use null-conditional calls, so a closed
        /// log just drops rows.
        /// </summary>
        private CSVFile? m_SystemLog, m_UserLog, m_RollLog;
        /// <summary>
        /// Empty until the first roll load replaces it.
        /// </summary>
        private IRollTicket m_CurrentRoll = RollTicket.Empty;
        /// <summary>
        /// Until Start sets this, OnSettingRegistered ignores every settings object.
        /// </summary>
        private bool m_started;

        #endregion Fields

        #region Constructors
        public SettingsLogger()
        {
            this.Register();
        }
        #endregion Constructors

        /// <summary>
        /// True only when all five lookups succeeded; a failed as-cast leaves a field null and
        /// keeps the logger inactive.
        /// </summary>
        public bool Initialized => m_SettingsService != null
            && m_RollCounterService != null
            && m_QLinkProductionService != null
            && m_ReportSettings != null
            && m_StorageService != null;
        public ServiceType ServiceType => ServiceType.SettingsLogger;

        public void Initialize()
        {
            // After a failed attempt a second call retries the lookups; once initialized, further
            // calls do nothing, so files and handlers are set up only once.
            if (Initialized) return;

            m_SettingsService = ServiceExtensions.Services[ServiceType.Settings] as ISettingsService;
            m_RollCounterService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
            m_QLinkProductionService = ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;
            m_ReportSettings = ServiceExtensions.Settings[SettingsType.PdfReport] as IPdfReportSettings;
            m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

            // Files are opened and handlers attached only when every dependency resolved.
            if (Initialized)
            {
                m_SystemLog = new CSVFile(Path.Combine(m_StorageService.SystemStorage.Info.Directory, SYSTEM_SETTINGS_LOG_FILE));
                m_UserLog = new CSVFile(Path.Combine(m_StorageService.JobStorage.Info.Directory, USER_SETTINGS_LOG_FILE));
                m_RollLog = new CSVFile(Path.Combine(m_StorageService.RollStorage.Info.Directory, SETTINGS_LOG_FILE));

                m_StorageService.RollLoad += OnRollLoad;
                m_StorageService.RollSave += OnRollSave;
                m_StorageService.BeforeLoad += OnBeforeLoad;
                m_StorageService.AfterLoad += OnAfterLoad;
                m_StorageService.AfterSave += OnAfterSave;
                m_StorageService.JobNameChanged += OnJobNameChanged;

                m_SettingsService.RegisteredEvent += OnSettingRegistered;
                m_SettingsService.UnregisteredEvent += OnSettingsUnregistered;
            }
        }
        /// <summary>
        /// This function stablishes the logging after initialization since in order to log all settings,
        /// first, we need all of them to be initialized.
        /// </summary>
        public void Start()
        {
            // Set before the replay so the replayed registrations pass the m_started check.
            m_started = true;
            foreach (var setting in m_SettingsService.InitializedSettings)
            {
                OnSettingRegistered(setting);
            }
        }

        public ISettings GetSnapshot(SettingsType setting)
        {
            lock (m_SnapshotLock)
            {
                // A cached clone is returned as is. Otherwise the current settings are cloned, and
                // the clone is cached only when its main type is tracked in m_DataCache, so
                // untracked settings get a fresh clone on every call. Null when the service has no
                // ISettings for the key or the object cannot be cloned.
                if (m_Snapshots.TryGetValue(setting, out var snapshot))
                    return snapshot;
                else if (m_SettingsService[setting] is ISettings value)
                {
                    var clone = CreateClone(value);
                    if (clone != null && m_DataCache.ContainsKey(value.GetMainType()))
                        m_Snapshots[setting] = clone;
                    return clone;
                }
            }
            return null;
        }
        #region StorageEvents
        private void OnRollLoad(IStorage obj)
        {
            var args = obj.Info as RollStorageEventArgs;
            // The roll ticket taken from the event args supplies RollID for every record until the
            // next roll load.
            m_CurrentRoll = args.RollTicket;
            var dir = obj.Info.Directory;
            // If the file cannot be created, the roll log stays null and this roll's changes reach
            // only NLog and the other two files.
            try { m_RollLog = new CSVFile(Path.Combine(dir, SETTINGS_LOG_FILE)); } catch (Exception e) { m_RollLog = null; log.Warn(e, "Couldn' create {0}. Settings won't be logged.", SETTINGS_LOG_FILE); }
            // Backups of production rolls run on the thread pool, so the roll load does not wait
            // for copying and archiving.
            if (args.RollTicket.IsInProduction) Task.Run(() => BackupSettings(dir, args.RollTicket.TemplateName));

        }
        private void OnRollSave(IStorage obj)
        {
            m_RollLog?.Dispose();
            m_RollLog = null;
        }

        private void BackupSettings(string rollDir, string jobName)
        {
            try
            {
                //Backup from system and job since it isn't backuped and this can help finding problems 
                if (string.IsNullOrWhiteSpace(jobName))
                    jobName = "DEFAULT_JOB";
                // Backups go into a temporary Settings folder under the roll directory, with
                // system settings under System and job settings under a folder named after the
                // job.
                var workDir = Path.Combine(rollDir, "Settings");
                var sys = Path.Combine(workDir, "System");
                var job = Path.Combine(workDir, jobName);
                m_StorageService.Backup(sys, jobName, job);

                //Archive
                var archive = new Regex($@"\.User\.xml$|{Regex.Escape(USER_SETTINGS_LOG_FILE)}$|{Regex.Escape("ZonePixelMap.png")}$", RegexOptions.IgnoreCase);
                // Both folders are archived into the roll directory, the regex paired with the
                // system folder and no pattern with the job folder; the temporary folder is then
                // removed.
                SettingsArchiver.Archive(rollDir, false, "Settings", null, workDir, (sys, archive), (job, null));
                //no need to hold them
                Directory.Delete(workDir, true);
            }
            catch (Exception e)
            {
                // Any failure, including the final delete, is only logged, so the roll load is
                // unaffected.
                log.Warn(e, "Couldn't archive settings");
            }

        }
        private void OnBeforeLoad(IStorage sys, IStorage job)
        {
            // Closing both logs releases the files, which OnAfterLoad may delete; changes raised
            // during the load find null logs and are not written to these files.
            m_UserLog?.Dispose();
            m_UserLog = null;
            m_SystemLog?.Dispose();
            m_SystemLog = null;
        }
        private void OnAfterSave(IStorage sys, IStorage job)
        {
            m_UserLog?.Flush();
            m_SystemLog?.Flush();
            m_RollLog?.Flush();
        }
        private void OnAfterLoad(IStorage sys, IStorage job)
        {
            var userFile = Path.Combine(job.Info.Directory, USER_SETTINGS_LOG_FILE);
            var sysFile = Path.Combine(sys.Info.Directory, SYSTEM_SETTINGS_LOG_FILE);
            // The user log starts over on every load; the system log is kept and appended to,
            // unless it shares the job's directory, in which case it starts over as well.
            if (File.Exists(userFile)) File.Delete(userFile);
            if (job.Info.Directory == sys.Info.Directory && File.Exists(sysFile))
                File.Delete(sysFile);

            m_SystemLog = new CSVFile(sysFile);
            m_UserLog = new CSVFile(userFile);
        }
        private void OnJobNameChanged(IStorage old, IStorage @new)
        {
            m_UserLog?.Dispose();
            // The old job's file is left in place; further job changes go to the file in the new
            // job directory.
            m_UserLog = new CSVFile(Path.Combine(@new.Info.Directory, USER_SETTINGS_LOG_FILE));
        }
        #endregion StorageEvents
        #region SettingsEvents

        private void OnSettingsUnregistered(ISettings obj)
        {
            if (obj is INotifyPropertyChanged notifier)
                notifier.PropertyChanged -= OnSettingsChanged;
            // Removing an untracked type does nothing, so unregistering settings that were never
            // logged is harmless.
            m_DataCache.Remove(obj.GetMainType());
        }

        private void OnSettingRegistered(ISettings obj)
        {
            // Only settings that raise PropertyChanged and carry a StoreInAttribute are tracked,
            // SimulationSettings excepted.
            if (m_started && obj is INotifyPropertyChanged subscriber && obj.GetType().GetCustomAttributes<StoreInAttribute>().Any()
                && obj.GetType() != typeof(SimulationSettings))
            {
                // One logger per settings type, e.g. a type named ScanSettings logs under
                // "TubeScan.SettingsLogger.ScanSettings".
                var log = NLog.LogManager.GetLogger(typeof(SettingsLogger).FullName + "." + obj.GetType().Name);
                var snapshot = CreateSnapshot(obj);

                // Add throws if this main type is already cached, so a type must be unregistered
                // before it registers again.
                m_DataCache.Add(obj.GetMainType(), (log, snapshot));

                // The baseline and the GetSnapshot clone are separate objects: the baseline is
                // updated property by property as changes are logged, while the clone is replaced
                // whole.
                SetSnapshot(CreateClone(obj));

                foreach (var prop in obj.GetType().GetProperties())
                {
                    Type t = prop.PropertyType;
                    // Generic collection properties get their own subscription logger, which
                    // shares this object's baseline and NLog logger.
                    if (t.IsGenericType && t.GetInterfaces().Any(p => p == typeof(IObservableDictionary) || p == typeof(INotifyCollectionChanged)))
                    {
                        ObservableLoggerFactory.CreateSubscriptionLogger(obj, snapshot, prop, log);
                    }
                }

                // Attached last, after the baseline exists, so OnSettingsChanged finds its
                // m_DataCache entry.
                subscriber.PropertyChanged += OnSettingsChanged;
            }

        }

        private ISettings CreateSnapshot(ISettings obj)
        {
            // Requires a parameterless constructor, which may be non-public.
            var copy = (ISettings)Activator.CreateInstance(obj.GetType(), nonPublic: true);
            Reflection.AssignFromOther(obj, copy, "Item");
            return copy;
        }

        private ISettings? CreateClone(ISettings obj)
        {
            // ICloneable is tried first, then a fresh instance filled from the original; when
            // neither applies there is no clone and null is returned.
            if (obj is ICloneable clonable) return (ISettings)clonable.Clone();
            else if (obj.IsClonableUsingItself())
            {
                var clone = (ISettings)Activator.CreateInstance(obj.GetType(), nonPublic: true);
                clone.FillClone(obj);
                return clone;
            }
            return null;
        }

        private void SetSnapshot(ISettings snapshot)
        {
            if (snapshot != null)
                lock (m_SnapshotLock)
                {
                    // One clone is stored under each SettingsType it covers, so all those keys see
                    // the same state.
                    foreach (var type in snapshot.Types)
                        m_Snapshots[type] = snapshot;
                }
        }

        /// <summary>
        /// Core of property change logging control
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ISettings settings)
            {
                var data = m_DataCache[settings.GetMainType()];
                // Refreshing the clone first lets GetSnapshot show the new values even if logging
                // the properties then fails.
                SetSnapshot(CreateClone(settings));
                //Aprovechamos que está en este método creadas tanto old como new para actualizar  el cache del old y no clonarlo de nuevo
                foreach (var property in GetProperties(sender, e.PropertyName))
                {
                    bool canLogOldValue = CanLogWithChange(property);

                    // Changes made before the settings report being initialized are not logged,
                    // yet still reach the baseline below, so the first logged change is compared
                    // with current values.
                    if (settings.IsInitialized()) Log(GetRecord(settings, data.Data, property, canLogOldValue), data.Logger);


                    // Only value-like properties are copied into the baseline; this method leaves
                    // collection properties of the baseline untouched.
                    if (canLogOldValue)
                        try
                        {
                            // Afterwards the baseline holds the new value, so the next change of
                            // this property is compared with it.
                            Reflection.AssignProperty(settings, data.Data, property.Name);
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex, "Could not set new value after property changed for logging archive.");
                        }
                }
            }
        }

        private void Log(Record? r, NLog.Logger log)
        {
            if (r == null) return;
            try
            {
                r.Log(log);
                // Job settings go to the user and roll logs, system settings to the system and
                // roll logs; any other store type reaches NLog only.
                switch (r.StoreType)
                {
                    case StoreIn.Job:
                        m_UserLog?.Write(r);
                        m_RollLog?.Write(r);
                        break;
                    case StoreIn.System:
                        m_SystemLog?.Write(r);
                        m_RollLog?.Write(r);
                        break;
                }
            }
            catch (Exception e)
            {
                // This log is the per-settings logger passed in, which hides the static class
                // logger.
                log.Warn(e, "Couldn't log setting");
            }
        }


        private IEnumerable<PropertyInfo> GetProperties(object sender, string propertyName)
        {
            if (sender != null)
            {
                // A null or blank property name, as in a notification for the whole object, yields
                // every loggable property.
                if (!string.IsNullOrWhiteSpace(propertyName))
                {
                    // GetProperty returns null for an unknown name, and CanLog rejects null.
                    var prop = sender.GetType().GetProperty(propertyName);
                    if (CanLog(prop)) yield return prop;
                }
                else
                {
                    foreach (var prop in sender.GetType().GetProperties(BF.Instance | BF.Public | BF.SetProperty))
                    {
                        if (CanLog(prop)) yield return prop;
                    }
                }
            }
        }

        #endregion SettingsEvents
        #region Helpers
        bool CanLogWithChange(PropertyInfo p)
        {
            try
            {
                // True for IConvertible types such as int, string, enums and DateTime, or for
                // types that declare their own parameterless ToString; List<int> fails, since its
                // ToString comes from object, and counts as enumerable instead.
                return typeof(IConvertible).IsAssignableFrom(p.PropertyType) ||
                    (p.PropertyType.GetMethod("ToString", Type.EmptyTypes) is MethodInfo mth
                    && mth.DeclaringType == p.PropertyType);
            }
            catch { return false; }

        }
        bool CanLogWithoutChange(PropertyInfo p)
        {
            try
            {
                // Enumerable properties are logged as changed, without values.
                return typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType);
            }
            catch { return false; }
        }

        /// <summary>
        /// Loggable means: not marked NoLogging, not an indexer, readable, writable unless
        /// ForceLogging is present, and either value-like or enumerable.
        /// </summary>
        private bool CanLog(PropertyInfo p) => p != null && p.GetCustomAttribute<NoLoggingAttribute>() == null
                                                && p.GetIndexParameters().GetLength(0) == 0
                                                && p.CanRead
                                                && (p.CanWrite || p.GetCustomAttribute<ForceLoggingAttribute>() != null)
                                                && (CanLogWithChange(p) || CanLogWithoutChange(p));

        /// <summary>
        /// When old and new are both null, both values are empty strings and Record.Log uses its
        /// message without values; a single null side becomes empty, e.g. old null and new 5 give
        /// "" and "5".
        /// </summary>
        private Record CreateRecord(object propertyOwner, PropertyInfo prop, object old = null, object @new = null)
            => new Record
            {
                FileName = propertyOwner.GetType().Name,
                PropertyName = prop.Name,
                SelectedSettingsKey = GetKey(propertyOwner),
                StoreType = prop.GetStoreType(propertyOwner),
                RepeatCount = m_RollCounterService.GetRepeatCount(),
                RollID = m_CurrentRoll.RollID,
                Operator = m_ReportSettings.CurrentOperator,
                Description = prop.GetDescription(),
                OldValue = (old == null && @new == null) ? string.Empty : $"{old}",
                NewValue = (old == null && @new == null) ? string.Empty : $"{@new}",
                InProduction = m_QLinkProductionService.IsInProduction
            };
        private string GetKey(object propertyOwner)
        {
            // E.g. a key value "B" gives "B:", which Record puts before the property name; a null
            // key gives ":".
            if (propertyOwner.GetType().GetProperty(nameof(Record.SelectedSettingsKey)) is PropertyInfo p)
                return ((string)p.GetValue(propertyOwner)) + ":";
            return string.Empty;
        }
        private Record GetRecord(ISettings newSettings, ISettings oldSettings, PropertyInfo propInfo, bool logChange)
        {

            // Read-only properties, including those admitted by ForceLogging, yield no record
            // here.
            if (propInfo.CanWrite && propInfo.CanRead && propInfo.GetIndexParameters().GetLength(0) == 0)
            {
                // With logChange, a record needs differing values by the new value's Equals: old 3
                // and new 4 give one, 3 and 3 none, both null none, null to or from a value one.
                // Without it, as for collections, each notification gives a record without values.
                if (logChange)
                {
                    var newValue = propInfo.GetValue(newSettings);
                    var oldValue = propInfo.GetValue(oldSettings);

                    if ((newValue == null && oldValue != null) || (newValue != null && !newValue.Equals(oldValue)))
                        return CreateRecord(newSettings, propInfo, oldValue, newValue);
                }
                else
                    return CreateRecord(newSettings, propInfo);
            }
            return null;
        }


        #endregion Helpers


        #region Fields

        /// <summary>
        /// Class logger for failures not tied to one settings type.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #endregion Fields
    }


}
