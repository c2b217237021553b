/*
 * Read-only CSV writer settings: entry frequency, tag, zone limit and per-line flushing, with
 * change notification.
 */
using System.ComponentModel;
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface ICsvResultWriterSettings : INotifyPropertyChanged
    {
        InspectionResultFileEntryFrequency CsvEntryFrequency { get; }

        string CsvTag { get; }
        int CsvMaximumNumberOfZones { get; }
        bool FlushEachLine { get; }
    }
}
