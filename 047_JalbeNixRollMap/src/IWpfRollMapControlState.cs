/*
 * Read-only contract exposing roll map sizes, scroll and scale values, drag modes and zone
 * selection flags.
 */
namespace JalbeNix.RollMap
{
    public interface IWpfRollMapControlState
    {
        double CurrentDefectSize { get; }
        double VirtualWidth { get; }
        double hsMaximum { get; }
        double XScaleFactor { get; }

        double Maximum { get; }
        double Minimum { get; }
        /// <summary>
        /// The same drag flags are settable in IWpfRollMapControlConfiguration but read-only here.
        /// </summary>
        bool IsDraggingZoomEnabled { get; }
        bool IsDraggingUserWasteZoneEnabled { get; }
        bool IsDraggingUserIgnoreZoneEnabled { get; }
        bool IsDraggingLaneEnabled { get; }
        bool IsCreateWebUserWasteZones { get; }
        bool HasSelectedUserWasteZones { get; }
        bool HasSelectedUserIgnoreZones { get; }
    }
}
