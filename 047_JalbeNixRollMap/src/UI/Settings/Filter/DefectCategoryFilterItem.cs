/*
 * Keeps one defect category together with its selected and enabled flags, and maps the item's
 * Color onto one of the shared roll map colour settings. Reading Color looks up the settings
 * colour that belongs to the category. Writing Color stores into that same setting, so every item
 * and view that reads the shared settings sees the change. The category constructor subscribes to
 * the settings' change events and re-raises Color whenever any of the eight colours changes.
 * Categories that have no colour setting read as red, and writes to them leave the stored settings
 * unchanged.
 */
using System.Windows.Media;
using System.Xml.Serialization;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums.Inspection;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Pattern;

namespace JalbeNix.RollMap.UI.Settings.Filter
{
    public class DefectCategoryFilterItem : NotifyPropertyChanged, IDefectCategoryFilterItem, ILogable, IHumanReadable
    {
        private bool m_IsSelected = false;

        private Color m_Color = Colors.Red;
        private bool m_Enabled = true;

        #region Settings 
        /// <summary>
        /// Resolved from the service registry when the item is constructed; every item reads and
        /// writes the same settings object.
        /// </summary>
        IRollMapColorsSettings m_RollMapColorsSettings = ServiceExtensions.Settings[SettingsType.RollMapColors] as IRollMapColorsSettings;
        #endregion
        //for serialization
        public DefectCategoryFilterItem()
        {
        }
        /// <summary>
        /// Only this constructor subscribes to settings changes; items made with the parameterless
        /// constructor, including clones, raise no Color notification when the settings change.
        /// </summary>
        public DefectCategoryFilterItem(DefectCategory defectCategory)
        {
            DefectCategory = defectCategory;
            ((System.ComponentModel.INotifyPropertyChanged)m_RollMapColorsSettings).PropertyChanged += OnRollMapColorsSettingsChanged;
        }

        private void OnRollMapColorsSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler does not check whether the changed colour belongs to this item's
            // category, so changing LargeDefectColor also raises Color on an OCR item; the getter
            // still returns the right value.
            switch(e.PropertyName)
            {
                case nameof(m_RollMapColorsSettings.SmallDefectColor):
                case nameof(m_RollMapColorsSettings.AcceptedDefectColor):
                case nameof(m_RollMapColorsSettings.MediumDefectColor):
                case nameof(m_RollMapColorsSettings.LargeDefectColor) :
                case nameof(m_RollMapColorsSettings.OCRDefectColor):
                case nameof(m_RollMapColorsSettings.BarcodeDefectColor):
                case nameof(m_RollMapColorsSettings.DeltaEDefectColor):
                case nameof(m_RollMapColorsSettings.MeasurementDefectColor):
                    NotifyPropertyChange(nameof(Color));
                    break;
                default: break;
            }
        }


        /// <summary>
        /// The setter is private, so within this class DefectCategory is set only by the category
        /// constructor and by Clone.
        /// </summary>
        [XmlSerializeNonPublic]
        public DefectCategory DefectCategory { get; private set; }
        /// <summary>
        /// Kept out of XML, so selection is not persisted and starts as false after
        /// deserialisation.
        /// </summary>
        [XmlIgnore]
        [NoLogging]
        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                // The equality check means repeated writes of the same value raise no
                // PropertyChanged.
                if (value != m_IsSelected)
                {
                    m_IsSelected = value;
                    NotifyPropertyChange(nameof(IsSelected));
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                if (value != m_Enabled)
                {
                    m_Enabled = value;
                    NotifyPropertyChange(nameof(Enabled));
                }
            }
        }

        /// <summary>
        /// Writes that repeat the stored colour are skipped; the getter always reads the shared
        /// settings.
        /// </summary>
        [NoLogging]
        public Color Color
        {
            get { return GetColor(); }
            set
            {
                // Compares against the current settings colour rather than a cached value, so a
                // write that matches the stored colour does nothing.
                if (value != GetColor())
                {
                    m_Color = value;
                    SetColor(value);
                    NotifyPropertyChange(nameof(Color));
                }
            }
        }

        /// <summary>
        /// Note the mapping of DistanceMonitoring to the measurement colour and of QLinkAccepted to
        /// the accepted colour; OnRollMapColorsSettingsChanged must list every settings property
        /// used here.
        /// </summary>
        private Color GetColor()
        {
            switch (DefectCategory)
            {
                case DefectCategory.InspectionSmall: return m_RollMapColorsSettings.SmallDefectColor;
                case DefectCategory.InspectionMedium: return m_RollMapColorsSettings.MediumDefectColor;
                case DefectCategory.InspectionLarge: return m_RollMapColorsSettings.LargeDefectColor;
                case DefectCategory.Barcode: return m_RollMapColorsSettings.BarcodeDefectColor;
                case DefectCategory.DeltaE: return m_RollMapColorsSettings.DeltaEDefectColor;
                case DefectCategory.DistanceMonitoring: return m_RollMapColorsSettings.MeasurementDefectColor;
                case DefectCategory.OCR: return m_RollMapColorsSettings.OCRDefectColor;
                case DefectCategory.QLinkAccepted: return m_RollMapColorsSettings.AcceptedDefectColor;
                // Unknown, Definition, CycleStart and any unlisted value always read as red; for
                // these, a Color write still raises a notification, but reading back gives red
                // again.
                case DefectCategory.Unknown:
                case DefectCategory.Definition:
                case DefectCategory.CycleStart:
                default: return Colors.Red;
            }
        }

        /// <summary>
        /// Must stay in step with GetColor; a category that is missing here while present there
        /// would ignore colour edits.
        /// </summary>
        private void SetColor(Color color)
        {
            switch (DefectCategory)
            {
                case DefectCategory.InspectionSmall: m_RollMapColorsSettings.SmallDefectColor = color; break;
                case DefectCategory.InspectionMedium: m_RollMapColorsSettings.MediumDefectColor = color; break;
                case DefectCategory.InspectionLarge: m_RollMapColorsSettings.LargeDefectColor = color; break;
                case DefectCategory.Barcode: m_RollMapColorsSettings.BarcodeDefectColor = color; break;
                case DefectCategory.DeltaE: m_RollMapColorsSettings.DeltaEDefectColor = color; break;
                case DefectCategory.DistanceMonitoring: m_RollMapColorsSettings.MeasurementDefectColor = color; break;
                case DefectCategory.OCR: m_RollMapColorsSettings.OCRDefectColor = color; break;
                case DefectCategory.QLinkAccepted: m_RollMapColorsSettings.AcceptedDefectColor = color; break;
                case DefectCategory.Unknown:
                case DefectCategory.Definition:
                case DefectCategory.CycleStart:
                default: break;
            }
        }


        /// <summary>
        /// The human-readable text is the same as ToString, for example "Category: OCR, Enabled:
        /// True, Color: #FFFF0000".
        /// </summary>
        public string ToHumanReadableText()
        {
            return ToString();
        }

        /// <summary>
        /// The copy is built through the parameterless constructor, so it is not subscribed to
        /// settings changes and IsSelected starts as false; because its category is copied, its
        /// Color still reads the shared settings.
        /// </summary>
        public object Clone()
        {
            return new DefectCategoryFilterItem()
            {
                m_Color = this.Color,
                DefectCategory = this.DefectCategory,
                m_Enabled = this.Enabled
            };
        }

        public override string ToString()
        {
            return $"Category: {DefectCategory}, Enabled: {Enabled}, Color: {Color}";
        }
    }
}
