/*
 * Roll map display and writing options, all settable. Because the interface inherits
 * INotifyPropertyChanged, bound views can react when an implementation raises change
 * notifications. RollmapDirection and LaneArrangement are plain strings, so any check on their
 * values falls to the implementation or its consumers.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;  
   
    public interface IRollMapSettings : INotifyPropertyChanged
    {
        string RollmapDirection { get; set; }

        bool AutoFullScaleEnabledOnStartUp { get; set; }

        int AutoFullScaleMaximumNumberOfDefects { get; set; }

        double UserPreferredRepeatWidthInScreenPixel { get; set; }

        int FlushIntervalSeconds { get; set; }

        bool ShowCameraErrors { get; set; }

        bool HideWebDisplacementIndicator { get; set; }

        string LaneArrangement { get; set; }

        int MinimumUpdateIntervalInMilliseconds { get; set; }

        int MinimumVisualDefectSize { get; set; }

        bool IconizeOnInspectionOff { get; set; }

        bool UseDynamicRollMap { get; set; }

        bool ShowFeaturesOnDefectLanes { get; set; }

        bool ShowBookmarkInfo { get; set; }

        bool AsyncRollmapWriting { get; set; }
    }
}
