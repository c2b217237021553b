using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AuxiliaryFunctions.IO;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace Brilato.Core.Inspection
{
    /// <summary>
    /// Writes the per-repeat results of one inspection feature to a CSV file
    /// ResultsDirectory\&lt;CsvTag&gt;\&lt;job&gt;_&lt;date-time&gt;.csv, separated by ';'. The header holds the
    /// fixed columns and then the dynamic columns once per zone. Which entries are written follows
    /// the settings' CsvEntryFrequency: defects always (unless Disabled), good repeats every n-th.
    /// </summary>
    public class CsvFileWriter : IDisposable
    {
        private const string Separator = ";";
        private readonly ICsvResultWriterSettings m_settings;
        private readonly string m_header;
        private readonly object m_lock = new object();
        private StreamWriter m_writer;
        private int m_goodCount;

        public CsvFileWriter(ICsvResultWriterSettings settings, List<string> fixedColumns, List<string> dynamicColumns, int numberOfZones)
        {
            m_settings = settings;
            var columns = new List<string>(fixedColumns);
            for (var i = 0; i < numberOfZones; i++)
            {
                columns.AddRange(dynamicColumns);
            }
            m_header = string.Join(Separator, columns);
            Reset();
        }

        public static string ResultsDirectory => Directories.PathResults;

        /// <summary>
        /// True while a job is loaded; results of no job get no file of their own.
        /// </summary>
        public static bool IsValidJob => (Services[ServiceType.Storage] as IStorageService)?.JobIsLoaded == true;

        /// <summary>
        /// Deletes the CSV files in <paramref name="directory"/> that hold no entry below the header.
        /// Files still open elsewhere are left.
        /// </summary>
        public static void CleanUpDirectory(string directory)
        {
            if (!Directory.Exists(directory))
                return;

            foreach (var file in Directory.GetFiles(directory, "*.csv"))
            {
                try
                {
                    if (File.ReadLines(file).Skip(1).All(string.IsNullOrEmpty))
                        File.Delete(file);
                }
                catch (IOException)
                {
                }
            }
        }

        public void WriteEntry(string line, bool isDefect)
        {
            lock (m_lock)
            {
                if (m_writer == null || !IsEntryDue(isDefect))
                    return;

                m_writer.WriteLine(line);
                if (m_settings.FlushEachLine)
                    m_writer.Flush();
            }
        }

        /// <summary>
        /// Closes the current file and starts a new one with the header, e.g. for a new roll.
        /// </summary>
        public void Reset()
        {
            lock (m_lock)
            {
                CloseFile();
                m_goodCount = 0;
                if (m_settings.CsvEntryFrequency == InspectionResultFileEntryFrequency.Disabled)
                    return;

                var directory = Path.Combine(ResultsDirectory, m_settings.CsvTag);
                Directory.CreateDirectory(directory);
                var stream = new FileStream(Path.Combine(directory, FileName()), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                m_writer = new StreamWriter(stream, Encoding.UTF8);
                m_writer.WriteLine(m_header);
                m_writer.Flush();
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                CloseFile();
            }
        }

        /// <summary>
        /// Defects are always due; of the good repeats the first and then every n-th is.
        /// </summary>
        private bool IsEntryDue(bool isDefect)
        {
            int everyNthGood;
            switch (m_settings.CsvEntryFrequency)
            {
                case InspectionResultFileEntryFrequency.AllMeasurements: everyNthGood = 1; break;
                case InspectionResultFileEntryFrequency.HalfOfGoods: everyNthGood = 2; break;
                case InspectionResultFileEntryFrequency.ThirdOfGoods: everyNthGood = 3; break;
                case InspectionResultFileEntryFrequency.QuarterOfGoods: everyNthGood = 4; break;
                case InspectionResultFileEntryFrequency.FifthOfGoods: everyNthGood = 5; break;
                case InspectionResultFileEntryFrequency.TenthOfGoods: everyNthGood = 10; break;
                case InspectionResultFileEntryFrequency.DefectsOnly: return isDefect;
                default: return false;
            }

            if (isDefect)
                return true;

            return m_goodCount++ % everyNthGood == 0;
        }

        private static string FileName()
        {
            var jobName = (Services[ServiceType.Storage] as IStorageService)?.CurrentJobName;
            var name = string.IsNullOrEmpty(jobName) ? "" : string.Join("_", jobName.Split(Path.GetInvalidFileNameChars())) + "_";
            return $"{name}{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fff}.csv";
        }

        private void CloseFile()
        {
            m_writer?.Dispose();
            m_writer = null;
        }
    }
}
