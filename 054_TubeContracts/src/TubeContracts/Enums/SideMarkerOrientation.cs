namespace TubeContracts.Enums
{
    /// <summary>
    /// Specifies the side marker orientations.
    /// </summary>
    public enum SideMarkerOrientation
    {
        /// <summary>
        /// Values follow declaration order from 0; the order is Bottom, Left, Top, Right.
        /// </summary>
        Bottom,
        Left,
        Top,
        Right,
    }
}
