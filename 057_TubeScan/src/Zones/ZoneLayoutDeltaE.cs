/*
 * DeltaE zone style with WhiteSmoke text, shared through a lazily created Instance. Each read of
 * BrushSuccess builds a new brush from the DeltaE zone color in the settings.
 */
using System.Drawing;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.ServiceRegistry;

namespace TubeScan.Zones
{
    internal class ZoneLayoutDeltaE : ZoneLayout
    {
        private static ZoneLayoutDeltaE instance;

        public static ZoneLayoutDeltaE Instance => instance ?? (instance = new ZoneLayoutDeltaE());

        public ZoneLayoutDeltaE()
        {
            BrushText = new SolidBrush(Color.WhiteSmoke);
        }

        public override Brush BrushSuccess => new SolidBrush(AuxiliaryFunctions.Convert.Color.ToGdiColor(Settings.DeltaEZoneColor));

        private DeltaESystemSettings Settings => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.DeltaE] as DeltaESystemSettings;
    }
}
