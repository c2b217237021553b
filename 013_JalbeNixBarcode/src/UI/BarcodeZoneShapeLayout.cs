/*
 * Styles barcode zone shapes as fully opaque outlines with a transparent fill. The outline uses a
 * brush built from the configured barcode zone color.
 */
using System.Windows.Media;
using ImageUI.WpfControls.Shapes;
using JalbeNix.Barcode.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace JalbeNix.Barcode.UI
{
    internal class BarcodeZoneShapeLayout : ShapeLayout
    {
        private readonly Brush m_Brush;

        public override double Opacity { get; set; } = 1.0;

        public BarcodeZoneShapeLayout()
        {
            var settings = ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;
            // The color is read once in the constructor, so a later settings change does not
            // affect layouts that already exist.
            m_Brush = new SolidColorBrush(settings.BarcodeZoneColor);
            Fill = Brushes.Transparent;
            Stroke = m_Brush;
        }

        public override Brush Fill { get; set; }
        public override Brush Stroke { get; set; }
    }
}
