/*
 * Auto-waste configuration with change notification: a read-only enabled flag, the mode,
 * activation and skip counts, sample storage and sample distance, and a minimum speed in metres
 * per minute for fast web mode.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
    public interface IAutoWasteSettings:INotifyPropertyChanged
    {
        bool AutoWasteEnabled {get;}
        int ActivationCount { get; set; }
        bool StoreSamples { get; set; }
        int SampleDistance { get; set; }


        AutoWasteMode AutoWasteMode { get; set; }
        int MinFastWebModeSpeed_m_per_min { get; set; }
        int SkipInspectionCount { get; set; }
    }
}
