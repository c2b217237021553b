/*
 * Places the outline box that marks a selected event on the roll map. It reuses the defect
 * selection's horizontal mapping but positions the box on a track row instead of a lane row, and
 * reads every layout value from ConfigurationProvider, which must be assigned before Replace is
 * called.
 */
using System.Windows;
using JalbeNix.RollMap;

namespace JalbeNix.RollMap
{
    internal class EventSelection : DefectSelection
    {
        public override void Replace(double scale, double eventPen_Thickness, int track, double eventPosition,
            bool entireRepeatSelected = false)
        {
            var left = ConfigurationProvider.VirtualX;
            var right = left + ConfigurationProvider.VirtualWidth / ConfigurationProvider.CurrentDefectSize;

            var laneOffsetFactor = ConfigurationProvider.LaneArrangement == JalbeNix.RollMap.LaneArrangement.UpDown
                ? ConfigurationProvider.TrackHeight + ConfigurationProvider.TrackSpace
                : -ConfigurationProvider.TrackHeight - ConfigurationProvider.TrackSpace;
            // This is the top of the track row. For example, with tracksStart 100, TrackHeight 20,
            // TrackSpace 4 and track 2 in UpDown: 100 + 2 * 24 - 10 = 138.
            var height = (ConfigurationProvider.LaneArrangement == JalbeNix.RollMap.LaneArrangement.UpDown
                             ? ConfigurationProvider.tracksStart
                             : ConfigurationProvider.tracksStop)
                         + track * laneOffsetFactor - ConfigurationProvider.TrackHeight / 2.0;

            // In right-to-left mode the index is mirrored within the visible window, and the extra
            // -1.0 keeps the cell's left edge rather than its right edge.
            var horizontalPosition = ConfigurationProvider.RollDirection == RollDirection.LeftRight
                ? eventPosition - left
                : right - eventPosition - 1.0;

            // Shifting up by 5 and adding 10 to the height pads the box by 5 units above and below
            // the track, so the example spans 133 to 163.
            Location = new Point(horizontalPosition * ConfigurationProvider.CurrentDefectSize, height - 5.0);
            Width = eventPen_Thickness;
            Height = ConfigurationProvider.TrackHeight + 10.0;
            Visibility = Visibility.Visible;

            InvalidateVisual();
        }
    }
}
