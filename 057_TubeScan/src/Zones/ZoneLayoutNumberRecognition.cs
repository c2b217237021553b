/*
 * Number-recognition zone style with WhiteSmoke text, shared through a lazily created Instance.
 * Each read of BrushSuccess converts the current number-recognition zone color from the settings
 * into a new GDI brush.
 */
using System.Drawing;
using JalbeNix.ServiceRegistry;
using JalbeNix.NumberRecognition.Configuration;

namespace TubeScan.Zones
{
    internal class ZoneLayoutNumberRecognition : ZoneLayout
    {
        private static ZoneLayoutNumberRecognition instance;
        public static ZoneLayoutNumberRecognition Instance => instance ?? (instance = new ZoneLayoutNumberRecognition());

        public ZoneLayoutNumberRecognition()
        {
            BrushText = new SolidBrush(Color.WhiteSmoke);
        }

        public override Brush BrushSuccess => new SolidBrush(AuxiliaryFunctions.Convert.Color.ToGdiColor(Settings.NumberRecognitionZoneColor));

        private NumberRecognitionSystemSettings Settings => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
    }
}
