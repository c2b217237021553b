/*
 * Service contract that the defects client pulls from incrementally. The client reads each counter
 * operation as an int32 count followed by one int32 per lane or track, except that feature and
 * web-waste counters are a single int32. Each range operation returns items from a start index
 * onward, per lane for lane data and for the whole web for feature categories.
 */
namespace RemotableObjects.WcfService.Interface
{
    using System.IO;
    using System.ServiceModel;

    using TubeStorage.Binary.BaseGenericClasses;

    using TubeSystem.Objects;
    using TubeSystem.Objects.Bookmarks;
    using TubeSystem.Objects.RollMap;

    /// <summary>
    /// ServiceKnownType lets WCF serialize these concrete classes where the contract exposes them
    /// through interface-typed members such as IDefectsData.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(ListLaneDisabled))]
    [ServiceKnownType(typeof(BinaryList<LaneDisabledStartStop>))]
    [ServiceKnownType(typeof(LaneDisabledStartStop))]
    [ServiceKnownType(typeof(CustomizableBookmarkList))]
    [ServiceKnownType(typeof(InspectionDefects))]
    [ServiceKnownType(typeof(FeatureLanes))]
    public interface IWcfDataService
    {
        #region Methods

        /// <summary>
        /// lane is zero-based, and from is the number of entries the client already holds for that
        /// lane.
        /// </summary>
        [OperationContract]
        Stream LaneOffOn_GetLaneRange(int lane, int from);

        [OperationContract]
        Stream LaneDisabled_GetCounters();

        [OperationContract]
        Stream Defects_GetSmallCounters();

        [OperationContract]
        Stream Defects_GetMediumCounters();

        [OperationContract]
        Stream Defects_GetLargeCounters();

        [OperationContract]
        Stream Defects_GetDistanceMonitoringCounters();

        [OperationContract]
        Stream Defects_GetDeltaECounters();

        [OperationContract]
        Stream Defects_GetBarcodeCounters();

        [OperationContract]
        Stream Defects_GetOCRCounters();

        [OperationContract]
        Stream Defects_GetSmallLaneRange(int lane, int from);

        [OperationContract]
        Stream Defects_GetMediumLaneRange(int lane, int from);

        [OperationContract]
        Stream Defects_GetLargeLaneRange(int lane, int from);

        /// <summary>
        /// Feature range operations take no lane argument; from is the client's total count for
        /// that category.
        /// </summary>
        [OperationContract]
        Stream Defects_GetBarcodeRange(int from);

        [OperationContract]
        Stream Defects_GetDeltaERange(int from);

        [OperationContract]
        Stream Defects_GetDistanceMonitoringRange(int from);

        [OperationContract]
        Stream Defects_GetOCRRange(int from);

        [OperationContract]
        Stream TrackEvents_GetCounters();

        [OperationContract]
        Stream TrackEvents_GetTrackRange(int track, int from);

        [OperationContract]
        Stream LaneWaste_GetCounters();

        [OperationContract]
        Stream LaneWaste_GetLaneRange(int lane, int from);

        [OperationContract]
        Stream WebWaste_GetCounter();

        [OperationContract]
        Stream WebWaste_GetRange(int from);

        [OperationContract]
        Stream Bookmarks_InspectionOffOn();

        /// <summary>
        /// startWith is the client's current bookmark count.
        /// </summary>
        [OperationContract]
        Stream GetCustomBookmarks(int startWith);

        [OperationContract]
        Stream GetAllMachineCounters();

        [OperationContract]
        Stream GetAllMachineCountersAndMasks();

        /// <summary>
        /// Returns the data object itself, unlike the other operations, which return streams.
        /// </summary>
        [OperationContract]
        IDefectsData GetRemotableObject();

        #endregion Methods
    }
}
