using System.ComponentModel;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// How the distance monitoring results are written as CSV: every measurement, in the folder
    /// CsvTag below the results directory.
    /// </summary>
    public class DistanceMonitoringCsvWriterSettings : ICsvResultWriterSettings
    {
        public static DistanceMonitoringCsvWriterSettings Instance { get; } = new DistanceMonitoringCsvWriterSettings();

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public InspectionResultFileEntryFrequency CsvEntryFrequency => InspectionResultFileEntryFrequency.AllMeasurements;

        public string CsvTag => "DistanceMonitoring";

        public int CsvMaximumNumberOfZones => int.MaxValue;

        public bool FlushEachLine => false;
    }
}
