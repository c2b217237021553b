/*
 * Display and behaviour settings for the defect queue, with change notification. Colours come in
 * two forms: RewoundColor and CameraPositionColor are WPF Colors, while the other colour
 * properties are strings that consumers must parse. Window placement, refresh interval, visible
 * web ranges, flow direction and control lengths sit beside flags that choose what the queue
 * shows.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
    public interface IDefectQueueSettings : INotifyPropertyChanged
    {
        string RepeatColor { get; set; }
        Color RewoundColor { get; set; }
        string DefectColorWithinTargetDistance { get; set; }
        string DefectColorOutsideTargetDistance { get; set; }
        Color CameraPositionColor { get; set; }
        string TargetPositionColor{ get; set; }
        string BackgroundColor { get; set; }
        string SelectedColor { get; set; }
        string DirectionArrowColor { get; set; }

        int LastWindowPosLeft { get; set; }
        int LastWindowPosTop { get; set; }
        int IntervalInMs { get; set; }
        double VisibleWebRange { get; set; }
        FlowDirections FlowDirection { get; set; }
        int ControlLengthInWebDirection { get; set; }
        int ControlLengthInLateralDirection { get; set; }
        int CorrectionThresold { get; set; }
        /// <summary>
        /// InspectionEnabled, TeachingEnabled, the three Minimized values and
        /// StripedBitmapRingBufferLines can only be read through this interface.
        /// </summary>
        bool InspectionEnabled { get; }
        int MinimizedLeft{ get; }
        int MinimizedTop { get; }
        int MinimizedWidth { get; }

        bool TeachingEnabled { get; }
        bool Show { get; set; }
        UsedDefectQueue UsedQueue { get; set; }
        long StripedBitmapRingBufferLines { get; }

        bool ShowDefectOnTarget { get; set; }
        bool ShowNextDefectToBePlaced { get; set; }
        double VisibleWebRangeBeforeCamera { get; set; }
        bool ShowRepeatID { get;  set; }
        bool RemoveRewoundDefects { get;  set; }

        /// <summary>
        /// Being a nullable bool, this can also hold no value at all, which Show cannot.
        /// </summary>
        [Obsolete("Use Show instead")]
        bool? UsePlacementQueue { get; set; }
        bool ShowNotFlashedStripesCount { get; set; }
    }
}
