/*
 * Supplies the rectangle shape for a barcode zone on an image control. Its regular and selected
 * brushes are solid colours taken from the barcode settings when the zone is created.
 */
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using JalbeNix.InspectionFeatureLogic.UI;
using System.Windows.Media;


namespace JalbeNix.Barcode.UI
{
    public class BarcodeZone : FeatureRectangle
    {
        readonly Brush m_RegularBrush = new SolidColorBrush(Settings.BarcodeZoneColor);
        readonly Brush m_SelectedBrush = new SolidColorBrush(Settings.BarcodeZoneColorSelected);

        public BarcodeZone(ImageControl imageControl, ShapeActions handler, int id = 0)
            : base(imageControl, handler, id)
        {
        }

        public override Brush RegularBrush
        {
            get { return m_RegularBrush; }
        }

        public override Brush SelectedBrush
        {
            get { return m_SelectedBrush; }
        }

        static private Configuration.BarcodeSystemSettings Settings {
            // The settings entry is looked up on every access, and the cast gives null if the
            // entry is not barcode settings.
            get { return ServiceRegistry.ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Barcode] as Configuration.BarcodeSystemSettings; }
        }
    }
}
