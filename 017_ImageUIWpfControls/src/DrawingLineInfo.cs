namespace ImageUI.WpfControls
{
    /// <summary>
    /// One stroke segment drawn by pen or eraser (or a contour edge): start and end pixel and the
    /// pen size in pixels. A zero-length segment paints a single dot of that size.
    /// </summary>
    public class DrawingLineInfo
    {
        /// <summary>
        /// A contour edge is drawn one pixel wide.
        /// </summary>
        private const int ContourThickness = 1;

        public int X1 { get; set; }
        public int Y1 { get; set; }
        public int X2 { get; set; }
        public int Y2 { get; set; }
        public int Thickness { get; set; }

        public DrawingLineInfo(int x1, int y1, int x2, int y2, int thickness)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Thickness = thickness;
        }

        public DrawingLineInfo(LineStruct line) : this(line.X1, line.Y1, line.X2, line.Y2, ContourThickness)
        {
        }
    }
}
