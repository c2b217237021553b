/*
 * Per-repeat settings: an indexer by SettingsType, an inspection switch, reference info, roll
 * ticket, lanes, a disabled-lane mask and web lanes.
 */
using TubeContracts.Configuration;
using TubeContracts.Inspection.ReferenceImage;
using TubeContracts.QLink;

namespace TubeContracts.Inspection
{
    public interface IRepeatSettings
    {
        ISettings this[SettingsType t] { get; }
        bool InspectionEnabled { get; }
        IReferenceRepeatInfo ReferenceImageInfo { get; }
        IRollTicket RollTicket { get; }
        ILane[] Lanes { get; }
        uint DisabledLanesMask { get; }
        IWebLane[] WebLanes { get; set; }
    }
}
