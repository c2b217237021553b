/*
 * Draws each zone tuple in list order, so later zones paint over earlier ones. Each zone gets a
 * success-colored outline at its previous rectangle if one is given, then a fill with the fail or
 * success brush, a border, and its text inset 4 by 2 pixels from the top-left corner.
 */
using System.Collections.Generic;
using System.Drawing;

namespace TubeScan.Zones
{
    internal class ZonePainter
    {
        private static ZonePainter instance;

        public static ZonePainter Instance => instance ?? (instance = new ZonePainter());

        public void Draw(List<(Rectangle zone, bool failed, string text, Rectangle? previous)> list, Graphics g, ZoneLayout layout)
        {
            list.ForEach(x =>
            {
                if (x.previous != null)
                {
                    g.DrawRectangle(layout.PenSuccess, x.previous.Value);
                }
                g.FillRectangle(x.failed ? layout.BrushFail : layout.BrushSuccess, x.zone);
                g.DrawRectangle(layout.PenBorder, x.zone);
                g.DrawString(x.text, layout.Font, layout.BrushText, x.zone.X + 4, x.zone.Y + 2);
            });
        }
    }
}
