/*
 * Checks codes read during production against a list of expected codes loaded from one CSV column,
 * and records every checked result for output files. LoadFile fills m_InputCodes once; AddResult
 * then looks up each read code under m_Lock, flags empty, unknown, zone-mismatched and reused
 * codes, and calls a defect callback when any flag is set. RepeatInspected appends each inspected
 * repeat's results to a per-roll file through a writer that stays open until the roll changes or
 * FinishRoll or ResetWriter closes it. SaveDatabase rewrites all results into one production file.
 * Behaviour switches are copied from the settings object and kept current through its
 * PropertyChanged event.
 */
using AuxiliaryFunctions;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeResources;
using TubeSystem.Objects.Storage;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace JalbeNix.VDPDatabase
{
    /// <summary>
    /// Records which roll, repeat and zone first used a code; RepeatIndex -1, as in Empty, marks a
    /// code not yet seen, and Zones accumulates the zone-type bits of the reads that share it.
    /// </summary>
    internal struct RepeatInfo
    {
        public static readonly RepeatInfo Empty = new RepeatInfo { RepeatIndex = -1 };
        public string RollId;
        public int RepeatIndex;
        public int ZoneId;
        public ZoneTypes Zones;
        public bool InUse(ZoneTypes zone)
        {
            return RepeatIndex >= 0 && (Zones & zone) != 0;
        }
        public bool InUse()
        {
            return RepeatIndex >= 0;
        }
        /// <summary>
        /// Partners are reads with the same repeat, zone ID and roll; zone type is not compared, so
        /// different zone types of one zone can share a code.
        /// </summary>
        public bool IsPartner(RepeatInfo other)
        {
            return (this.RepeatIndex == other.RepeatIndex && this.ZoneId == other.ZoneId && this.RollId == other.RollId);
        }
    }
    public class RepeatDatabase
    {
        private string[] m_InputHeaders;
        private string m_DataColumn;
        private readonly static NLog.Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by RepeatInspected and GetRecords so both files list results in the same order.
        /// </summary>
        private readonly static VDPResultCompare s_ResultCompare = new VDPResultCompare();

        public bool MustExist { get; set; } = true;
        public string IgnoreCode { get; set; } = string.Empty;

        /// <summary>
        /// Guards the code dictionaries, the result lists and m_ZoneValues in AddResult, AddRange
        /// and GetRecords.
        /// </summary>
        private object m_Lock = new object();
        /// <summary>
        /// Expected codes from the input file, each mapped to the first read that used it.
        /// </summary>
        private Dictionary<string, RepeatInfo> m_InputCodes = new Dictionary<string, RepeatInfo>();
        /// <summary>
        /// Codes that were read but are absent from the input file; they are tracked the same way,
        /// so a repeated unknown code is still reported as read too often.
        /// </summary>
        private Dictionary<string, RepeatInfo> m_UnknownCodes = new Dictionary<string, RepeatInfo>();

        private List<IVDPResult> m_AllRepeatResults = new List<IVDPResult>();
        private List<IVDPResult> m_CurrentRepeatResults = new List<IVDPResult>();
        /// <summary>
        /// Code seen per zone ID in the current repeat, or under key 0 for all zones when
        /// AllZonesEqual is set; it is cleared when the current results are reset or cleared.
        /// </summary>
        private Dictionary<int, string> m_ZoneValues = new Dictionary<int, string>();
        private EnvironmentStringReplacer m_ReplacementService =
            ServiceRegistry.ServiceExtensions.Services[ServiceType.Replacement] as EnvironmentStringReplacer;

        private IStorageService m_StorageService =
            ServiceRegistry.ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

        private IStatusMessageService m_StatusMessageService =
            ServiceRegistry.ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;

        private IDatabaseZoneSetting m_Settings;
        /// <summary>
        /// Open writer for the per-roll results file, belonging to the roll in m_CSVWriterRollId.
        /// </summary>
        private CsvWriter m_CSVWriter;
        private string m_CSVWriterRollId;

        public RepeatDatabase(IDatabaseZoneSetting settings)
        {

            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            m_Settings = settings;
            // Only MustExist, AllZonesEqual, IgnoreCode and IgnoreIgnoreCode are copied and kept
            // in sync; other settings, such as Delimiter or DataColumn, are read from m_Settings
            // each time they are used.
            m_Settings.PropertyChanged += OnSettingsChanged;
            MustExist = m_Settings.MustExist;
            AllZonesEqual = m_Settings.AllZonesEqual;
            IgnoreCode = m_Settings.IgnoreCode;
            IgnoreIgnoreCode = m_Settings.IgnoreIgnoreCode;
        }

        private void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // nameof yields the bare property name, which matches the name DatabaseConnection
                // sends via CallerMemberName.
                case nameof(m_Settings.MustExist):
                    MustExist = m_Settings.MustExist;
                    break;
                case nameof(m_Settings.AllZonesEqual):
                    AllZonesEqual = m_Settings.AllZonesEqual;
                    break;
                case nameof(m_Settings.IgnoreIgnoreCode):
                    IgnoreIgnoreCode = m_Settings.IgnoreIgnoreCode;
                    break;
                case nameof(m_Settings.IgnoreCode):
                    IgnoreCode = m_Settings.IgnoreCode;
                    break;
                default:
                    break;
            }
        }

        public bool Loaded
        {
            get;
            private set;
        }

        public void LoadFile()
        {
            // Loads only once; a blank file name returns without setting Loaded, so a later call
            // retries once a file is configured, and an exception also leaves Loaded false.
            if (!Loaded)
            {
                string fileName = InputFileName;
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return;
                }
                using (var fs = new StreamReader(fileName))
                {
                    // An empty Escape setting falls back to a double quote; the first row is
                    // treated as the header.
                    var fa = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = m_Settings.Delimiter,
                        Escape = m_Settings.Escape.Length > 0 ? m_Settings.Escape[0] : '"',
                        HasHeaderRecord = true
                    };
                    using (var csv = new CsvReader(fs, fa))
                    {
                        // Read followed by ReadHeader consumes the header row so its names can be
                        // checked before any data row is read.
                        if (!csv.Read())
                        {
                            throw new ArgumentException("Couldn't read CSV Header");
                        }
                        csv.ReadHeader();
                        m_DataColumn = m_Settings.DataColumn;
                        m_InputHeaders = csv.Context.Reader.HeaderRecord;
                        if (!m_InputHeaders.Contains(m_DataColumn))
                        {
                            throw new ArgumentException($"File doesn't contain required data column '{m_DataColumn}'");
                        }
                        // GetRecords is lazy, so AddRange must consume the records while the
                        // reader and the file are still open.
                        var records = csv.GetRecords<dynamic>();
                        AddRange(records, m_Settings.DataColumn);
                    }
                }
                Loaded = true;
            }
        }

        public void SaveDatabase(TubeSystem.Objects.Storage.RollStorageEventArgs rollInfo)
        {
            // A null roll ticket throws here, before the try, and reaches the caller.
            string writeFile = GetOutputDatabasePrefix(rollInfo.RollTicket) + "_ProductionResults.csv";
            string directory = Path.GetDirectoryName(writeFile);
            try
            {
                // Nothing is written, and no directory is created, until at least one result
                // exists; an existing file is overwritten with every result recorded so far.
                if (m_AllRepeatResults.Count > 0)
                {
                    System.IO.Directory.CreateDirectory(directory);

                    using (var fs = new StreamWriter(writeFile))
                    {
                        using (var csv = new CsvWriter(fs, CultureInfo.InvariantCulture, false))
                        {
                            csv.Context.RegisterClassMap<VDPRecordMapWithRollID>();
                            csv.WriteRecords(GetRecords());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are shown to the user and logged but not rethrown.
                m_StatusMessageService.PopupMessage(string.Format(UserMessages.UNABLE_TO_SAVE_VDP_DATABASE, m_Settings.DatabaseAlias, directory, e.Message));
                log.Warn(e, "Couldn't save database {0} to directory {1}", m_Settings.DatabaseAlias, directory);
            }
        }

        public string InputFileName
        {
            get
            {
                // Environment placeholders in the configured path are expanded when the
                // replacement service is registered; otherwise the raw path is used.
                if (m_ReplacementService != null)
                {
                    return m_ReplacementService.Replace(m_Settings.DatabaseFile);
                }
                return m_Settings.DatabaseFile;
            }
        }

        public VDPAddResult AddResult(IVDPResult result, Action onDefect)
        {
            // When IgnoreIgnoreCode is set, a read equal to IgnoreCode is skipped entirely: it is
            // not recorded, its DatabaseResult is not set and onDefect is not called.
            if(IgnoreIgnoreCode && result.Data == IgnoreCode)
            {
                return VDPAddResult.Success;
            }
            // Built outside the lock; it is stored as the code's first use when no zone has used
            // the code yet.
            RepeatInfo ri = new RepeatInfo
            {
                RepeatIndex = result.Repeat,
                RollId = result.RollTicket.RollUniqueID,
                ZoneId = result.ID,
                Zones = result.ZoneType
            };
            // Starts with the expected codes and switches to the unknown set when the code is not
            // expected, so later writes go to the matching dictionary.
            var codes = m_InputCodes;
            lock (m_Lock)
            {
                // Recorded before any check, so empty and defective reads still appear in the
                // output files.
                Add(result);

                try
                {
                    result.DatabaseResult = VDPAddResult.Success;

                    // An empty read returns early; the finally block still runs and, because
                    // EmptyCode was added, calls onDefect.
                    if (string.IsNullOrWhiteSpace(result.Data))
                    {
                        result.DatabaseResult |= VDPAddResult.EmptyCode;
                        return result.DatabaseResult;
                    }

                    RepeatInfo value;
                    if (!codes.TryGetValue(result.Data, out value))
                    {
                        codes = m_UnknownCodes;
                        // MustExist only decides whether an unknown code is flagged; the code is
                        // still tracked for reuse.
                        if (MustExist)
                        {
                            result.DatabaseResult |= VDPAddResult.UnknownCode;
                        }
                        if (!m_UnknownCodes.TryGetValue(result.Data, out value))
                        {
                            value = RepeatInfo.Empty;
                        }
                    }
                    // In this mode every zone must read the value first recorded under key 0 in
                    // the current repeat, and a code may reappear in any zone of the repeat that
                    // first used it. Example: code A first read in repeat 3 is stored; another
                    // zone in repeat 3 reading A passes, while repeat 4 reading A is flagged
                    // ReadTooOften. Roll ID is not compared here.
                    if (AllZonesEqual)
                    {
                        string previous;
                        if (m_ZoneValues.TryGetValue(0, out previous))
                        {
                            if(result.Data != previous)
                            {
                                result.DatabaseResult |= VDPAddResult.NotIdentical;
                            }
                        }
                        else
                        {
                            m_ZoneValues.Add(0,result.Data);
                        }
                        if (value.InUse())
                        {
                            if (value.RepeatIndex != result.Repeat)
                            {
                                result.DatabaseResult |= VDPAddResult.ReadTooOften;
                            }
                        }
                        else
                        {
                            codes[result.Data] = ri;
                        }
                    }
                    else
                    {
                        // Each zone ID must keep reading the value it first read since the last
                        // reset.
                        string previous;
                        if (m_ZoneValues.TryGetValue(ri.ZoneId, out previous))
                        {
                            if (result.Data != previous)
                            {
                                result.DatabaseResult |= VDPAddResult.NotIdentical;
                            }
                        }
                        else
                        {
                            m_ZoneValues.Add(ri.ZoneId, result.Data);
                        }
                        // Flagged when a zone type already recorded for this code overlaps the
                        // current one.
                        if (value.InUse(result.ZoneType))
                        {
                            result.DatabaseResult |= VDPAddResult.ReadTooOften;
                        }
                        else if (value.InUse(~result.ZoneType)) //Other zone in use
                        {
                            // A partner read adds its zone-type bit; RepeatInfo is a struct, so
                            // the changed copy must be written back to the dictionary. Example:
                            // two zone types of zone 5 in repeat 3 both pass and their bits are
                            // combined, while the same code read in zone 6 is flagged.
                            if (value.IsPartner(ri))
                            {
                                value.Zones |= result.ZoneType;
                                codes[result.Data] = value;
                            }
                            else
                            {
                                result.DatabaseResult |= VDPAddResult.ReadTooOften;
                            }
                        }
                        else
                        {
                            // No zone has used the code yet, so this read becomes its first use.
                            codes[result.Data] = ri;
                        }
                    }
                    return result.DatabaseResult;
                }
                finally
                {
                    // Runs on every return path inside the lock, so the callback fires for any
                    // added flag, including EmptyCode.
                    if (result.DatabaseResult != VDPAddResult.Success)
                    {
                        onDefect?.Invoke();
                    }
                }
            } // lock
        }

        /// <summary>
        /// m_AllRepeatResults feeds the production file and GetRecords; m_CurrentRepeatResults
        /// collects the current repeat until it is reset.
        /// </summary>
        private void Add(IVDPResult result)
        {
            m_AllRepeatResults.Add(result);
            m_CurrentRepeatResults.Add(result);
        }

        /// <summary>
        /// Hands the collected list to the caller and starts a new one, so later reads do not
        /// change the returned list; zone values are cleared so the next repeat sets its own
        /// reference codes.
        /// </summary>
        public List<IVDPResult> ResetCurrentResults()
        {
            var r = m_CurrentRepeatResults;
            m_CurrentRepeatResults = new List<IVDPResult>();

            m_ZoneValues.Clear();
            return r;
        }
        /// <summary>
        /// Discards the current repeat's results and zone values without returning them; the
        /// results stay in m_AllRepeatResults.
        /// </summary>
        public void ClearCurrentResults()
        {
            m_CurrentRepeatResults.Clear();
            m_ZoneValues.Clear();
        }

        /// <summary>
        /// The next RepeatInspected call reopens the roll file in append mode.
        /// </summary>
        public void ResetWriter()
        {
            if (m_CSVWriter != null)
            {
                m_CSVWriter.Dispose();
                m_CSVWriter = null;
            }
        }

        /// <summary>
        /// Closes the writer only when it belongs to the finished roll.
        /// </summary>
        public void FinishRoll(IRollTicketInfo roll)
        {
            if (roll.RollUniqueID == m_CSVWriterRollId && m_CSVWriter != null)
            {
                m_CSVWriter.Dispose();
                m_CSVWriter = null;
            }
        }

        public void RepeatInspected(IRegisteredRepeat repeat, IInspectionResult inspectionResult, List<IVDPResult> repeatsToWrite)
        {
            if (repeatsToWrite.Count > 0)
            {
                try
                {
                    // A writer belongs to one roll; results from another roll close it, and the
                    // block below opens that roll's file.
                    if (repeat.RepeatSettings.RollTicket.RollUniqueID != m_CSVWriterRollId)
                    {
                        if (m_CSVWriter != null)
                        {
                            m_CSVWriter.Dispose();
                            m_CSVWriter = null;
                        }
                    }
                    if (m_CSVWriter == null)
                    {
                        string writeFile = GetOutputDatabasePrefix(repeat.RepeatSettings.RollTicket) + "_RollResults.csv";
                        m_CSVWriterRollId = repeat.RepeatSettings.RollTicket.RollUniqueID;
                        Directory.CreateDirectory(Path.GetDirectoryName(writeFile));
                        // Checked before the StreamWriter creates the file, so the header is
                        // written only for a new file and an existing one is appended to;
                        // leaveOpen false makes disposing the CsvWriter close the file.
                        bool newFile = !File.Exists(writeFile);
                        m_CSVWriter = new CsvWriter(new StreamWriter(writeFile, true), CultureInfo.InvariantCulture, false);
                        m_CSVWriter.Context.RegisterClassMap<VDPRecordMapWithoutRollID>();
                        if (newFile)
                        {
                            m_CSVWriter.WriteHeader<VDPRecord>();
                            m_CSVWriter.NextRecord();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Opening failures are only logged; the loop below still runs and logs each
                    // record that cannot be written.
                    log.Warn(e, "Couldn't create csv for database {0}", m_Settings.DatabaseAlias);
                }
                // The defect matrix is read only after the inspection's asynchronous work has
                // finished.
                inspectionResult.WaitForAsyncOperationsToBeFinsished();
                var dm = inspectionResult.DefectMatrix;
                var types = dm.DefectTypes;
                // Defect types and lanes come from this repeat's matrix and are shared by every
                // record written for it.
                string lanes = ListBits(dm.GetDefectMask().LaneMask);

                foreach (var result in repeatsToWrite.OrderBy(x => x, s_ResultCompare))
                {
                    // Stored on the result so GetRecords later reports the same defects in the
                    // production file.
                    result.DefectMatrix = dm;
                    try
                    {
                        m_CSVWriter.WriteRecord(new VDPRecord(types, lanes, result));
                        m_CSVWriter.NextRecord();
                    }
                    catch(Exception e)
                    {
                        log.Warn(e, "Couldn't write record to csv for database {0}", m_Settings.DatabaseAlias);
                    }
                }
            }
        }

        /// <summary>
        /// Lane indexes are zero-based but listed one-based, e.g. set lanes 0, 2 and 5 give
        /// "1,3,6"; a mask with no set lanes gives an empty string.
        /// </summary>
        public static string ListBits(LaneType mask)
        {
            return string.Join(",", mask.SetLanes.Select(i => (i + 1).ToString()));
        }
        
        /// <summary>
        /// Builds a sorted list under the lock, so the caller can enumerate it while AddResult
        /// keeps adding results.
        /// </summary>
        public IEnumerable<VDPRecord> GetRecords()
        {
            lock (m_Lock)
            {
                List<VDPRecord> records = new List<VDPRecord>(m_AllRepeatResults.Count);
                foreach (var result in m_AllRepeatResults.OrderBy(x => x, s_ResultCompare))
                {
                    records.Add(GetRecord(result));
                }
                return records;
            }
        }
        /// <summary>
        /// Builds the directory and base name shared by every output file; each caller appends its
        /// own suffix.
        /// </summary>
        private string GetOutputDatabasePrefix(IRollTicket rollTicket)
        {
            if (rollTicket is null)
            {
                throw new ArgumentNullException(nameof(rollTicket));
            }
            var rollInfo = new TubeSystem.Objects.Storage.RollStorageEventArgs(rollTicket);
            // The roll storage directory is the default; a non-blank OutputDirectory setting
            // replaces it after placeholder expansion.
            string directory = rollInfo.Directory;
            if (!string.IsNullOrWhiteSpace(m_Settings.OutputDirectory))
            {
                directory = m_ReplacementService.Replace(m_Settings.OutputDirectory);
            }
            string databaseFixed = Path.GetFileNameWithoutExtension(m_ReplacementService.Replace(m_Settings.DatabaseFile));
            string rollFixed = rollInfo.RollName;
            // A roll name of "-" is replaced by the roll number and unique ID, e.g. 12_abc.
            if (rollFixed == "-")
            {
                rollFixed = rollTicket.RollNumber + "_" + rollTicket.RollUniqueID;
            }
            // Avoids repeating names. A roll named R12_codes with database codes gives R12_codes.
            // Database R12_codes with roll R12 keeps R12_codes. Database codes with roll R12 gives
            // codes_R12, which becomes codes_R12_ followed by the alias.
            if (rollFixed.Contains(databaseFixed))
            {
                databaseFixed = rollFixed;
            }
            else if (!databaseFixed.Contains(rollFixed))
            {
                databaseFixed = databaseFixed + "_" + rollFixed;
            }
            return Path.Combine(directory, databaseFixed + "_" + m_Settings.DatabaseAlias);
        }

        /// <summary>
        /// A result without a defect matrix, for example one not yet passed through
        /// RepeatInspected, is written as NoDefect with no lanes.
        /// </summary>
        private static VDPRecord GetRecord(IVDPResult vdp)
        {
            InspectionDefectType type;
            string badDots;
            if (vdp.DefectMatrix == null)
            {
                type = InspectionDefectType.NoDefect;
                badDots = string.Empty;
            }
            else
            {
                type = vdp.DefectMatrix.DefectTypes;
                badDots = ListBits(vdp.DefectMatrix.GetDefectMask().LaneMask);
            }
            return new VDPRecord(type, badDots, vdp);
        }
        private void AddRange(IEnumerable<dynamic> records, string codeColumn)
        {
            AddRange(RecordsToColumn(records, codeColumn));
        }
        /// <summary>
        /// Each dynamic record is read as a dictionary of column name to value; a record that lacks
        /// the column or holds null there counts as an error.
        /// </summary>
        private IEnumerable<string> RecordsToColumn(IEnumerable<dynamic> records, string codeColumn)
        {
            List<string> data = new List<string>();
            int errors = 0;
            foreach (dynamic record in records)
            {
                try
                {
                    string code = (record as IDictionary<string, object>)[codeColumn].ToString();
                    data.Add(code);
                }
                catch (Exception e)
                {
                    // Only the first failure is logged, and any failure aborts the load before a
                    // single code is added.
                    if (errors == 0)
                    {
                        log.Info(e, "Error loading record: {0}", e.Message);
                    }
                    errors++;
                }
            }
            if (errors > 0)
            {
                throw new ArgumentException($"Couldn't load {errors} records");
            }
            return data;
        }

        /// <summary>
        /// Keeps the first occurrence of each code, marked as unused; later copies are collected as
        /// duplicates.
        /// </summary>
        internal void AddRange(IEnumerable<string> records)
        {
            var duplicates = new List<string>();
            lock (m_Lock)
            {
                foreach (string record in records)
                {
                        if (m_InputCodes.ContainsKey(record))
                        {
                            duplicates.Add(record);
                        }
                        else
                        {
                            m_InputCodes.Add(record, RepeatInfo.Empty);
                        }
                }
            }
            // Duplicates are appended, outside the lock, to a file named after the roll currently
            // in storage; write failures are only logged and the load continues.
            if (duplicates.Count > 0)
            {
                RollStorageEventArgs rollInfo = m_StorageService.RollStorage.Info as RollStorageEventArgs;
                string writeFile = GetOutputDatabasePrefix(rollInfo.RollTicket) + "_DuplicateInputs.csv";
                string directory = Path.GetDirectoryName(writeFile);
                try
                {
                    Directory.CreateDirectory(directory);
                    // A header row is written only when the file does not exist yet.
                    CsvConfiguration fa = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        HasHeaderRecord = !File.Exists(writeFile)
                    };
                    using (var fs = new StreamWriter(writeFile, true))
                    {
                        using (var csv = new CsvWriter(fs, fa))
                        {
                            csv.WriteRecords(duplicates.Select(x => new
                            {
                                Duplicates = x
                            }));
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn(e, "Couldn't write duplicate inputs file");
                }
            }
        }

        /// <summary>
        /// Mirrored from the settings; AddResult reads it to choose between the shared-value check
        /// and the per-zone check.
        /// </summary>
        public bool AllZonesEqual
        {
            get;
            set;
        }

        public bool IgnoreIgnoreCode
        {
            get;
            set;
        }

        /// <summary>
        /// Orders by roll number, then repeat, zone ID and zone type; null sorts first and the same
        /// reference compares equal.
        /// </summary>
        private class VDPResultCompare : IComparer<IVDPResult>
        {
            public int Compare(IVDPResult x, IVDPResult y)
            {
                if( x == y)
                {
                    return 0;
                }
                if( x == null )
                {
                    return -1;
                }
                if(y == null )
                {
                    return 1;
                }
                int c = x.RollTicket.RollNumber - y.RollTicket.RollNumber;
                if(c != 0)
                {
                    return c;
                }
                c = x.Repeat - y.Repeat;
                if(c != 0)
                {
                    return c;
                }
                c = x.ID - y.ID;
                if( c != 0)
                {
                    return c;
                }
                return (int)x.ZoneType - (int)y.ZoneType;
            }
        }
    }
}
