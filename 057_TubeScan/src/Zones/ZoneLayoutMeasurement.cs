/*
 * Measurement zone style, shared through a lazily created Instance, that fills successful zones
 * with the stock lime brush and keeps the base black text.
 */
using System.Drawing;

namespace TubeScan.Zones
{
    internal class ZoneLayoutMeasurement : ZoneLayout
    {
        private static ZoneLayoutMeasurement instance;

        public static ZoneLayoutMeasurement Instance => instance ?? (instance = new ZoneLayoutMeasurement());
        public override Brush BrushSuccess => Pens.Lime.Brush;
    }
}
