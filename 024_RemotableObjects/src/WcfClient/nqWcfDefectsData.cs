/*
 * Keeps a client-side copy of inspection results in step with a remote data service by pulling
 * only what is new. Each Update_ method reads a counter stream from the service and compares each
 * remote count with the size of the matching local list. Where the remote side has at least as
 * many, it asks for the range that starts at the local count and appends the deserialized items. A
 * uint mask picks which lanes or tracks take part, bit 0 meaning index 0, and a null or defaulted
 * mask means all of them. Calling UpdateAllDataOpt sets autoUpdate, after which the overridden
 * properties refresh themselves on each read before returning the inherited lists.
 */
namespace RemotableObjects.WcfClient
{
    using System;
    using System.IO;
    using RemotableObjects.WcfService.Implementation;
    using RemotableObjects.WcfService.Interface;
    using TubeContracts.Enums;
    using TubeContracts.Enums.Inspection;
    using TubeContracts.Enums.QLink;
    using TubeContracts.Inspection;
    using TubeContracts.QLink;
    using TubeRecorder;
    using TubeStorage.Binary;
    using TubeStorage.Binary.BaseGenericClasses;
    using TubeSystem.Objects;
    using TubeSystem.Objects.Bookmarks;
    using TubeSystem.Objects.RollMap;

    public class nqWcfDefectsData : DefectsData
    {
        #region Fields

        /// <summary>
        /// Service proxy used for every fetch; when it is null, the update methods that test it
        /// return without fetching anything.
        /// </summary>
        private IWcfDataService _remoteProvider;
        /// <summary>
        /// False until UpdateAllDataOpt sets it; when true, reading LaneOffOn, Defects,
        /// TrackEvents, CustomBookmarks, LaneWaste or WebWaste first pulls new data, and the
        /// lane-masked updates then select all lanes.
        /// </summary>
        protected bool autoUpdate;

        /// <summary>
        /// Inspection on/off list handed to Bookmarks; each refresh replaces it with the
        /// deserialized list instead of appending, so this initial instance lasts only until
        /// Update_InspectionOffOn runs with a service present.
        /// </summary>
        public ListOffOn _bookmarks_InspectionOffOn = new ListOffOn(200, 0);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Stores the proxy and passes the registrar to the base class; nothing is fetched here, so
        /// the first pull happens in UpdateAllDataOpt or in a property read once autoUpdate is on.
        /// </summary>
        public nqWcfDefectsData(IWcfDataService aRemoteProvider, DefectPresentersRegistrar aDefectPresentersRegistrar)
            : base(aDefectPresentersRegistrar)
        {
            _remoteProvider = aRemoteProvider;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Runs one refresh pass with masks the caller chooses; the mask outputs of
        /// GetAllMachineCountersAndMasks have exactly these types and can be passed straight in. A
        /// zero mask skips its category, and of the feature masks only the barcode one gates a
        /// fetch. aSetAutoUpdate is stored first but governs only later property reads, because
        /// this pass calls the Update_ methods directly.
        /// </summary>
        public void UpdateAllDataOpt(
            InspectionDefectsUpdateMasks aInspectionDefectsUpdateMask,
            FeatureDefectsUpdateMasks featureDefectsUpdateMasks,
            uint aTrackEventsUpdateMask,
            uint aLaneWasteUpdateMask,
            uint aLaneOffOnUpdateMask,
            bool aSetAutoUpdate)
        {
            autoUpdate = aSetAutoUpdate;

            Update_LaneWaste(aLaneWasteUpdateMask);
            Update_InspectionDefects(aInspectionDefectsUpdateMask);
            Update_FeatureDefects(featureDefectsUpdateMasks);
            Update_LaneOffOn(aLaneOffOnUpdateMask);

            Update_TrackEvents(aTrackEventsUpdateMask);
            Update_CustomBookmarks();

            // Reading InspectionOffOnCollection always re-reads the whole on/off list, so
            // Bookmarks gets the newly replaced instance on every pass.
            Bookmarks.InspectionOffOnCollection = InspectionOffOnCollection;
        }

        /// <summary>
        /// Decodes one snapshot in a fixed order that must match the writer: a bool, the production
        /// state as int32, the clear counter, the position as a double, six int32 totals, then an
        /// int32 lane count and one int32 state per lane. That is 1 + 4 + 4 + 8 + 24 = 41 bytes
        /// before the lane count; three lanes then add 4 + 12 bytes.
        /// </summary>
        public override void GetAllMachineCounters(
            out bool machineStopped,
            out ProductionStateID aCurrentProductionState,
            out int aClearCounter,
            out double aPosition,
            out int aRepeatCounterTotal,
            out int aLabelCounterTotal,
            out int aGoodLabelCounterTotal,
            out int aDefectiveLabelCounterTotal,
            out int aGoodRepeatCounterTotal,
            out int aDefectiveRepeatCounterTotal,
            out LaneProcessingState[] laneStates)
        {
            var stream = _remoteProvider.GetAllMachineCounters();

            var br = new BinaryReader(stream);

            machineStopped = br.ReadBoolean();
            aCurrentProductionState = (ProductionStateID)br.ReadInt32();
            aClearCounter = br.ReadInt32();
            aPosition = br.ReadDouble();
            aRepeatCounterTotal = br.ReadInt32();
            aLabelCounterTotal = br.ReadInt32();
            aGoodLabelCounterTotal = br.ReadInt32();
            aDefectiveLabelCounterTotal = br.ReadInt32();
            aGoodRepeatCounterTotal = br.ReadInt32();
            aDefectiveRepeatCounterTotal = br.ReadInt32();

            // A lane count of zero gives an empty array.
            var laneCount = br.ReadInt32();
            laneStates = new LaneProcessingState[laneCount];
            for (int l = 0; l < laneCount; l++)
            {
                laneStates[l] = (LaneProcessingState)br.ReadInt32();
            }
        }

        /// <summary>
        /// Reads the same leading layout as GetAllMachineCounters, lane states included, and then
        /// the masks: three int64 inspection masks, four int64 feature masks and three uint32 masks
        /// for track events, lane waste and lane on/off. Adding or reordering a field on either
        /// side shifts every read after it.
        /// </summary>
        public void GetAllMachineCountersAndMasks(
            out bool aMachineStopped,
            out ProductionStateID aCurrentProductionState,
            out int aClearCounter,
            out double aPosition,
            out int aRepeatCounterTotal,
            out int aLabelCounterTotal,
            out int aGoodLabelCounterTotal,
            out int aDefectiveLabelCounterTotal,
            out int aGoodRepeatCounterTotal,
            out int aDefectiveRepeatCounterTotal,
            out InspectionDefectsUpdateMasks aInspectionDefectsUpdateMask,
            out FeatureDefectsUpdateMasks featureDefectsUpdateMasks,
            out uint aTrackEventsUpdateMask,
            out uint aLaneWasteUpdateMask,
            out uint aLaneOffOnUpdateMask,
            out LaneProcessingState[] laneStates)
        {
            var stream = _remoteProvider.GetAllMachineCountersAndMasks();

            var br = new BinaryReader(stream);

            aMachineStopped = br.ReadBoolean();
            aCurrentProductionState = (ProductionStateID)br.ReadInt32();
            aClearCounter = br.ReadInt32();
            aPosition = br.ReadDouble();
            aRepeatCounterTotal = br.ReadInt32();
            aLabelCounterTotal = br.ReadInt32();
            aGoodLabelCounterTotal = br.ReadInt32();
            aDefectiveLabelCounterTotal = br.ReadInt32();
            aGoodRepeatCounterTotal = br.ReadInt32();
            aDefectiveRepeatCounterTotal = br.ReadInt32();

            var laneStatesCount = br.ReadInt32();
            laneStates = new LaneProcessingState[laneStatesCount];
            for (int l = 0; l < laneStatesCount; l++)
            {
                laneStates[l] = (LaneProcessingState)br.ReadInt32();
            }

            // Object initializers run in textual order, so Small, Medium and Large are taken from
            // the stream in exactly that order.
            aInspectionDefectsUpdateMask = new InspectionDefectsUpdateMasks
            {
                Small = br.ReadInt64(),
                Medium = br.ReadInt64(),
                Large = br.ReadInt64()
            };

            // The same initializer order fixes the stream order here: DistanceMonitoring, DeltaE,
            // Barcode, OCR.
            featureDefectsUpdateMasks = new FeatureDefectsUpdateMasks
            {
                DistanceMonitoring = br.ReadInt64(),
                DeltaE = br.ReadInt64(),
                Barcode = br.ReadInt64(),
                OCR = br.ReadInt64()
            };

            aTrackEventsUpdateMask = br.ReadUInt32();
            aLaneWasteUpdateMask = br.ReadUInt32();
            aLaneOffOnUpdateMask = br.ReadUInt32();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// With autoUpdate on, every read first appends new on/off entries for all selectable
        /// lanes, so each read costs service round trips.
        /// </summary>
        public override ListLaneDisabled[] LaneOffOn
        {
            get
            {
                if (autoUpdate)
                    Update_LaneOffOn();
                return m_LaneOffOn;
            }
        }

        /// <summary>
        /// The counter stream is an int32 lane count followed by one int32 per lane. Lane i takes
        /// part only if bit i of the mask is set; updateMask walks 1, 2, 4 and so on and becomes 0
        /// after 32 shifts, so only lanes 0 to 31 can be selected. For example, mask 5 (binary 101)
        /// with three lanes updates lanes 0 and 2, while lane 1's counter is still read so the
        /// stream stays aligned.
        /// </summary>
        protected void Update_LaneOffOn(uint aLaneOffOnUpdateMask = uint.MaxValue)
        {
            if (_remoteProvider != null && aLaneOffOnUpdateMask != 0)
            {
                var LaneDisabledCounters = _remoteProvider.LaneDisabled_GetCounters();
                var laneCounters = new BinaryReader(LaneDisabledCounters);

                var laneCount = laneCounters.ReadInt32();

                uint updateMask = 1;

                for (int i = 0; i < laneCount; i++)
                {
                    var counter = laneCounters.ReadInt32();

                    var uMask = aLaneOffOnUpdateMask & updateMask;
                    updateMask <<= 1;

                    if (uMask > 0 && counter > 0)
                    {
                        // The local count is used as the start index, so only new entries are
                        // requested.
                        var startFrom = m_LaneOffOn[i].Count;
                        // A remote count below the local count skips the lane; an equal count
                        // still issues the request, starting at the local end.
                        if (counter - startFrom >= 0)
                        {
                            var laneStream = _remoteProvider.LaneOffOn_GetLaneRange(lane: i, from: startFrom);
                            var newItems = new BinaryReader(laneStream);

                            var l = io.BinaryRead(newItems) as ListLaneDisabled;

                            // Appends to the existing list, so m_LaneOffOn needs an entry for
                            // every lane index the service counts.
                            m_LaneOffOn[i].AddRange(l);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With autoUpdate on, lane waste is refreshed before defects on each read, for all lanes
        /// and all three sizes.
        /// </summary>
        public override InspectionDefects Defects
        {
            get
            {
                if (autoUpdate)
                {
                    Update_LaneWaste();
                    Update_InspectionDefects();
                }
                return m_Defects;
            }
        }

        /// <summary>
        /// Turns the optional long masks into per-size uint masks, each defaulting to all lanes
        /// when no mask object is given, then updates small, medium and large in that order through
        /// the per-size routine.
        /// </summary>
        private void Update_InspectionDefects(InspectionDefectsUpdateMasks defectsUpdateMasks = null)
        {
            uint aDefectsSmallUpdateMask = uint.MaxValue;
            uint aDefectsMediumUpdateMask = uint.MaxValue;
            uint aDefectsLargeUpdateMask = uint.MaxValue;

            if (defectsUpdateMasks != null)
            {
                // The explicit long-to-uint cast keeps only the low 32 bits in the default
                // unchecked context, which covers the 32 lane bits the routine can test.
                aDefectsSmallUpdateMask = (uint)defectsUpdateMasks.Small;
                aDefectsMediumUpdateMask = (uint)defectsUpdateMasks.Medium;
                aDefectsLargeUpdateMask = (uint)defectsUpdateMasks.Large;
            }

            // The counter stream is fetched here, before the routine tests the mask, and the
            // matching range method is passed as a delegate taking lane and start index.
            Update_InspectionDefects(
                _remoteProvider.Defects_GetSmallCounters(),
                _remoteProvider.Defects_GetSmallLaneRange,
                LaneDefectSize.Small,
                aDefectsSmallUpdateMask);

            Update_InspectionDefects(
                _remoteProvider.Defects_GetMediumCounters(),
                _remoteProvider.Defects_GetMediumLaneRange,
                LaneDefectSize.Medium,
                aDefectsMediumUpdateMask);

            Update_InspectionDefects(
                _remoteProvider.Defects_GetLargeCounters(),
                _remoteProvider.Defects_GetLargeLaneRange,
                LaneDefectSize.Large,
                aDefectsLargeUpdateMask);
        }

        /// <summary>
        /// Works like Update_LaneOffOn, but the start index is the local defect count for this lane
        /// and size, read from m_Defects even for lanes the mask skips. New errors go into both
        /// m_Defects and RepeatErrors from the same batch, and an empty batch changes neither. For
        /// example, remote 7 and local 4 for lane 1 of Small request Defects_GetSmallLaneRange(1,
        /// 4).
        /// </summary>
        protected void Update_InspectionDefects(Stream countersStream, Func<int, int, Stream> GetLaneRangeFunc, LaneDefectSize defectSize, uint aDefectsUpdateMask)
        {
            if (_remoteProvider != null && aDefectsUpdateMask != 0)
            {
                var defectCounters = new BinaryReader(countersStream);

                var laneCount = defectCounters.ReadInt32();

                uint updateMask = 1;

                for (int i = 0; i < laneCount; i++)
                {
                    var counter = defectCounters.ReadInt32();
                    var defectCountOfLaneByDefectSize = m_Defects.GetDefectCountOfLaneBySize(i, defectSize);

                    var uMask = aDefectsUpdateMask & updateMask;
                    updateMask <<= 1;

                    if (uMask > 0 && counter > 0 && counter - defectCountOfLaneByDefectSize >= 0)
                    {
                        var laneStream = GetLaneRangeFunc(i, defectCountOfLaneByDefectSize);
                        var newItems = new BinaryReader(laneStream);

                        var l = io.BinaryRead(newItems) as ListLaneError;
                        if (l.Count > 0)
                        {
                            m_Defects.AddRange(l);
                            RepeatErrors.AddLaneErrors(l);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the barcode category is fetched, gated by updateMaskBarcode; its start index is the
        /// total local barcode count in m_FeatureDefects, not a per-lane count.
        /// </summary>
        private void Update_FeatureDefects(FeatureDefectsUpdateMasks defectsUpdateMasks = null)
        {
            uint updateMaskDistanceMonitoring = uint.MaxValue;
            uint updateMaskDeltaE = uint.MaxValue;
            uint updateMaskBarcode = uint.MaxValue;
            uint updateMaskOCR = uint.MaxValue;

            if (defectsUpdateMasks != null)
            {
                updateMaskDistanceMonitoring = (uint)defectsUpdateMasks.DistanceMonitoring;
                updateMaskDeltaE = (uint)defectsUpdateMasks.DeltaE;
                updateMaskBarcode = (uint)defectsUpdateMasks.Barcode;
                updateMaskOCR = (uint)defectsUpdateMasks.OCR;
            }

           
            // bar code
            Update_FeatureDefects(
                _remoteProvider.Defects_GetBarcodeCounters(),
                _remoteProvider.Defects_GetBarcodeRange,
                m_FeatureDefects.GetDefectCount(DefectCategory.Barcode),
                updateMaskBarcode);
            
        }

        /// <summary>
        /// A feature category has one counter for the whole web, not one per lane, so the mask is
        /// only tested for zero and not bit by bit. Unlike the lane methods, a fetch needs the
        /// remote count to be strictly greater than the local one. For example, remote 8 and local
        /// 5 request from index 5, while remote 5 and local 5 fetch nothing.
        /// </summary>
        protected void Update_FeatureDefects(Stream countersStream, Func<int, Stream> GetLaneRangeFunc, int defectCountOnLane, uint aDefectsUpdateMask)
        {
            if (_remoteProvider != null && aDefectsUpdateMask != 0)
            {
                var defectCounters = new BinaryReader(countersStream);

                var counter = defectCounters.ReadInt32();

                if (counter > 0 && counter - defectCountOnLane > 0)
                {
                    var laneStream = GetLaneRangeFunc(defectCountOnLane);
                    var newItems = new BinaryReader(laneStream);

                    var l = io.BinaryRead(newItems) as ListLaneError;
                    if (l.Count > 0)
                    {
                        foreach (var item in l)
                        {
                            m_FeatureDefects.Add(item);
                        }

                        RepeatErrors.AddLaneErrors(l);
                    }
                }
            }
        }

        /// <summary>
        /// With autoUpdate on, each read first pulls new events for the tracks the counter stream
        /// reports, within the 32 mask bits.
        /// </summary>
        public override ListLaneError[] TrackEvents
        {
            get
            {
                if (autoUpdate)
                    Update_TrackEvents();
                return _trackEvents;
            }
        }

        /// <summary>
        /// Follows the same incremental walk as Update_LaneOffOn over tracks, with the local count
        /// of _trackEvents[i] as the start index; _trackEvents needs an entry for each counted
        /// track.
        /// </summary>
        protected void Update_TrackEvents(uint aTrackEventsUpdateMask = uint.MaxValue)
        {
            if (_remoteProvider != null && aTrackEventsUpdateMask != 0)
            {
                var trackEventCounters = new BinaryReader(_remoteProvider.TrackEvents_GetCounters());

                var trackCount = trackEventCounters.ReadInt32();

                uint updateMask = 1;

                for (int i = 0; i < trackCount; i++)
                {
                    var counter = trackEventCounters.ReadInt32();

                    var uMask = aTrackEventsUpdateMask & updateMask;
                    updateMask <<= 1;

                    if (uMask > 0 && counter > 0)
                    {
                        var startWithIndex = _trackEvents[i].Count;
                        if (counter - startWithIndex >= 0)
                        {
                            var trackEventStream = _remoteProvider.TrackEvents_GetTrackRange(track: i, from: startWithIndex);
                            var newItems = new BinaryReader(trackEventStream);

                            var l = io.BinaryRead(newItems) as ListLaneError;

                            _trackEvents[i].AddRange(l);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With autoUpdate on, each read first appends the bookmarks the service holds beyond the
        /// local count.
        /// </summary>
        public override CustomizableBookmarkList CustomBookmarks
        {
            get
            {
                if (autoUpdate)
                    Update_CustomBookmarks();
                return base.CustomBookmarks;
            }
        }

        /// <summary>
        /// There is no counter check here: each call requests bookmarks starting at the local count
        /// and adds whatever list comes back.
        /// </summary>
        protected void Update_CustomBookmarks()
        {
            if (_remoteProvider == null)
                return;

            var bookMarkStream = _remoteProvider.GetCustomBookmarks(base.CustomBookmarks.Count);
            var newItems = new BinaryReader(bookMarkStream);

            var l = io.BinaryRead(newItems) as CustomizableBookmarkList;

            base.CustomBookmarks.Add(l);
        }

        /// <summary>
        /// Lane waste and web waste refresh together, so reading either LaneWaste or WebWaste
        /// updates both.
        /// </summary>
        public override ListLaneWaste[] LaneWaste
        {
            get
            {
                if (autoUpdate)
                    Update_LaneWaste();
                return m_LaneWaste;
            }
        }

        public override ListLaneWaste WebWaste
        {
            get
            {
                if (autoUpdate)
                    Update_LaneWaste();
                return m_WebWaste;
            }
        }

        /// <summary>
        /// Runs the per-lane incremental walk over m_LaneWaste and then a single-counter step for
        /// web waste; the web-waste step ignores the mask bits, so any nonzero mask runs it.
        /// </summary>
        protected void Update_LaneWaste(uint aLaneWasteUpdateMask = uint.MaxValue)
        {
            if (_remoteProvider != null && aLaneWasteUpdateMask != 0)
            {
                BinaryReader br;
                var trackEventCounters = new BinaryReader(_remoteProvider.LaneWaste_GetCounters());

                var trackCount = trackEventCounters.ReadInt32();

                uint updateMask = 1;

                for (int i = 0; i < trackCount; i++)
                {
                    var counter = trackEventCounters.ReadInt32();

                    var uMask = aLaneWasteUpdateMask & updateMask;
                    updateMask <<= 1;

                    if (uMask > 0 && counter > 0)
                    {
                        var startWithIndex = m_LaneWaste[i].Count;
                        if (counter - startWithIndex >= 0)
                        {
                            var trackEventStream = _remoteProvider.LaneWaste_GetLaneRange(lane: i, from: startWithIndex);
                            br = new BinaryReader(trackEventStream);

                            var l = io.BinaryRead(br) as ListLaneWaste;

                            m_LaneWaste[i].AddRange(l);
                        }
                    }
                }

                {
                    // Web waste is one list, and the counter minus the local size is the number of
                    // new items. A difference of zero or more requests WebWaste_GetRange from the
                    // local size, and a negative one skips it; for example, counter 12 and local
                    // 10 request from index 10.
                    var webWasteStream = _remoteProvider.WebWaste_GetCounter();

                    var trackEventCounters2 = new BinaryReader(webWasteStream);
                    var counter = trackEventCounters2.ReadInt32();
                    var webWaste = counter - m_WebWaste.Count;
                    if (webWaste >= 0)
                    {
                        var trackEventStream = _remoteProvider.WebWaste_GetRange(m_WebWaste.Count);
                        br = new BinaryReader(trackEventStream);

                        var l = io.BinaryRead(br) as ListLaneWaste;

                        m_WebWaste.AddRange(l);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this refreshes on every read, whether or not autoUpdate is
        /// set.
        /// </summary>
        public ListOffOn InspectionOffOnCollection
        {
            get
            {
                Update_InspectionOffOn();
                return _bookmarks_InspectionOffOn;
            }
        }

        /// <summary>
        /// Replaces the whole list with the service's current one instead of appending; if the
        /// payload is not a ListOffOn, the as cast leaves the field null.
        /// </summary>
        protected void Update_InspectionOffOn()
        {
            if (_remoteProvider != null)
            {
                var stream = _remoteProvider.Bookmarks_InspectionOffOn();

                var br = new BinaryReader(stream);

                var c = io.BinaryRead(br);

                _bookmarks_InspectionOffOn = c as ListOffOn;
            }
        }

        #endregion Private Methods
        #region Static Fields

        /// <summary>
        /// Static, so one reader set up from RegisterKnownBinaryTubeScanTypes.Instance serves every
        /// instance and every deserialization in this class.
        /// </summary>
        private static BinaryTypeIO io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);

        #endregion
    }
}
