using System.Windows;
using Xunit;

namespace ImageUI.WpfControls.Tests
{
    /// <summary>
    /// The geometry rules the shapes and the zone editor move with. The shapes themselves wrap WPF
    /// elements (PresentationFramework), which Mono does not have, so they are not built here.
    /// </summary>
    public class ShapeGeometryTests
    {
        private static readonly Size Canvas = new Size(100, 50);

        [Fact]
        public void ZoneMoveIsCutAtTheImageBorders()
        {
            // A 20x10 zone at (70, 30), as RectangleBasedShape.Move and ZoneEditorControl.MoveShapes
            // limit it.
            var zone = new Rect(70, 30, 20, 10);
            Assert.Equal(new Vector(5, 5), GraphicCalculationsWpf.KeepRectInsideBoundaries(zone, Canvas, new Vector(5, 5)));
            Assert.Equal(new Vector(10, 10), GraphicCalculationsWpf.KeepRectInsideBoundaries(zone, Canvas, new Vector(15, 40)));
            Assert.Equal(new Vector(-70, -30), GraphicCalculationsWpf.KeepRectInsideBoundaries(zone, Canvas, new Vector(-80, -35)));
        }

        [Fact]
        public void ZoneLargerThanTheImageKeepsItsTopLeftCorner()
        {
            var zone = new Rect(10, 5, 150, 80);
            Assert.Equal(new Vector(-10, -5), GraphicCalculationsWpf.KeepRectInsideBoundaries(zone, Canvas, new Vector(3, 3)));
        }

        [Fact]
        public void LineMoveIsCutForEachEndPoint()
        {
            // SimpleLine.Move checks the second end point with the offset already cut for the first.
            var offset = GraphicCalculationsWpf.KeepPointInsideBoundaries(new Point(95, 10), Canvas, new Vector(10, -20));
            offset = GraphicCalculationsWpf.KeepPointInsideBoundaries(new Point(20, 45), Canvas, offset);
            Assert.Equal(new Vector(5, -10), offset);
        }

        [Fact]
        public void LineOnCanvasWithoutSetSizeIsOnlyCutAtZero()
        {
            // SimpleLine reads Canvas.Width/Height, which are NaN until set.
            var unset = new Size(double.NaN, double.NaN);
            Assert.Equal(new Vector(500, -10), GraphicCalculationsWpf.KeepPointInsideBoundaries(new Point(20, 10), unset, new Vector(500, -30)));
        }

        [Fact]
        public void EdgeCountsAsUnchangedOnlyWithTheSameEndPointsInOrder()
        {
            // The tool keeps a drawn contour edge unsnapped when ConnectToClosestLine returns it equal.
            Assert.True(new LineStruct(1, 2, 3, 4) == new LineStruct(1, 2, 3, 4));
            Assert.True(new LineStruct(1, 2, 3, 4) != new LineStruct(3, 4, 1, 2));
        }
    }
}
