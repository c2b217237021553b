/*
 * Holds the machine-wide options for roll and repeat counting: which result kinds count as good or
 * as defects, a lane defect size filter for the counter, and a stop on the total repeat count. The
 * class is marked for the System store and answers for two settings keys, so one instance serves
 * both the roll counter and the roll length visualizing interfaces. Every setter hands its backing
 * field to the inherited SetProperty.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Roll and repeat counting of the machine.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class RollCounterSettings : NotifyPropertyChanged, ISettings, IRollCounterSettings, IRollLengthVisualizingSettings
    {
        /// <summary>
        /// A new array is built on each read, and its two keys pair with the two settings
        /// interfaces the class implements.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.RollCounter, SettingsType.RollLengthVisualizing };

        private bool m_ShowImages;
        public bool ShowImages { get { return m_ShowImages; } set { SetProperty(ref m_ShowImages, value); } }
        private bool m_ShowLength;
        public bool ShowLength { get { return m_ShowLength; } set { SetProperty(ref m_ShowLength, value); } }
        private bool m_CountGood;
        public bool CountGood { get { return m_CountGood; } set { SetProperty(ref m_CountGood, value); } }
        private bool m_CountNotInspectedAsDefect;
        public bool CountNotInspectedAsDefect { get { return m_CountNotInspectedAsDefect; } set { SetProperty(ref m_CountNotInspectedAsDefect, value); } }
        private bool m_CountMeasurementAsDefect;
        public bool CountMeasurementAsDefect { get { return m_CountMeasurementAsDefect; } set { SetProperty(ref m_CountMeasurementAsDefect, value); } }
        private bool m_CountDeltaEAsDefect;
        public bool CountDeltaEAsDefect { get { return m_CountDeltaEAsDefect; } set { SetProperty(ref m_CountDeltaEAsDefect, value); } }
        private bool m_CountBarcodeAsDefect;
        public bool CountBarcodeAsDefect { get { return m_CountBarcodeAsDefect; } set { SetProperty(ref m_CountBarcodeAsDefect, value); } }
        private bool m_CountNumberingAsDefect;
        public bool CountNumberingAsDefect { get { return m_CountNumberingAsDefect; } set { SetProperty(ref m_CountNumberingAsDefect, value); } }
        private LaneDefectSize m_TubeScanCounterFilter;
        public LaneDefectSize TubeScanCounterFilter { get { return m_TubeScanCounterFilter; } set { SetProperty(ref m_TubeScanCounterFilter, value); } }
        /// <summary>
        /// The stop count is stored apart from its enabled flag, so the count keeps its value while
        /// the stop is switched off; nothing here checks that it is positive.
        /// </summary>
        private int m_TotalRepeatCountStop;
        public int TotalRepeatCountStop { get { return m_TotalRepeatCountStop; } set { SetProperty(ref m_TotalRepeatCountStop, value); } }
        private bool m_TotalRepeatCountStopEnabled;
        public bool TotalRepeatCountStopEnabled { get { return m_TotalRepeatCountStopEnabled; } set { SetProperty(ref m_TotalRepeatCountStopEnabled, value); } }
        private bool m_GoodCountStopEnabled;
        public bool GoodCountStopEnabled { get { return m_GoodCountStopEnabled; } set { SetProperty(ref m_GoodCountStopEnabled, value); } }
    }
}
