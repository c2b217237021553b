/*
 * Edits a polygon whose vertices live in a WPF Polygon's Points, with one grip per vertex, matched
 * by index. A drag snapshots the vertices on press or in PrepareStartPosition. Each Move(Vector)
 * then rebuilds the vertices from that snapshot plus an offset clamped so the polygon stays on the
 * canvas. Dragging a grip rewrites only its own vertex. AddPoint inserts a vertex next to its
 * nearest neighbour, adds a grip and re-places all of them.
 */
using AuxiliaryFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TubeContracts.Pattern;

namespace ImageUI.WpfControls.Shapes
{
    public class Polygon : ShapeBase
    {
        /// <summary>
        /// Holds the vertices as they were when the current drag began; GetValidOffset and
        /// Move(Vector) measure offsets from these, not from the current points.
        /// </summary>
        protected List<Point> startMovingPoints = new List<System.Windows.Point>();
        public Polygon(ImageControl imageControl, ShapeActions handler, int id = 0) : base(new System.Windows.Shapes.Polygon(), imageControl, handler, id, false)
        {
        }

        public override bool IsValidShape => (element as System.Windows.Shapes.Polygon).Points.Count > 0;

        public PointCollection Points
        {
            get
            {
                return (element as System.Windows.Shapes.Polygon).Points;
            }
            set
            {
                (element as System.Windows.Shapes.Polygon).Points = value;
            }
        }

        public override Rect? BoundingBox 
        {
            get
            {
                // Min and Max throw on an empty point list, so this needs at least one vertex,
                // which is what IsValidShape checks.
                var x1 = Points.Min(p => p.X);
                var y1= Points.Min(p => p.Y);
                var x2 = Points.Max(p => p.X);
                var y2 = Points.Max(p => p.Y);
                return GetValidRectangle(x1, y1, x2 - x1, y2 - y1);
            }
        }
        protected override void Shape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.Shape_MouseLeftButtonDown(sender, e);
            SaveStartMovingPoints();
        }

        protected override void Shape_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release that did not follow a capture on this element is ignored.
            if (!element.IsMouseCaptured)
                return;
            base.Shape_MouseLeftButtonUp(sender, e);
        }

        protected void SaveStartMovingPoints()
        {
            startMovingPoints = (element as System.Windows.Shapes.Polygon).Points.ToList();
        }

        public Vector GetValidOffset(Vector shapeOffset)
        {
            Canvas c = m_imageControl.Canvas;
            // Measures against the snapshot; an empty snapshot makes Min throw.
            double shapeMinX = startMovingPoints.Min(x => x.X) + shapeOffset.X;
            double shapeMinY = startMovingPoints.Min(x => x.Y) + shapeOffset.Y;
            double shapeMaxX = startMovingPoints.Max(x => x.X) + shapeOffset.X;
            double shapeMaxY = startMovingPoints.Max(x => x.Y) + shapeOffset.Y;

            // Example: snapshot X from 10 to 50 and offset -30 give shapeMinX = -20, so X becomes
            // -10 and the leftmost vertex lands on 0. The left check wins, so a polygon wider than
            // the canvas is only kept off the left border.
            if (shapeMinX < 0)
                shapeOffset.X -= shapeMinX; // the left border is crossed
            else if (shapeMaxX >= c.ActualWidth)
                shapeOffset.X -= (shapeMaxX - c.ActualWidth); // the right border is crossed
            if (shapeMinY < 0)
                shapeOffset.Y -= shapeMinY; // the top border is crossed
            else if (shapeMaxY >= c.ActualHeight)
                shapeOffset.Y -= (shapeMaxY - c.ActualHeight); // the bottom border is crossed
            return shapeOffset;
        }

        /// <summary>
        /// bounding rectangle isn't mean here
        /// </summary>
        /// <param name="newBoundingBox"></param>
        public override void Move(Rect newBoundingBox)
        {
            // Only the top-left shift since m_boundingBoxBeforeMove counts; the new width and
            // height are ignored, and the vector returned by Move(Vector) is dropped.
            Rect bbb = m_boundingBoxBeforeMove; // BoundingBoxBeforeMove
            Vector delta = new Vector(newBoundingBox.Left - bbb.Left, newBoundingBox.Top - bbb.Top);
            Move(delta);
        }

        public override Vector Move(Vector shapeOffset)
        {
            List<Point> movedPoints = new List<Point>();
            var points = (element as System.Windows.Shapes.Polygon).Points;
            var boundingBoxBeforeMoving = BoundingBox;
            Vector validOffset = GetValidOffset(shapeOffset);
            // Built from the snapshot, so shapeOffset is the total shift since the drag began and
            // repeated calls do not add up.
            foreach (Point p in startMovingPoints)
            {
                Point moved = p + validOffset;
                movedPoints.Add(moved);
            }
            points.Clear();
            movedPoints.ForEach(x => points.Add(x));
            PlaceGrips();
            var boundingBox = BoundingBox;
            // Returns the step since the previous call: offsets (3, 0) and then (5, 0) from the
            // same start make the second call return (2, 0).
            return new Vector(boundingBox.Value.Left - boundingBoxBeforeMoving.Value.Left, boundingBox.Value.Top - boundingBoxBeforeMoving.Value.Top);
        }

        public void AddPoint(Point p)
        {
            PointCollection points = (element as System.Windows.Shapes.Polygon).Points;
            List<Point> pointList = points.ToList();
            AddPointToList(p, pointList);
            // An unchanged count means AddPointToList dropped a duplicate, so nothing changes and
            // no grip is added.
            if (pointList.Count == points.Count)
                return;
            points.Clear();
            pointList.ForEach(x => points.Add(x));
            // The new grip gets the next index, and PlaceGrips then moves every grip to the vertex
            // with its index, so an insert in the middle still leaves grips and vertices matched.
            AddNewGrip(grips.Count);
            SetTop();
            PlaceGrips();
        }

        protected void AddPointToList(Point p, List<Point> pointList)
        {
            // Exact duplicates are dropped. In that case AddPoint adds no grip.
            if (pointList.Where(x => x == p).Any())
                return;

            // The first three points are simply appended in click order.
            if (pointList.Count < 3)
            {
                pointList.Add(p);
                return;
            }
            // OrderBy is stable, so on a distance tie the vertex that comes earlier in the list
            // wins.
            int indexOfNearestPoint = pointList.IndexOf(pointList.OrderBy(x => GraphicCalculationsWpf.GetDistance(p, x)).First());
            if (indexOfNearestPoint == 0)
            {
                pointList.Insert(0, p);
                return;
            }
            if (indexOfNearestPoint == pointList.Count - 1)
            {
                pointList.Add(p);
                return;
            }
            double dist2 = GraphicCalculationsWpf.GetDistance(pointList[indexOfNearestPoint - 1], p);
            double dist3 = GraphicCalculationsWpf.GetDistance(pointList[indexOfNearestPoint + 1], p);
            // Example: square (0,0),(10,0),(10,10),(0,10) and p = (11,5). By the tie rule the
            // nearest vertex is (10,0) at index 1. Its neighbour (10,10) is closer than (0,0), so
            // p is inserted at index 2, between them.
            if (dist2 < dist3)
                pointList.Insert(indexOfNearestPoint, p);
            else
                pointList.Insert(++indexOfNearestPoint, p);
        }

        public override void PlaceGrips()
        {
            var points = (element as System.Windows.Shapes.Polygon).Points.ToList();
            // Grip i goes to vertex i without firing callbacks; this needs at least as many
            // vertices as grips.
            for (int i = 0, l = grips.Count; i < l; i++)
                grips[i].SetCenterPosition(points[i], false);
        }

        /// <summary>
        /// The grip's Tag is its vertex index, and only that vertex is overwritten with the clamped
        /// center.
        /// </summary>
        protected override void OnGripCenterChanged(Grip sender, Point center)
        {
            (element as System.Windows.Shapes.Polygon).Points[(int)sender.Tag] = center;
        }

        public override void PrepareStartPosition()
        {
            base.PrepareStartPosition();
            // Makes the current vertices the base for the offsets of the next Move(Vector) calls.
            SaveStartMovingPoints();
        }
    }
}
