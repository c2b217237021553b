/*
 * Holds machine-wide roll map options: the map direction and lane arrangement as text, automatic
 * full scale at start-up with a defect limit, a preferred repeat width on screen, flush and update
 * intervals, a minimum visible defect size, and switches for camera errors, the web displacement
 * indicator, iconizing, a dynamic map, features on defect lanes, bookmark info and asynchronous
 * writing. It is marked for the System store and answers for the single RollMap key. Every
 * property is a backing field behind SetProperty; nothing here validates or derives a value.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Display and behaviour of the roll map.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class RollMapSettings : NotifyPropertyChanged, ISettings, IRollMapSettings
    {
        /// <summary>
        /// Built anew on each read with one key, matching the single IRollMapSettings interface.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.RollMap };

        /// <summary>
        /// The direction is free text, not an enum, so any string, empty or null included, is
        /// stored as given and its meaning is left to the code that reads it.
        /// </summary>
        private string m_RollmapDirection;
        public string RollmapDirection { get { return m_RollmapDirection; } set { SetProperty(ref m_RollmapDirection, value); } }
        private bool m_AutoFullScaleEnabledOnStartUp;
        public bool AutoFullScaleEnabledOnStartUp { get { return m_AutoFullScaleEnabledOnStartUp; } set { SetProperty(ref m_AutoFullScaleEnabledOnStartUp, value); } }
        private int m_AutoFullScaleMaximumNumberOfDefects;
        public int AutoFullScaleMaximumNumberOfDefects { get { return m_AutoFullScaleMaximumNumberOfDefects; } set { SetProperty(ref m_AutoFullScaleMaximumNumberOfDefects, value); } }
        private double m_UserPreferredRepeatWidthInScreenPixel;
        public double UserPreferredRepeatWidthInScreenPixel { get { return m_UserPreferredRepeatWidthInScreenPixel; } set { SetProperty(ref m_UserPreferredRepeatWidthInScreenPixel, value); } }
        /// <summary>
        /// The two timing values use different units: this one is in seconds, the minimum update
        /// interval further down is in milliseconds, and both accept zero or negative values
        /// unchanged.
        /// </summary>
        private int m_FlushIntervalSeconds;
        public int FlushIntervalSeconds { get { return m_FlushIntervalSeconds; } set { SetProperty(ref m_FlushIntervalSeconds, value); } }
        private bool m_ShowCameraErrors;
        public bool ShowCameraErrors { get { return m_ShowCameraErrors; } set { SetProperty(ref m_ShowCameraErrors, value); } }
        private bool m_HideWebDisplacementIndicator;
        public bool HideWebDisplacementIndicator { get { return m_HideWebDisplacementIndicator; } set { SetProperty(ref m_HideWebDisplacementIndicator, value); } }
        /// <summary>
        /// Like the direction, the lane arrangement is kept as unparsed text.
        /// </summary>
        private string m_LaneArrangement;
        public string LaneArrangement { get { return m_LaneArrangement; } set { SetProperty(ref m_LaneArrangement, value); } }
        private int m_MinimumUpdateIntervalInMilliseconds;
        public int MinimumUpdateIntervalInMilliseconds { get { return m_MinimumUpdateIntervalInMilliseconds; } set { SetProperty(ref m_MinimumUpdateIntervalInMilliseconds, value); } }
        private int m_MinimumVisualDefectSize;
        public int MinimumVisualDefectSize { get { return m_MinimumVisualDefectSize; } set { SetProperty(ref m_MinimumVisualDefectSize, value); } }
        private bool m_IconizeOnInspectionOff;
        public bool IconizeOnInspectionOff { get { return m_IconizeOnInspectionOff; } set { SetProperty(ref m_IconizeOnInspectionOff, value); } }
        private bool m_UseDynamicRollMap;
        public bool UseDynamicRollMap { get { return m_UseDynamicRollMap; } set { SetProperty(ref m_UseDynamicRollMap, value); } }
        private bool m_ShowFeaturesOnDefectLanes;
        public bool ShowFeaturesOnDefectLanes { get { return m_ShowFeaturesOnDefectLanes; } set { SetProperty(ref m_ShowFeaturesOnDefectLanes, value); } }
        private bool m_ShowBookmarkInfo;
        public bool ShowBookmarkInfo { get { return m_ShowBookmarkInfo; } set { SetProperty(ref m_ShowBookmarkInfo, value); } }
        private bool m_AsyncRollmapWriting;
        public bool AsyncRollmapWriting { get { return m_AsyncRollmapWriting; } set { SetProperty(ref m_AsyncRollmapWriting, value); } }
    }
}
