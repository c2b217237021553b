using System.Collections.Generic;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Geometry helpers in image pixels.
    /// </summary>
    public static class GraphicCalculations
    {
        /// <summary>
        /// Moves each end of <paramref name="line"/> onto the nearest end of one of
        /// <paramref name="lines"/> at most <paramref name="maximumDistance"/> away; with none in
        /// reach the line is given back unchanged.
        /// </summary>
        public static LineStruct ConnectToClosestLine(LineStruct line, List<LineStruct> lines, int maximumDistance)
        {
            int x1 = line.X1, y1 = line.Y1, x2 = line.X2, y2 = line.Y2;
            Snap(ref x1, ref y1, lines, maximumDistance);
            Snap(ref x2, ref y2, lines, maximumDistance);
            return new LineStruct(x1, y1, x2, y2);
        }

        private static void Snap(ref int x, ref int y, List<LineStruct> lines, int maximumDistance)
        {
            var best = (long)maximumDistance * maximumDistance;
            int bestX = x, bestY = y;
            foreach (var other in lines)
                foreach (var end in new[] { (other.X1, other.Y1), (other.X2, other.Y2) })
                {
                    long distance = (long)(end.Item1 - x) * (end.Item1 - x) + (long)(end.Item2 - y) * (end.Item2 - y);
                    if (distance <= best)
                    {
                        best = distance;
                        bestX = end.Item1;
                        bestY = end.Item2;
                    }
                }
            x = bestX;
            y = bestY;
        }
    }
}
