using System.Windows;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Reported when the detail view on the traversing camera image was moved: its centre before
    /// and after the move, in cylinder image coordinates, and the offset between the two.
    /// </summary>
    public class DetailViewLocationChangedArguments
    {
        public DetailViewLocationChangedArguments(Point previousCenterPosition, Point newCenterPosition)
        {
            PreviousCenterPosition = previousCenterPosition;
            NewCenterPosition = newCenterPosition;
        }

        public Point PreviousCenterPosition { get; }
        public Point NewCenterPosition { get; }

        /// <summary>
        /// New minus previous centre; zero when the event was raised without a move.
        /// </summary>
        public Vector Offset => NewCenterPosition - PreviousCenterPosition;
    }
}
