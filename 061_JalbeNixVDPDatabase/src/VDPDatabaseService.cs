/*
 * Keeps one RepeatDatabase per database alias used by barcode and number-recognition zones whose
 * evaluation logic is Database, and drives loading, per-repeat recording and roll finishing from
 * service events. Initialize resolves settings and services from the registry and subscribes to
 * zone, storage, production-state and inspection events only when all of them are found, then runs
 * a first zone refresh. A zone change rebuilds the connection list and loads every database,
 * either at once or on the next ReadyForInspection if storage configuration is not yet
 * preinitialized. Roll loads reload databases by their LoadOn setting. Per-repeat writing, writer
 * resets and roll finishing are handed to the async event queue, while roll saving runs on the
 * calling thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;
using JalbeNix.ServiceRegistry;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using TubeResources;
using TubeSystem.Objects.Storage;
using AuxiliaryFunctions;

namespace JalbeNix.VDPDatabase
{
    /// <summary>
    /// Handle VDP database
    /// </summary>
    public class VDPDatabaseService : IInitializableService
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public VDPDatabaseService()
        {
            this.Register();
        }

        IBarcodeZoneSettings m_BarcodeZoneSettings;
        INumberRecognitionZoneSettings m_NumberingSettings;
        IQLinkProductionService m_QLinkProductionService;
        IStorageService m_StorageService;
        IStatusMessageService m_StatusMessageService;
        AuxiliaryFunctions.EnvironmentStringReplacer m_ReplacementService;
        IInspectionService m_InspectionService;
        IAsyncEventQueueService m_AsyncEventQueueService;
        /// <summary>
        /// One connection per alias, in barcode-then-numbering zone order; Add refuses a second
        /// connection with an alias already present, so the first one wins.
        /// </summary>
        List<IDatabaseZoneSetting> m_Connections = new List<IDatabaseZoneSetting>();
        /// <summary>
        /// Holds only databases whose LoadFile succeeded; an alias whose load threw is absent, so
        /// GetDatabase returns null for it.
        /// </summary>
        Dictionary<string, RepeatDatabase> m_Databases = new Dictionary<string, RepeatDatabase>();

        public RepeatDatabase GetDatabase(string alias)
        {
            
            if (m_Databases.TryGetValue(alias, out var result))
                return result;
            return null;
        }
        public IDatabaseZoneSetting GetConnection(string alias)
        {
            // Linear search by alias that returns the first match, or null when no connection has
            // that alias.
            foreach (var connection in m_Connections)
            {
                if (connection.DatabaseAlias == alias)
                    return connection;
            }
            return null;
        }
        /// <summary>
        /// Returns false for null or for an alias already registered, leaving the existing
        /// connection in place.
        /// </summary>
        public bool Add(IDatabaseZoneSetting zone)
        {
            if (zone == null)
                return false;
            if (GetConnection(zone.DatabaseAlias) == null)
            {
                m_Connections.Add(zone);
                return true;
            }
            return false;
        }
        public void Cleanup()
        {
            m_Connections.Clear();
            // Rebuilds the list from scratch; for a zone whose connection was refused because its
            // alias is taken, the zone's connection is swapped for what GetRegisteredInstance
            // returns.
            foreach (var zone in ListSettingZones())
            {
                if (!Add(zone.DatabaseConnection) && zone.DatabaseConnection != null)
                    zone.DatabaseConnection = zone.DatabaseConnection.GetRegisteredInstance();                
            }            
        }
        /// <summary>
        /// Appends _1, _2 and so on until unused: with "A" and "A_1" in the settings, "A" becomes
        /// "A_2". ListSettingsAliases also registers any unknown connections as a side effect.
        /// </summary>
        public string GetNextFreeAlias(string alias)
        {
            HashSet<string> result = ListSettingsAliases();
            var resultAlias = alias;
            int i = 1;
            while (result.Contains(resultAlias))
            {
                resultAlias = alias + "_" + i.ToString();
                i++;
            }
            return resultAlias;
        }
        public HashSet<string> ListRegisteredAliases()
        {
            HashSet<string> result = new HashSet<string>();
            foreach (var connection in m_Connections)
            {
                result.Add(connection.DatabaseAlias);
            }
            return result;

        }
        /// <summary>
        /// Also registers connections not yet in m_Connections, so callers that only want the alias
        /// set still change the service's state. Zones with a null connection are skipped.
        /// </summary>
        public HashSet<string> ListSettingsAliases()
        {
            HashSet<string> result = new HashSet<string>();
            foreach (var zone in m_BarcodeZoneSettings.Zones)
            {
                if (zone.EvaluationLogic != VariableDataEvaluationLogic.Database)
                    continue;
                var connection = zone.DatabaseConnection;
                if (connection == null)
                    continue;
                result.Add(connection.DatabaseAlias);
                var existing = GetConnection(connection.DatabaseAlias);
                if (existing == null)
                    Add(connection);
            }
            foreach (var zone in m_NumberingSettings.Zones)
            {
                if (zone.EvaluationLogic != VariableDataEvaluationLogic.Database)
                    continue;
                var connection = zone.DatabaseConnection;
                if (connection == null)
                    continue;
                result.Add(connection.DatabaseAlias);
                var existing = GetConnection(connection.DatabaseAlias);
                if (existing == null)
                    Add(connection);
            }
            return result;
        }
        /// <summary>
        /// Lazily yields Database-logic zones, including ones with no connection; Cleanup checks
        /// for null before touching such a zone's connection.
        /// </summary>
        public IEnumerable<IVariableDataZoneData> ListSettingZones()
        {
            foreach (var zone in m_BarcodeZoneSettings.Zones)
            {
                if (zone.EvaluationLogic != VariableDataEvaluationLogic.Database)
                    continue;
                yield return zone;
            }
            foreach (var zone in m_NumberingSettings.Zones)
            {
                if (zone.EvaluationLogic != VariableDataEvaluationLogic.Database)
                    continue;
                yield return zone;
            }
        }
        #region IInitializable

        /// <summary>
        /// IInitializable.Initialized
        /// </summary>
        public bool Initialized
        {
            get
            {
                return m_ReplacementService != null && m_BarcodeZoneSettings != null && m_NumberingSettings != null &&
                    m_StorageService != null && m_StatusMessageService != null &&
                    m_QLinkProductionService != null && m_InspectionService != null && m_AsyncEventQueueService != null;
            }
        }

        /// <summary>
        /// IInitializable.Initialize
        /// </summary>
        public void Initialize()
        {
            m_BarcodeZoneSettings = Settings[SettingsType.BarcodeZones] as IBarcodeZoneSettings;
            m_NumberingSettings = Settings[SettingsType.NumberRecognitionZones] as INumberRecognitionZoneSettings;
            m_StorageService = Services[ServiceType.Storage] as IStorageService;
            m_StatusMessageService = Services[ServiceType.StatusMessage] as IStatusMessageService;
            m_QLinkProductionService = Services[ServiceType.QLinkProduction] as IQLinkProductionService;
            m_ReplacementService = Services[ServiceType.Replacement] as EnvironmentStringReplacer;
            m_InspectionService = Services[ServiceType.Inspection] as IInspectionService;
            m_AsyncEventQueueService = Services[ServiceType.AsyncEventQueue] as IAsyncEventQueueService;
            
            // If any dependency is missing, no handler is attached and no database is ever loaded.
            if (Initialized)
            {
                m_BarcodeZoneSettings.PropertyChanged += OnZonesChanged;
                m_NumberingSettings.PropertyChanged += OnZonesChanged;
                m_StorageService.RollLoad += OnRollLoad;
                m_StorageService.RollSave += OnRollSave;
                m_QLinkProductionService.StateChanged += OnStateChanged;
                m_InspectionService.ReadyForInspection += OnReadyForInspection;
                m_InspectionService.RepeatInspected += OnRepeatInspected;
                // Performs the initial connection rebuild and load; the handler ignores both
                // arguments.
                OnZonesChanged(null, null);
            }
        }

        bool CanWriteCSV(IRollTicketInfo ticket)
        {
            // Writing needs a non-empty ticket, and the ticket must be a production roll unless
            // the QLink production service is disabled.
            return !ticket.IsEmpty && (ticket.IsProductionRoll || !m_QLinkProductionService.IsEnabled);
        }

        private void OnRepeatInspected(IRegisteredRepeat arg1, IInspectionResult arg2)
        {
            if (CanWriteCSV(arg1.RepeatSettings.RollTicket))
            {
                foreach (var database in m_Databases.Values)
                {
                    // Each iteration's lambda captures its own database and records, so queued
                    // calls never see a later loop value.
                    var records = database.ResetCurrentResults(); // still registered to write to CSV file in current thread
                    m_AsyncEventQueueService.Enqueue(() =>
                    {
                        database.RepeatInspected(arg1, arg2, records); // rest of writing happens on async queue           
                    });
                }
            }
            else
            {
                // Results for a repeat that must not be written are dropped here, and the writer
                // is reset on the queue so it stays ordered with earlier queued writes.
                foreach (var database in m_Databases.Values)
                {
                    database.ClearCurrentResults();
                    m_AsyncEventQueueService.Enqueue(() => { database.ResetWriter(); });
                }
            }
        }

        private void LoadDatabases(DatabaseLoad toLoad)
        {
            HashSet<string> aliases = ListSettingsAliases();
            foreach (var alias in aliases)
            {
                var zone = GetConnection(alias);
                if (zone == null)
                    continue;
                // ZoneCreation loads every configured alias whatever its LoadOn; any other trigger
                // loads only databases whose LoadOn matches.
                if (toLoad == DatabaseLoad.ZoneCreation || zone.LoadOn == toLoad)
                {
                    // Removing before loading means a failed load leaves the alias with no
                    // database rather than the old one.
                    m_Databases.Remove(alias); // unload - might be partially filled
                    RepeatDatabase database = new RepeatDatabase(zone);
                    try
                    {
                        database.LoadFile();
                        m_Databases.Add(alias, database);
                    }
                    catch (Exception ex)
                    {
                        // With LoadOn RollChange, a failure during a ZoneCreation load shows
                        // nothing and logs nothing; the same failure on a roll load shows a popup
                        // and a warning.
                        if (toLoad != DatabaseLoad.ZoneCreation || zone.LoadOn == DatabaseLoad.ZoneCreation) // don't be too noisy
                        {
                            m_StatusMessageService.PopupMessage(string.Format(UserMessages.UNABLE_TO_LOAD_VDP_DATABASE, zone.DatabaseFile, ex.Message));
                            log.Warn(ex, "Couldn't load database {0} with alias {1}", zone.DatabaseFile, zone.DatabaseAlias);
                        }
                    }
                }
            }
            // Drops databases whose alias no longer appears in the settings; ToArray copies the
            // keys so removal does not disturb the enumeration.
            foreach (var alias in m_Databases.Keys.ToArray())
            {
                if (!aliases.Contains(alias))
                    m_Databases.Remove(alias);
            }
        }

        private void OnRollSave(IStorage obj)
        {
            HashSet<string> aliases = ListSettingsAliases();
            var roll = obj.Info as RollStorageEventArgs;
            // Saving runs synchronously on this thread, unlike per-repeat writing; an alias
            // without a loaded database only logs a warning.
            if (CanWriteCSV(roll.RollTicket))
            {
                foreach (var alias in aliases)
                {
                    if (m_Databases.TryGetValue(alias, out var database))
                        database.SaveDatabase(roll);
                    else
                        log.Warn("Didn't find database for alias {0}", alias);
                }
            }
            else
            {
                // When the roll may not be written, each loaded database's writer is reset on the
                // queue instead.
                foreach (var alias in aliases)
                {
                    if (m_Databases.TryGetValue(alias, out var database))
                    {
                        m_AsyncEventQueueService.Enqueue(() => { database.ResetWriter(); });
                    }
                }
            }

        }
        /// <summary>
        /// Set when production enters InProduction and consumed by the next roll load, so
        /// ProductionStart databases load once per production start.
        /// </summary>
        bool m_ProductionStart;
        private void OnRollLoad(IStorage obj)
        {
            if (m_ProductionStart)
            {
                m_ProductionStart = false;
                // Runs before the RollChange load; each pass only reloads databases whose LoadOn
                // matches it, except that ZoneCreation is never passed here.
                LoadDatabases(DatabaseLoad.ProductionStart);
            }
            LoadDatabases(DatabaseLoad.RollChange);
        }

        private void OnStateChanged(IProductionState obj, IRollTicketInfo prev)
        {
            // Entering InProduction only arms the flag; the databases themselves load on the
            // following roll load.
            if (obj.Id == ProductionStateID.InProduction)
            {
                m_ProductionStart = true;
                return;
            }
            // Only a move to MakeReady after a production roll finishes the roll.
            if (prev != null && prev.IsProductionRoll && obj.Id == ProductionStateID.MakeReady)
            {
                foreach (var database in m_Databases.Values)
                {
                    // Pending results are discarded here; the returned records are not written.
                    database.ResetCurrentResults();
                    m_AsyncEventQueueService.Enqueue(() => { database.FinishRoll(prev); });
                }
            }
        }

        private void OnZonesChanged(object sender, PropertyChangedEventArgs e)
        {
            Cleanup();
            // If storage configuration is not preinitialized, loading waits for the next
            // ReadyForInspection.
            if (m_StorageService.ConfigPreinitialized)
            {
                LoadDatabases(DatabaseLoad.ZoneCreation);
                m_LoadedAfterChangeWithoutReferenceImage = true;
            }
            else
                m_LoadedAfterChangeWithoutReferenceImage = false;
        }
        /// <summary>
        /// True once databases have been loaded since the last zone change; OnReadyForInspection
        /// uses it to load at most once per change.
        /// </summary>
        bool m_LoadedAfterChangeWithoutReferenceImage;

        private void OnReadyForInspection(object service, ReadyForInspectionEventArgs args)
        {
            if (!m_LoadedAfterChangeWithoutReferenceImage)
            {
                LoadDatabases(DatabaseLoad.ZoneCreation);
                m_LoadedAfterChangeWithoutReferenceImage = true;
            }            
        }

        #endregion IInitializable
        #region IService

        /// <summary>
        /// IService.ServiceType
        /// </summary>
        public ServiceType ServiceType => ServiceType.VDPDatabase;
        #endregion
    }
}
