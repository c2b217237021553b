/*
 * Inspection settings classes, each tagged by StoreIn as job or system data. The abstract bases
 * hold the values, and their setters go through SetProperty of the NotifyPropertyChanged base; the
 * concrete subclasses only name the SettingsType they stand for. The gray tolerances are derived
 * on each read from the three channel values and have no backing field, so they always follow the
 * channel setters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.InspectionConfig
{
    /// <summary>
    /// Light tolerances per channel of an inspection (0..1); the gray tolerance is their mean.
    /// </summary>
    public abstract class LightInspectionSettings : NotifyPropertyChanged, ISettings, ILightInspectionSetting
    {
        /// <summary>
        /// Each subclass returns a new one-element array naming its own settings type; this is the
        /// only member in which the HR and LR light classes differ.
        /// </summary>
        public abstract IEnumerable<SettingsType> Types { get; }

        /// <summary>
        /// All three channels start at 0.08, so a new instance reports a gray tolerance of 0.08 as
        /// well.
        /// </summary>
        private double m_LightToleranceRed = 0.08;
        private double m_LightToleranceGreen = 0.08;
        private double m_LightToleranceBlue = 0.08;

        public double LightToleranceRed { get { return m_LightToleranceRed; } set { SetProperty(ref m_LightToleranceRed, value); } }
        public double LightToleranceGreen { get { return m_LightToleranceGreen; } set { SetProperty(ref m_LightToleranceGreen, value); } }
        public double LightToleranceBlue { get { return m_LightToleranceBlue; } set { SetProperty(ref m_LightToleranceBlue, value); } }
        /// <summary>
        /// The plain mean of the channels, e.g. red 0.06, green 0.09, blue 0.09 gives (0.06 + 0.09
        /// + 0.09) / 3 = 0.08; it cannot be set on its own.
        /// </summary>
        public double LightToleranceGray => (LightToleranceRed + LightToleranceGreen + LightToleranceBlue) / 3;
    }

    /// <summary>
    /// Color tolerances per channel of an inspection (0..1); the gray tolerance is their mean.
    /// </summary>
    public abstract class ColorInspectionSettings : NotifyPropertyChanged, ISettings, IColorInspectionSetting
    {
        public abstract IEnumerable<SettingsType> Types { get; }

        /// <summary>
        /// The color defaults are 0.04 per channel, half the light defaults.
        /// </summary>
        private double m_ColorToleranceRed = 0.04;
        private double m_ColorToleranceGreen = 0.04;
        private double m_ColorToleranceBlue = 0.04;

        public double ColorToleranceRed { get { return m_ColorToleranceRed; } set { SetProperty(ref m_ColorToleranceRed, value); } }
        public double ColorToleranceGreen { get { return m_ColorToleranceGreen; } set { SetProperty(ref m_ColorToleranceGreen, value); } }
        public double ColorToleranceBlue { get { return m_ColorToleranceBlue; } set { SetProperty(ref m_ColorToleranceBlue, value); } }
        /// <summary>
        /// Same derivation as the light gray tolerance, e.g. 0.03, 0.04, 0.05 gives 0.04.
        /// </summary>
        public double ColorToleranceGray => (ColorToleranceRed + ColorToleranceGreen + ColorToleranceBlue) / 3;
    }

    /// <summary>
    /// The four light and color classes below are all stored with the job and differ only in the
    /// SettingsType they return.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class HRLightInspectionSettings : LightInspectionSettings
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRLightInspection };
    }

    [StoreIn(StoreIn.Job)]
    public class LRLightInspectionSettings : LightInspectionSettings
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.LRLightInspection };
    }

    [StoreIn(StoreIn.Job)]
    public class HRColorInspectionSettings : ColorInspectionSettings
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRColorInspection };
    }

    [StoreIn(StoreIn.Job)]
    public class LRColorInspectionSettings : ColorInspectionSettings
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.LRColorInspection };
    }

    /// <summary>
    /// Grid and search radius of the low resolution defect inspection.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class LRDefectInspectionSettings : NotifyPropertyChanged, ISettings, IDefectInspectionSetting
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.LRDefectInspection };

        private int m_DefectsInRadius;
        /// <summary>
        /// The grid starts at 1 in both directions, while the defect count and search radius start
        /// at 0.
        /// </summary>
        private int m_GridX = 1;
        private int m_GridY = 1;
        private int m_SearchRadius;

        public int DefectsInRadius { get { return m_DefectsInRadius; } set { SetProperty(ref m_DefectsInRadius, value); } }
        public int GridX { get { return m_GridX; } set { SetProperty(ref m_GridX, value); } }
        public int GridY { get { return m_GridY; } set { SetProperty(ref m_GridY, value); } }
        public int SearchRadius { get { return m_SearchRadius; } set { SetProperty(ref m_SearchRadius, value); } }
    }

    /// <summary>
    /// Blob filter recipe of the high resolution defect inspection for one kind of zone: the
    /// smallest defect (in pixels) and density that count, and the splash lengths.
    /// </summary>
    public abstract class HRDefectInspectionRecipeSettings : NotifyPropertyChanged, ISettings, IHRDefectInspectionRecipe
    {
        /// <summary>
        /// Each recipe subclass returns the one SettingsType of its kind of zone.
        /// </summary>
        public abstract IEnumerable<SettingsType> Types { get; }

        private int m_MinWidth;
        private int m_MinHeight;
        private int m_SplashLength;
        private int m_SplashLengthX;
        /// <summary>
        /// A whole number of percent, not a fraction like the tolerances above.
        /// </summary>
        private int m_MinDensityInPercent;

        public int MinWidth { get { return m_MinWidth; } set { SetProperty(ref m_MinWidth, value); } }
        public int MinHeight { get { return m_MinHeight; } set { SetProperty(ref m_MinHeight, value); } }
        public int SplashLength { get { return m_SplashLength; } set { SetProperty(ref m_SplashLength, value); } }
        public int SplashLengthX { get { return m_SplashLengthX; } set { SetProperty(ref m_SplashLengthX, value); } }
        public int MinDensityInPercent { get { return m_MinDensityInPercent; } set { SetProperty(ref m_MinDensityInPercent, value); } }

        /// <summary>
        /// Back to the values of a new recipe: every defect counts.
        /// </summary>
        public void SetRecipeDefaultValues(string recipeKey)
        {
            // The values go through the property setters one by one, so each change passes through
            // SetProperty, and all five end at 0, the same as the fields of a freshly constructed
            // recipe.
            MinWidth = 0;
            MinHeight = 0;
            SplashLength = 0;
            SplashLengthX = 0;
            MinDensityInPercent = 0;
        }
    }

    [StoreIn(StoreIn.Job)]
    public class HRDefectInspectionClearLabelSettings : HRDefectInspectionRecipeSettings
    {
        /// <summary>
        /// The clear label, secondary and matrix recipes share all values and differ only in the
        /// settings type.
        /// </summary>
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRDefectInspectionClearLabel };
    }

    [StoreIn(StoreIn.Job)]
    public class HRDefectInspectionSecondarySettings : HRDefectInspectionRecipeSettings
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRDefectInspectionSecondary };
    }

    [StoreIn(StoreIn.Job)]
    public class HRDefectInspectionMatrixSettings : HRDefectInspectionRecipeSettings
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRDefectInspectionMatrix };
    }

    /// <summary>
    /// The coating quality inspection of a repeat; it holds no values of its own.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class CoatingQualityInspectionSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// Types is its only member, so the class just registers the inspection as a settings type
        /// of the job.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.CoatingQualityInspection };
    }

    /// <summary>
    /// The size inspection of a repeat; it holds no values of its own.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class SizeInspectionSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// Like the coating class, it carries only its settings type.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.SizeInspection };
    }

    /// <summary>
    /// The illumination of the traversing camera (EagleView).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EagleViewIlluminationSettings : nqIlluminationSetting, ISettings
    {
        /// <summary>
        /// The illumination values come from nqIlluminationSetting as plain auto-properties; this
        /// event is declared here alongside the ISettings implementation.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stored with the system rather than the job, unlike the inspection classes above.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.EagleViewIllumination };
    }
}
