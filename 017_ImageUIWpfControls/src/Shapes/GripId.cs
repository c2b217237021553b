namespace ImageUI.WpfControls.Shapes
{
    /// <summary>
    /// Grips of a rectangle based shape, clockwise from the top-left corner: corners and edge
    /// midpoints.
    /// </summary>
    public enum GripId
    {
        NorthWest,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
    }
}
