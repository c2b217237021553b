using TubeContracts.Enums.QLink;
using TubeContracts.Rollmap;
using TubeContracts.QLink;
using TubeSystem.Objects.Bookmarks;
// ReSharper disable MemberHidesStaticFromOuterClass
// ReSharper disable InconsistentNaming


namespace TubeSystem.Objects.RollMap
{
    /// <summary>
    /// Read-only view of the defect state of a roll: lane on/off changes, inspection and feature
    /// defects, track events, waste and bookmarks.
    /// </summary>
    public interface IDefectsData
    {
        /// <summary>
        /// One entry per lane, recording where a lane was disabled or re-enabled.
        /// </summary>
        ListLaneDisabled[] LaneOffOn { get; }

	    InspectionDefects Defects { get; }

        FeatureDefects FeatureDefects { get; }

	    ListLaneError[] TrackEvents { get; }

	    ListLaneWaste[] LaneWaste { get; }

	    /// <summary>
	    /// A single list, unlike the per-lane LaneWaste array, so it holds waste that covers the
	    /// whole web width.
	    /// </summary>
	    ListLaneWaste WebWaste { get; }

	    DefectBookmarksData Bookmarks { get; }

	    /// <summary>
	    /// Returns the whole counter set in one call so that state, position and all label and
	    /// repeat totals are read together. Reading them through separate calls could mix values
	    /// from different moments.
	    /// </summary>
	    void GetAllMachineCounters(out bool machineStopped, out ProductionStateID aCurrentProductionState, out int aClearCounter, out double aPosition, out int aRepeatCounterTotal, 
	                                out int aLabelCounterTotal, out int aGoodLabelCounterTotal, out int aDefectiveLabelCounterTotal, out int aGoodRepeatCounterTotal, 
	                                out int aDefectiveRepeatCounterTotal,  out LaneProcessingState[] laneStates);

		/// <summary>
		/// Each mask is a bit set telling which collections changed, so callers can refresh only
		/// those. The long masks allow at most 64 flags each.
		/// </summary>
		void GetUpdateMasks(out InspectionDefectsUpdateMasks aDefectsUpdateMask, out FeatureDefectsUpdateMasks featureDefectsUpdateMasks, 
                            out long aTrackEventsUpdateMask, out long aLaneWasteUpdateMask,
                            out long aLaneOffOnUpdateMask);

	    CustomizableBookmarkList CustomBookmarks { get; }
	}

    /// <summary>
    /// Lanes are a bit mask in a uint, so at most 32 lanes can be represented.
    /// </summary>
    public interface IDefectsInfo
    {
        // retuns the mask of lane which are set to "NoDefects and don't count" for a given roll counter
        // current data are proposed for default parameters
        uint GetDisabledLanesMask(int repeat, int laneCount);
    }
}
