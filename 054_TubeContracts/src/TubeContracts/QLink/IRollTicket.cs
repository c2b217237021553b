/*
 * Describes a full roll ticket, extending IRollTicketInfo with a state and per-state timestamps,
 * repeat and defect counters, lane states and lane ids, a hash and length conversions. Two events
 * announce lane state and lane id changes. The single-lane setters take a notifyChange flag, while
 * the bulk setters take whole arrays.
 */
using System;
using TubeContracts.Enums.QLink;
using TubeContracts.IO;

namespace TubeContracts.QLink
{
    public delegate void LaneStateChangedDelegate(StateChangedEventArgs e);
    /// <summary>
    /// Handlers receive the lane index with both the old and the new id, so they can update lookups
    /// keyed by the old one.
    /// </summary>
    public delegate void LaneIDChangedDelegate(int lane, string oldName, string newName);

    public interface IRollTicket : IRollTicketInfo, IBinaryBase
    {
        event LaneStateChangedDelegate LaneStateChanged;
        event LaneIDChangedDelegate LaneIDChanged;

        DateTime CreationDate { get; }
        int DefectCounter { get; set; }
        double DefectRate { get; }
        int InspectionOffCounter { get; set; }
        int LastAutoCreatedUserWasteIndex { get; }
        DateTime CreationTime { get; }
        DateTime PendingTime { get; }
        DateTime DeletedTime { get; }
        DateTime SkippedTime { get; }
        DateTime SealedTime { get; }
        DateTime FinishedTime { get; }
        DateTime ArchivedTime { get; }
        Inspection.IRepeatConfig RepeatConfig { get; set; }
        int RepeatCounter { get; set; }

        RollState State { get; }

        string TemplateName { get; }


        double TotalLength_m { get; }

        /// <summary>
        /// These conversions all start from a double repeat count, giving metres, millimetres,
        /// labels or images, while ToRepeats goes back from millimetres.
        /// </summary>
        double ToLength_m(double repeatCount);
        double ToLength_mm(double repeatCount);

        double ToRepeats(double length_mm);

        double ToLabels(double repeatCount);

        double ToImages(double repeatCount);

        string Version { get; }


        IRollTicket Clone();
        void ChangeState(RollState newState);
        Boolean IsSameRollAs(IRollTicket other);
        String ToString();

        RollTicketUsage AllowedUsage { get; }
        bool IsValid { get; }

        string RollHash { get; }

        double LostMeters { get; set; }

        double LostRepeats { get; }

        DateTime StateTime { get; }

        bool CorrectDirectoryName();


        bool TryUpdateHash(RollTicketUsage explicitUsage = RollTicketUsage.None);

        void UpdateCounter(int repeats, int defects, int notInspected);

        /// <summary>
        /// The method returns a bool, and notifyChange is true when omitted; ChangeLaneID uses the
        /// same default.
        /// </summary>
        bool ChangeLaneState(int lane, LaneProcessingState state, bool notifyChange = true);

        void ChangeLaneStates(LaneProcessingState[] states);
        
        void UpdateLanes(Inspection.IRepeatConfig repeatConfig);
        
        bool ChangeLaneID(int lane, string id, bool notifyChange = true);

        void ChangeLaneIDs(string[] ids);

        LaneProcessingState GetLaneState(int laneIndex);

        LaneProcessingState[] GetLaneStates();

        String GetLaneID(int laneIndex);

        String[] GetLaneIDs();
    }
}
