using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageUI.WpfControls;
using TubeContracts.Enums;

namespace Brilato.Core.Commands
{
    /// <summary>
    /// A drawing step of the zone editor.
    /// </summary>
    public abstract class ZoneEditorCommand
    {
        /// <summary>
        /// Draws the step; <paramref name="beforeLabelExtraction"/> draws only what changes the
        /// contours, in the colours the label extraction reads.
        /// </summary>
        public abstract void Draw(Graphics graphics, bool beforeLabelExtraction);
    }

    /// <summary>
    /// A contour line drawn by hand.
    /// </summary>
    public class DrawContourCommand : ZoneEditorCommand
    {
        /// <summary>
        /// Colour of eraser strokes for the label extraction: it clears contour pixels.
        /// </summary>
        public static readonly Color EraseDrawingColor = Color.Magenta;

        /// <summary>
        /// Colour of contour lines for the label extraction: it sets contour pixels.
        /// </summary>
        public static readonly Color ContourDrawingColorBefore = Color.Black;

        /// <summary>
        /// Colour of contour lines on the screen.
        /// </summary>
        public static readonly Color ContourDrawingColor = Color.Red;

        public DrawContourCommand(DrawingLineInfo line)
        {
            Line = line;
        }

        public DrawingLineInfo Line { get; }

        public override void Draw(Graphics graphics, bool beforeLabelExtraction)
        {
            using (var pen = new Pen(beforeLabelExtraction ? ContourDrawingColorBefore : ContourDrawingColor, Line.Thickness))
            {
                graphics.DrawLine(pen, Line.X1, Line.Y1, Line.X2, Line.Y2);
            }
        }
    }

    /// <summary>
    /// The strokes of one pen or eraser drawing.
    /// </summary>
    public class DrawStrokesCommand : ZoneEditorCommand
    {
        // The zone colours of the image tool's zone editor settings.
        private static readonly Dictionary<ZoneType, Color> ZoneColors = new Dictionary<ZoneType, Color>
        {
            { ZoneType.Matrix, Color.Cyan },
            { ZoneType.Mask, Color.Yellow },
            { ZoneType.Secondary, Color.Purple }
        };

        public DrawStrokesCommand(bool isEraser, ZoneType zoneType)
        {
            IsEraser = isEraser;
            ZoneType = zoneType;
        }

        public bool IsEraser { get; }

        public ZoneType ZoneType { get; }

        public List<DrawingLineInfo> Strokes { get; } = new List<DrawingLineInfo>();

        /// <summary>
        /// Eraser strokes count only for the label extraction, pen strokes only on the screen.
        /// </summary>
        public override void Draw(Graphics graphics, bool beforeLabelExtraction)
        {
            if (IsEraser != beforeLabelExtraction)
                return;
            var color = IsEraser ? DrawContourCommand.EraseDrawingColor : ZoneColors.TryGetValue(ZoneType, out var c) ? c : Color.Gray;
            foreach (var stroke in Strokes)
                using (var pen = new Pen(color, stroke.Thickness) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round })
                {
                    graphics.DrawLine(pen, stroke.X1, stroke.Y1, stroke.X2, stroke.Y2);
                }
        }
    }

    /// <summary>
    /// Undo and redo of the zone editor's drawing steps. After each change
    /// <see cref="UpdateAfterCommandAction"/> tells whether undo and redo are possible.
    /// </summary>
    public class ZoneEditorUndoRedo
    {
        private readonly Stack<ZoneEditorCommand> done = new Stack<ZoneEditorCommand>();
        private readonly Stack<ZoneEditorCommand> undone = new Stack<ZoneEditorCommand>();
        private DrawStrokesCommand pending;

        public event Action<bool, bool> UpdateAfterCommandAction;

        /// <summary>
        /// The contour lines drawn so far, oldest first.
        /// </summary>
        public List<LineStruct> EdgeStrokes => done.Reverse().OfType<DrawContourCommand>()
            .Select(c => new LineStruct(c.Line.X1, c.Line.Y1, c.Line.X2, c.Line.Y2)).ToList();

        public void Clear()
        {
            done.Clear();
            undone.Clear();
            pending = null;
        }

        public void AddCommand(ZoneEditorCommand command)
        {
            done.Push(command);
            undone.Clear();
            Update();
        }

        /// <summary>
        /// Collects a stroke of the drawing in progress; a stroke of another kind starts a new one.
        /// </summary>
        public void AddLineInfoForCombinedCommand(DrawingLineInfo info, bool isFromEraser, ZoneType zoneType)
        {
            if (pending == null || pending.IsEraser != isFromEraser || pending.ZoneType != zoneType)
            {
                FinishCommand();
                pending = new DrawStrokesCommand(isFromEraser, zoneType);
            }
            pending.Strokes.Add(info);
        }

        /// <summary>
        /// Makes the drawing in progress one step.
        /// </summary>
        public void FinishCommand()
        {
            if (pending == null)
                return;
            var command = pending;
            pending = null;
            AddCommand(command);
        }

        public void DoBeforeLabelExtraction(Graphics graphics)
        {
            Draw(graphics, true);
        }

        public void Do(Graphics graphics)
        {
            Draw(graphics, false);
        }

        public void Undo()
        {
            if (done.Count == 0)
                return;
            undone.Push(done.Pop());
            Update();
        }

        public void Redo()
        {
            if (undone.Count == 0)
                return;
            done.Push(undone.Pop());
            Update();
        }

        private void Draw(Graphics graphics, bool beforeLabelExtraction)
        {
            foreach (var command in done.Reverse())
                command.Draw(graphics, beforeLabelExtraction);
            pending?.Draw(graphics, beforeLabelExtraction);
        }

        private void Update()
        {
            UpdateAfterCommandAction?.Invoke(done.Count > 0, undone.Count > 0);
        }
    }
}
