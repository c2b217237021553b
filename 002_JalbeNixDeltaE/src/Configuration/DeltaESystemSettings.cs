/*
 * Holds the system-wide deltaE settings: zone sizes in millimetres, the defect threshold with its
 * allowed range, and the zone colours. Pixel sizes are computed on demand by dividing the
 * millimetre values by the stripe camera resolution from the scan mode inspection settings, so
 * those settings must be resolvable before the pixel properties are read. Each setter raises a
 * property change only when the value differs. The WPF colour properties wrap colour strings kept
 * in the base class, so only the strings are serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;
using JalbeNix.InspectionFeatureLogic.Configuration;
using TubeContracts.Configuration;
using System.Xml.Serialization;
using AuxiliaryFunctions.Convert;
using AuxiliaryFunctions.Extensions;
using JalbeNix.DeltaE.Logic;

namespace JalbeNix.DeltaE.Configuration
{
    [ObsoleteFileName("DeltaE_DeltaESystemSettings.xml")]
    [StoreIn(StoreIn.System)]
    public class DeltaESystemSettings : InspectionFeatureSettingsBase, IDeltaESystemSettings, IInitializableSettings
    {
        /// <summary>
        /// Looks up the registered DeltaE settings object; the result is null if the registered
        /// object is not of this type.
        /// </summary>
        public static DeltaESystemSettings Instance => ServiceExtensions.Settings[SettingsType.DeltaE] as DeltaESystemSettings;

        private double m_ProcessingAreaSize_mm = 2;
        private double m_BorderDistance_mm = 1.5;
        private double m_DeltaEDefectThreshold = 2;
        private double m_DeltaEDefectThresholdMinimum = 0.1;
        private double m_DeltaEDefectThresholdMaximum = 4;
        /// <summary>
        /// Resolved once at construction; if this lookup yields null, Initialize retries it later
        /// and Initialized reports the outcome.
        /// </summary>
        private IScanModeInspectionSetting m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

        public DeltaESystemSettings() : base(20, System.Drawing.Color.OrangeRed.ToHexString())

        {
        }

        /// <summary>
        /// Full zone edge in pixels, made of the processing area plus a border on both sides; with
        /// the defaults and 0.1 mm per pixel, (2 + 2 * 1.5) / 0.1 = 50 pixels.
        /// </summary>
        public int ZoneSize_pixel => (int)Math.Round((ProcessingAreaSize_mm + 2 * BorderDistance_mm) / m_ScanModeInspectionSettings.StripeCameraResolution_mm);

        /// <summary>
        /// Inner square edge, rounded the same way; with the defaults and 0.1 mm per pixel it is
        /// 20, which leaves 15 pixels of border on each side of the 50-pixel zone.
        /// </summary>
        public int ProcessingAreaSize_pixel => (int)Math.Round(ProcessingAreaSize_mm / m_ScanModeInspectionSettings.StripeCameraResolution_mm);

        [Description("The size of the processing area in millimeter.")]
        public double ProcessingAreaSize_mm
        {
            get => m_ProcessingAreaSize_mm;
            set
            {
                // Equal values are ignored, so listeners are notified only on a real change; the
                // other setters follow the same pattern.
                if (value != m_ProcessingAreaSize_mm)
                {
                    m_ProcessingAreaSize_mm = value;
                    NotifyPropertyChange("ProcessingAreaSize_mm");
                }
            }
        }

        [Description("The distance of the processing area to the visible border of the deltaE zone in millimeter.")]
        public double BorderDistance_mm
        {
            get => m_BorderDistance_mm;
            set
            {
                if (value != m_BorderDistance_mm)
                {
                    m_BorderDistance_mm = value;
                    NotifyPropertyChange("BorderDistance_mm");
                }
            }
        }

        /// <summary>
        /// The setter stores any value; the minimum and maximum below are separate settings and are
        /// not applied here.
        /// </summary>
        [Description("The minimum deltaE value that will be rated as defect.")]
        public double DeltaEDefectThreshold
        {
            get => m_DeltaEDefectThreshold;
            set
            {
                if (value != m_DeltaEDefectThreshold)
                {
                    m_DeltaEDefectThreshold = value;
                    NotifyPropertyChange("DeltaEDefectThreshold");
                }
            }
        }

        [Description("The minimum value that is allowed to be set as deltaE threshold.")]
        public double DeltaEDefectThresholdMinimum
        {
            get => m_DeltaEDefectThresholdMinimum;
            set
            {
                if (value != m_DeltaEDefectThresholdMinimum)
                {
                    m_DeltaEDefectThresholdMinimum = value;
                    NotifyPropertyChange("DeltaEDefectThresholdMinimum");
                }
            }
        }

        [Description("The maximum value that is allowed to be set as deltaE threshold.")]
        public double DeltaEDefectThresholdMaximum
        {
            get => m_DeltaEDefectThresholdMaximum;
            set
            {
                if (value != m_DeltaEDefectThresholdMaximum)
                {
                    m_DeltaEDefectThresholdMaximum = value;
                    NotifyPropertyChange("DeltaEDefectThresholdMaximum");
                }
            }
        }

        /// <summary>
        /// Not serialized: the value is converted to and from the ZoneColor string of the base
        /// class, and that string is what gets stored.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Media.Color DeltaEZoneColor
        {
            // Resolves the stored colour string and converts it to a WPF colour; the setter writes
            // the hex form back.
            get => AuxiliaryFunctions.Convert.Color.ResolveColorFromName(ZoneColor).ToWpfColor();
            set => ZoneColor = value.ToHexString();
        }

        /// <summary>
        /// Same conversion for the colour of a selected zone, backed by ZoneColorSelectedZone.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Media.Color DeltaEZoneColorSelected
        {
            get => AuxiliaryFunctions.Convert.Color.ResolveColorFromName(ZoneColorSelectedZone).ToWpfColor();
            set => ZoneColorSelectedZone = value.ToHexString();
        }

        public override IEnumerable<SettingsType> Types => new List<SettingsType> { SettingsType.DeltaE };

        /// <summary>
        /// True once the scan mode inspection settings are available; ZoneSize_pixel and
        /// ProcessingAreaSize_pixel divide by their resolution.
        /// </summary>
        public bool Initialized => m_ScanModeInspectionSettings != null;

        public override string CsvTag => "DeltaE";

        public void Initialize()
        {
            // An already resolved reference is kept, and the lookup is repeated only when the
            // first one yielded null.
            if (Initialized)
            {
                return;
            }

            m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
        }

        /// <summary>
        /// The explicit interface members forward to the base class values.
        /// </summary>
        int IDeltaESystemSettings.ResultsWindowUpdateTimerInterval_ms { get => base.ResultsWindowUpdateTimerInterval_ms; }

        System.Windows.Point IDeltaESystemSettings.ResultWindowLocation
        {
            get { return base.ResultWindowLocation; }
            set { base.ResultWindowLocation = value; }
        }
    }
}
