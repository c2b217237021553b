/*
 * Defines the row that describes one settings change and the CSV writer that appends such rows to
 * a file. A Record can also write itself to an NLog logger. RecordMap sets the column order and
 * headers. CSVFile opens a semicolon-delimited file in append mode and registers the map. It
 * writes a header and a start comment only when the file is new, then writes one line per Write
 * call until it is disposed.
 */
using AuxiliaryFunctions;
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using TubeContracts.IO;

namespace TubeScan
{
    public class RecordMap : CsvHelper.Configuration.ClassMap<Record>
    {
        public RecordMap()
        {
            // Index fixes the column order so new rows line up with a header written earlier; the
            // column headed "PropertyName" holds QualifiedPropertyName, so the raw PropertyName
            // and SelectedSettingsKey have no columns of their own.
            Map(m => m.FileName).Index(0).Name("FileName");
            Map(m => m.QualifiedPropertyName).Index(1).Name("PropertyName");
            Map(m => m.StoreType).Index(2).Name("StoreType");
            Map(m => m.TimeStamp).Index(3).Name("TimeStamp");
            Map(m => m.InProduction).Index(4).Name("InProduction");
            Map(m => m.OldValue).Index(5).Name("OldValue");
            Map(m => m.NewValue).Index(6).Name("NewValue");
            Map(m => m.RepeatCount).Index(7).Name("RepeatCount");
            Map(m => m.RollID).Index(8).Name("RollID");
            Map(m => m.Operator).Index(9).Name("Operator");
            Map(m => m.User).Index(10).Name("User");
            Map(m => m.Description).Index(11).Name("Description");
        }
    }
    public class Record
    {
        public string FileName { get; set; }
        public string PropertyName { get; set; }
        public string SelectedSettingsKey { get; set; }
        /// <summary>
        /// When the changed property is SelectedSettingsKey itself, the name stays bare; otherwise
        /// the key is put in front, e.g. key "B:" and property "Gain" give "B:Gain", and a null key
        /// gives just "Gain".
        /// </summary>
        public string QualifiedPropertyName => PropertyName == nameof(SelectedSettingsKey)
                                             ? PropertyName : SelectedSettingsKey + PropertyName;
        public StoreIn StoreType { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.Now;
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public int RepeatCount { get; set; }
        private string m_RollID;
        public string RollID
        {
            // Outside production the roll ID reads as empty, both in the CSV column and in the
            // NLog message.
            get => InProduction ? m_RollID : string.Empty;
            set => m_RollID = value;
        }
        public string Operator { get; set; }
        /// <summary>
        /// Read once per process, so every Record defaults to the account running the program.
        /// </summary>
        private static string s_User = WindowsIdentity.GetCurrent().Name;
        public string User { get; set; } = s_User;
        public string Description { get; set; }
        public bool InProduction { get; set; }

        /// <summary>
        /// Only two empty strings count as no values; a null compares unequal to string.Empty and
        /// so counts as a value.
        /// </summary>
        public bool ContainsValues => string.Empty != OldValue || string.Empty != NewValue;

        public void Log(NLog.Logger l)
        {
            // Records with a repeat count of zero are not sent to NLog; writing to a CSVFile does
            // not pass through this check.
            if (RepeatCount == 0)
                return;
            var rollID = InProduction ? " of roll " + RollID : string.Empty;
            // With values, the message shows old and new; without, it shows only the property,
            // store type, repeat and roll.
            if (ContainsValues)
                l.Info("{0} ({5}) changed from {1} to {2} at repeat {3}{4}",
                QualifiedPropertyName, OldValue, NewValue, RepeatCount, rollID, StoreType);
            else
                l.Info("{0} ({3}) changed at repeat {1}{2}", QualifiedPropertyName, RepeatCount, rollID, StoreType);
        }
    }
    public class CSVFile : IDisposable
    {
        private CsvHelper.CsvWriter m_SettingsCSVWriter;
        public CSVFile(string file)
        {
            // Checked before the stream opens, because FileMode.Append creates a missing file.
            bool exists = File.Exists(file);
            // FileShare.ReadWrite lets other processes open the file while it is held, and
            // AutoFlush pushes each write through at once.
            var csvWriter = new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };

            var configuration = CultureInfo.InvariantCulture;
            var csvConfiguration = new CsvConfiguration(configuration)
            {
                SanitizeForInjection = false,
                ShouldQuote = args =>
                {
                    // Every field is quoted, whatever its content.
                    return true;
                },
                Delimiter = ";",
                TrimOptions = TrimOptions.None
            };
            m_SettingsCSVWriter = new CsvWriter(csvWriter, csvConfiguration);

            // Must come before WriteHeader and WriteRecord so both use RecordMap's columns.
            m_SettingsCSVWriter.Context.RegisterClassMap<RecordMap>();

            // An existing file just receives further rows under its old header.
            if (!exists)
            {
                m_SettingsCSVWriter.WriteHeader<Record>();
                m_SettingsCSVWriter.NextRecord();
                m_SettingsCSVWriter.WriteComment($"Settings log started at {DateTime.Now} with version {nqTubeScanVersion.TubeScanVersion}");
                m_SettingsCSVWriter.NextRecord();
            }
        }
        public void Dispose()
        {
            // Clearing the field lets Dispose run more than once and makes later Flush calls do
            // nothing; Write has no such guard and must not follow Dispose.
            if (m_SettingsCSVWriter != null)
            {
                m_SettingsCSVWriter.Dispose();
                m_SettingsCSVWriter = null;
            }
        }

        public void Flush()
        {
            if (m_SettingsCSVWriter != null)
            {
                m_SettingsCSVWriter.Flush();
            }
        }

        public void Write(Record rec)
        {
            // NextRecord ends the row; without it the next record would continue on the same line.
            m_SettingsCSVWriter.WriteRecord(rec);
            m_SettingsCSVWriter.NextRecord();
        }
    }
}
