/*
 * Barcode zone style with WhiteSmoke text, shared through a lazily created Instance. Its success
 * brush is built anew on each read from the color in the barcode system settings, so a color
 * change takes effect on the next draw.
 */
using System.Drawing;
using JalbeNix.Barcode.Configuration;
using JalbeNix.ServiceRegistry;
using Brush = System.Drawing.Brush;

namespace TubeScan.Zones
{
    internal class ZoneLayoutBarcode : ZoneLayout
    {
        private static ZoneLayoutBarcode instance;

        public static ZoneLayoutBarcode Instance => instance ?? (instance = new ZoneLayoutBarcode());

        public ZoneLayoutBarcode()
        {
            BrushText = new SolidBrush(Color.WhiteSmoke);
        }

        public override Brush BrushSuccess => new SolidBrush(AuxiliaryFunctions.Convert.Color.ToGdiColor(Settings.BarcodeZoneColor));

        private BarcodeSystemSettings Settings => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Barcode] as BarcodeSystemSettings;
    }
}
