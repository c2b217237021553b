/*
 * Zone settings for a lookup database: alias, file, output directory, delimiter and escape, data
 * column, occurrence limit, ignore code, and when to load it.
 */
using System.ComponentModel;

namespace TubeContracts.Inspection.Features
{
    public interface IDatabaseZoneSetting : INotifyPropertyChanged
    {
        string DatabaseAlias { get; set; }
        string DatabaseFile { get; set; }
        string OutputDirectory { get; set; }
        string Delimiter { get; set; }
        string Escape { get; set; }
        string DataColumn { get; set; }
        int MaxOccurences { get; set; }
        /// <summary>
        /// MustExist has no setter, so it is not configured directly.
        /// </summary>
        bool MustExist { get; }
        bool AllZonesEqual { get; set; }

        string IgnoreCode { get; set; }
        bool IgnoreIgnoreCode { get; set; }

        DatabaseLoad LoadOn { get; set; }

        IDatabaseZoneSetting GetRegisteredInstance();
    }
}
