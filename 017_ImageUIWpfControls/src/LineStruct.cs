namespace ImageUI.WpfControls
{
    /// <summary>
    /// A straight line between two pixel positions, e.g. a contour edge drawn in the zone editor.
    /// Two lines are equal when both end points are equal in the same order.
    /// </summary>
    public struct LineStruct
    {
        public int X1;
        public int Y1;
        public int X2;
        public int Y2;

        public LineStruct(int x1, int y1, int x2, int y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public static bool operator ==(LineStruct a, LineStruct b)
        {
            return a.X1 == b.X1 && a.Y1 == b.Y1 && a.X2 == b.X2 && a.Y2 == b.Y2;
        }

        public static bool operator !=(LineStruct a, LineStruct b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is LineStruct && this == (LineStruct)obj;
        }

        public override int GetHashCode()
        {
            return ((X1 * 397 ^ Y1) * 397 ^ X2) * 397 ^ Y2;
        }
    }
}
