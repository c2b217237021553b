using System;
using System.Collections.Generic;
using AuxiliaryFunctions;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace Brilato.Core.InspectionConfig
{
    /// <summary>
    /// Zone inspection settings of the high-resolution defect inspection, with its grid and
    /// search radius and the blob filter recipe of the zones without a recipe of their own.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class HRDefectInspectionSettings : ZoneInspectionSettingsGeneration0, IDefectInspectionSetting, IHRDefectInspectionRecipe, ICloneable
    {
        public override IEnumerable<SettingsType> Types => new[] { SettingsType.HRDefectInspection };

        private int m_DefectsInRadius;
        private int m_GridX = 1;
        private int m_GridY = 1;
        private int m_SearchRadius;
        private int m_MinWidth;
        private int m_MinHeight;
        private int m_SplashLength;
        private int m_SplashLengthX;
        private int m_MinDensityInPercent;

        public int DefectsInRadius { get => m_DefectsInRadius; set { if (value == m_DefectsInRadius) return; m_DefectsInRadius = value; NotifyPropertyChange(); } }
        public int GridX { get => m_GridX; set { if (value == m_GridX) return; m_GridX = value; NotifyPropertyChange(); } }
        public int GridY { get => m_GridY; set { if (value == m_GridY) return; m_GridY = value; NotifyPropertyChange(); } }
        public int SearchRadius { get => m_SearchRadius; set { if (value == m_SearchRadius) return; m_SearchRadius = value; NotifyPropertyChange(); } }
        public int MinWidth { get => m_MinWidth; set { if (value == m_MinWidth) return; m_MinWidth = value; NotifyPropertyChange(); } }
        public int MinHeight { get => m_MinHeight; set { if (value == m_MinHeight) return; m_MinHeight = value; NotifyPropertyChange(); } }
        public int SplashLength { get => m_SplashLength; set { if (value == m_SplashLength) return; m_SplashLength = value; NotifyPropertyChange(); } }
        public int SplashLengthX { get => m_SplashLengthX; set { if (value == m_SplashLengthX) return; m_SplashLengthX = value; NotifyPropertyChange(); } }
        public int MinDensityInPercent { get => m_MinDensityInPercent; set { if (value == m_MinDensityInPercent) return; m_MinDensityInPercent = value; NotifyPropertyChange(); } }

        /// <summary>
        /// Back to the values of a new recipe: every defect counts.
        /// </summary>
        public void SetRecipeDefaultValues(string recipeKey)
        {
            MinWidth = 0;
            MinHeight = 0;
            SplashLength = 0;
            SplashLengthX = 0;
            MinDensityInPercent = 0;
        }

        /// <summary>
        /// The repeat's snapshot: the nested tolerances and sizes are copied into the clone's own.
        /// </summary>
        public object Clone()
        {
            var c = new HRDefectInspectionSettings();
            Reflection.AssignFromOther(this, c);
            return c;
        }
    }
}
