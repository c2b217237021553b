/*
 * Keeps one roll map colour for each of eight defect categories, from accepted through small,
 * medium and large sizes to measurement, DeltaE, barcode and OCR defects. The constructor fills
 * all eight with a fixed palette through RestoreToDefaults, which can be called again later to put
 * them back, and each assignment passes through the property setters and so through SetProperty.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Colours of the roll map per defect category.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class RollMapColorsSetting : NotifyPropertyChanged, ISettings, IRollMapColorsSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.RollMapColors };

        private Color m_AcceptedDefectColor;
        public Color AcceptedDefectColor { get { return m_AcceptedDefectColor; } set { SetProperty(ref m_AcceptedDefectColor, value); } }
        private Color m_SmallDefectColor;
        public Color SmallDefectColor { get { return m_SmallDefectColor; } set { SetProperty(ref m_SmallDefectColor, value); } }
        private Color m_MediumDefectColor;
        public Color MediumDefectColor { get { return m_MediumDefectColor; } set { SetProperty(ref m_MediumDefectColor, value); } }
        private Color m_LargeDefectColor;
        public Color LargeDefectColor { get { return m_LargeDefectColor; } set { SetProperty(ref m_LargeDefectColor, value); } }
        private Color m_MeasurementDefectColor;
        public Color MeasurementDefectColor { get { return m_MeasurementDefectColor; } set { SetProperty(ref m_MeasurementDefectColor, value); } }
        private Color m_DeltaEDefectColor;
        public Color DeltaEDefectColor { get { return m_DeltaEDefectColor; } set { SetProperty(ref m_DeltaEDefectColor, value); } }
        private Color m_BarcodeDefectColor;
        public Color BarcodeDefectColor { get { return m_BarcodeDefectColor; } set { SetProperty(ref m_BarcodeDefectColor, value); } }
        private Color m_OCRDefectColor;
        public Color OCRDefectColor { get { return m_OCRDefectColor; } set { SetProperty(ref m_OCRDefectColor, value); } }
        /// <summary>
        /// Because the palette is set before the constructor returns, a new instance never exposes
        /// the Color type's default value for any category.
        /// </summary>
        public RollMapColorsSetting()
        {
            RestoreToDefaults();
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so a reset goes through
        /// SetProperty for each colour just as a user edit would; the four size categories run
        /// green, yellow, orange, red as the size rises.
        /// </summary>
        public void RestoreToDefaults()
        {
            AcceptedDefectColor = Colors.Green;
            SmallDefectColor = Colors.Yellow;
            MediumDefectColor = Colors.Orange;
            LargeDefectColor = Colors.Red;
            MeasurementDefectColor = Colors.Blue;
            DeltaEDefectColor = Colors.Magenta;
            BarcodeDefectColor = Colors.Cyan;
            OCRDefectColor = Colors.Purple;
        }
    }
}
