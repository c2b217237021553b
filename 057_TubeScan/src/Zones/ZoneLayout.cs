/*
 * Base style for drawing inspection zones: subclasses supply the success brush, and PenSuccess
 * wraps it in a new 3-pixel pen on every read.
 */
using System.Drawing;

namespace TubeScan.Zones
{
    internal abstract class ZoneLayout
    {
        public virtual Font Font { get; set; } = new Font("Microsoft Sans Serif", 11.0f);

        public virtual Pen PenBorder { get; set; } = Pens.Black;
        public abstract Brush BrushSuccess { get; }

        public virtual Pen PenSuccess => new Pen(BrushSuccess, 3);
        public virtual Brush BrushFail { get; set; } = Pens.Salmon.Brush;

        public virtual Brush BrushText { get; set; } = Pens.Black.Brush;
    }
}
