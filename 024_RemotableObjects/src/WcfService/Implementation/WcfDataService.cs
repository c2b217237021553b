/*
 * Single-instance service that exposes an IDefectsData object, given as the first setup parameter,
 * to remote clients as binary streams. Range methods cast a list from that object to BinaryList
 * and serialize it from a client-supplied index with a shared BinaryTypeIO. Counter methods write
 * counts with BinaryWriter into a MemoryStream that is rewound before return. InitializeService
 * must run through SetupParameters before any other call, since every method reads
 * RemotableObjectInstance.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

using TubeContracts.Enums;
using TubeContracts.Enums.Inspection;
using TubeContracts.Enums.QLink;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeStorage.Binary.BaseGenericClasses;
using TubeSystem.Objects;
using TubeSystem.Objects.Bookmarks;
using TubeSystem.Objects.RollMap;

using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfService.Implementation
{
    [ServiceBehaviorAttribute( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]   //single ignores thread ID     
    public class WcfDataService : BaseWcfService, IWcfDataService
    {
        /// <summary>
        /// Static, so every instance of this service shares one serializer set up with the known
        /// binary tube types.
        /// </summary>
        private static BinaryTypeIO        io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
        /// <summary>
        /// Set by InitializeService; null until SetupParameters has been called.
        /// </summary>
        protected IDefectsData             RemotableObjectInstance;

        /// <summary>
        /// parms[0] must be an IDefectsData: another type makes the cast throw
        /// InvalidCastException, and an empty array throws IndexOutOfRangeException.
        /// </summary>
        protected override void InitializeService(params object[] parms)
        {
            RemotableObjectInstance = (IDefectsData)parms[0];
        }

        #region /* Lane Offon */

        public Stream LaneOffOn_GetLaneRange(int lane, int from)
        {
            // lane indexes the LaneOffOn array and must be within its bounds; the element must
            // really be a BinaryList<LaneDisabledStartStop> or the cast throws.
            var list = (BinaryList<LaneDisabledStartStop>)RemotableObjectInstance.LaneOffOn[lane];
            return list.RemoteToBinaryStreamWithLast(io, from);
        }

        #endregion /* Lane Offon */
        #region /* Defects */

        /// <summary>
        /// The three size variants differ only in the LaneDefectSize passed; each serializes that
        /// lane's defects starting at index from.
        /// </summary>
        public Stream Defects_GetSmallLaneRange(int lane, int from)
        {
            var list = (BinaryList<LaneError>)RemotableObjectInstance.Defects.GetAllDefectsFromLaneByDefectSize(lane, LaneDefectSize.Small);
            return list.RemoteToBinaryStreamWithLast(io, from);
        }
        public Stream Defects_GetMediumLaneRange(int lane, int from)
        {
            var list = (BinaryList<LaneError>)RemotableObjectInstance.Defects.GetAllDefectsFromLaneByDefectSize(lane, LaneDefectSize.Medium);
            return list.RemoteToBinaryStreamWithLast(io, from);
        }

        public Stream Defects_GetLargeLaneRange(int lane, int from)
        {
            var list = (BinaryList<LaneError>)RemotableObjectInstance.Defects.GetAllDefectsFromLaneByDefectSize(lane, LaneDefectSize.Large);
            return list.RemoteToBinaryStreamWithLast(io, from);
        }

        /// <summary>
        /// Feature-defect ranges pass the category to FeatureDefects, which serializes with the
        /// shared io itself.
        /// </summary>
        public Stream Defects_GetBarcodeRange(int from)
        {
            return RemotableObjectInstance.FeatureDefects.RemoteToBinaryStreamWithLast(DefectCategory.Barcode, io, from);
        }
        public Stream Defects_GetDeltaERange(int from)
        {
            return RemotableObjectInstance.FeatureDefects.RemoteToBinaryStreamWithLast(DefectCategory.DeltaE, io, from);
        }
        public Stream Defects_GetDistanceMonitoringRange(int from)
        {
            return RemotableObjectInstance.FeatureDefects.RemoteToBinaryStreamWithLast(DefectCategory.DistanceMonitoring, io, from);
        }

        public Stream Defects_GetOCRRange(int from)
        {
            return RemotableObjectInstance.FeatureDefects.RemoteToBinaryStreamWithLast(DefectCategory.OCR, io, from);
        }

        #endregion /* Defects */
        #region /* TrackEvents */
        public Stream TrackEvents_GetTrackRange(int track, int from)
        {
            // Track events are stored as LaneError lists, one per track.
            var list = (BinaryList<LaneError>)RemotableObjectInstance.TrackEvents[track];
            return list.RemoteToBinaryStreamWithLast(io, from);
        }
        #endregion /* TrackEvents */

        #region /* Waste */
        public Stream LaneWaste_GetLaneRange(int lane, int from)
        {
            var list = (BinaryList<WasteStartStop>)RemotableObjectInstance.LaneWaste[lane]; 
            return list.RemoteToBinaryStreamWithLast(io, from);
        }

        public Stream WebWaste_GetRange(int from)
        {
            // Web waste is a single list with no lane index.
            var list = (BinaryList<WasteStartStop>)RemotableObjectInstance.WebWaste;
            return list.RemoteToBinaryStreamWithLast(io, from);
        }

        #endregion

        #region /* Bookmarks */

        public  Stream Bookmarks_InspectionOffOn()
        {
            var list = (BinaryList<OffOn>)RemotableObjectInstance.Bookmarks.InspectionOffOnCollection;
            // Starts at entry 0, so each call sends the whole inspection off/on collection.
            return list.RemoteToBinaryStreamWithLast(io, 0);
        }

        #endregion /* Bookmarks */
        #region /* counters */
        public Stream Defects_GetSmallCounters()
        {
            // Size counters use the fixed 64-lane layout of GetListCounters, while the feature
            // counters below send one count.
            return GetListCounters(RemotableObjectInstance.Defects, LaneDefectSize.Small);
        }
        public Stream Defects_GetMediumCounters()
        {
            return GetListCounters(RemotableObjectInstance.Defects, LaneDefectSize.Medium);
        }
        public Stream Defects_GetLargeCounters()
        {
            return GetListCounters(RemotableObjectInstance.Defects, LaneDefectSize.Large); 
        }
        public Stream Defects_GetDeltaECounters()
        {
            // The stream holds a single Int32, this category's defect count.
            return GetCounterStream(RemotableObjectInstance.FeatureDefects.GetDefectCount(DefectCategory.DeltaE)); 
        }
        public Stream Defects_GetDistanceMonitoringCounters()
        {
            return GetCounterStream(RemotableObjectInstance.FeatureDefects.GetDefectCount(DefectCategory.DistanceMonitoring)); 
        }
        public Stream Defects_GetBarcodeCounters()
        {
            return GetCounterStream(RemotableObjectInstance.FeatureDefects.GetDefectCount(DefectCategory.Barcode)); 
        }
        public Stream Defects_GetOCRCounters()
        {
            return GetCounterStream(RemotableObjectInstance.FeatureDefects.GetDefectCount(DefectCategory.OCR));
        }

        #endregion /* counters */
        //new list driven defect methods
        public Stream LaneDisabled_GetCounters()
        {
            // LaneOffOn is an array of lists, so the stream holds the lane count and then one
            // count per lane.
            return GetListCounters(RemotableObjectInstance.LaneOffOn);
        }
        public Stream TrackEvents_GetCounters()
        {
            var j = RemotableObjectInstance.TrackEvents;
            // Resolves to the array overload: track count first, then each track's entry count.
            return GetListCounters(j);
        }
        public Stream LaneWaste_GetCounters()
        {
            var k = RemotableObjectInstance.LaneWaste;
            return GetListCounters(k);
        }
        public Stream WebWaste_GetCounter()
        {
            // WebWaste is one list, so only its Count is sent as one Int32.
            return GetListCounter(RemotableObjectInstance.WebWaste); 
        }


        /// <summary>
        /// Fields are written in a fixed order the client must read back with the same widths: bool
        /// (1 byte), production Int32, repeats Int32, count as double (8 bytes), six Int32 values,
        /// then the lane-state count and one Int32 per state. With 4 lanes that is 1+4+4+8+24+4+16
        /// = 61 bytes.
        /// </summary>
        public Stream GetAllMachineCounters()
        {
            double count;
            bool     running;
            ProductionStateID production;
            int      repeats, electricalEvents, hourMeter, encoder, defectsSmall, defectsMedium, defectsLarge;
            LaneProcessingState[] laneStates;

            RemotableObjectInstance.GetAllMachineCounters( out running, out production, out repeats, out count, out electricalEvents, 
                                                           out hourMeter, out encoder, out defectsSmall, out defectsMedium,out defectsLarge,
                                                           out laneStates);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            writer.Write(running);
            writer.Write((int)production);
            writer.Write(repeats);
            writer.Write(count); 
            writer.Write(electricalEvents);
            writer.Write(hourMeter);
            writer.Write(encoder);
            writer.Write(defectsSmall);
            writer.Write(defectsMedium);
            writer.Write(defectsLarge);
            writer.Write(laneStates.Length);
            for (int i = 0; i < laneStates.Length; i++)
                writer.Write( (int) laneStates[i]);

            // Rewind so the caller reads from the first byte rather than the end.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Same prefix as GetAllMachineCounters, then three inspection masks, four feature masks
        /// and three defect totals; mask widths follow their field types.
        /// </summary>
        public  Stream GetAllMachineCountersAndMasks()
        {
            double count;
            bool running;
            ProductionStateID production;
            int  repeats, electricalEvents, hourMeter, encoder, defectsSmall, defectsMedium, defectsLarge;
            LaneProcessingState[] laneStates;
            InspectionDefectsUpdateMasks     inspectionMasks;
            FeatureDefectsUpdateMasks        featureMasks;
            long  numSmall, numMedium, numLarge;
            
            RemotableObjectInstance.GetAllMachineCounters( out running, out production, out repeats, out count, out electricalEvents,
                                                           out hourMeter, out encoder, out defectsSmall, out defectsMedium,out defectsLarge,
                                                           out laneStates);
                        
            // Masks and totals come from a second call after the counters.
            RemotableObjectInstance.GetUpdateMasks(out inspectionMasks, out featureMasks, out numSmall, out numMedium, out numLarge);

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            writer.Write(running);
            writer.Write((int)production);
            writer.Write(repeats);            
            writer.Write(count);
            writer.Write(electricalEvents);
            writer.Write(hourMeter);
            writer.Write(encoder);
            writer.Write(defectsSmall);
            writer.Write(defectsMedium);
            writer.Write(defectsLarge);
            
            writer.Write(laneStates.Length);
            for (int i = 0; i < laneStates.Length; i++)
                writer.Write( (int) laneStates[i]);

            writer.Write(inspectionMasks.Small);
            writer.Write(inspectionMasks.Medium);
            writer.Write(inspectionMasks.Large);
            
            writer.Write(featureMasks.DistanceMonitoring);
            writer.Write(featureMasks.DeltaE);
            writer.Write(featureMasks.Barcode);
            writer.Write(featureMasks.OCR);
            
            // Each long total is cast to uint, keeping only its low 32 bits, so the client reads 4
            // bytes per total.
            writer.Write((uint)numSmall);
            writer.Write((uint)numMedium);
            writer.Write((uint)numLarge);

            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns the backing object itself.
        /// </summary>
        public IDefectsData GetRemotableObject()
        {
            return RemotableObjectInstance;
        }

        #region /* helpermethods */


        /// <summary>
        /// Sends only the list's Count as one Int32, none of the items.
        /// </summary>
        Stream GetListCounter<T>(List<T> list)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter((stream));
            writer.Write(list.Count);
            stream.Position = 0;
            return stream;
        }
        Stream GetCounterStream(int count)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter((stream));
            writer.Write(count);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Always reports exactly 64 lanes: a leading Int32 of 64, then the count for the given
        /// size of each lane 0 to 63.
        /// </summary>
        Stream GetListCounters(InspectionDefects defects, LaneDefectSize size)
        {
            
            var stream        =  new MemoryStream();
            var writer        =  new BinaryWriter((stream));
            
            writer.Write((int)64);            
            
            for (int i = 0; i < 64; i++)
                writer.Write(defects.GetDefectCountOfLaneBySize(i, size));
            
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Writes the array length, then each list's Count in array order; lists of 2, 0 and 5
        /// entries give 3, 2, 0, 5.
        /// </summary>
        Stream GetListCounters<T>(List<T>[] arrayOflist)
        {
            var memstream  = new MemoryStream();
            var writer        = new BinaryWriter((memstream));
            writer.Write(arrayOflist.Length);
            for (int i = 0; i < arrayOflist.Length; i++)
                writer.Write(arrayOflist[i].Count);
            
            memstream.Position = 0;
            return memstream;
        }

        /// <summary>
        /// Serializes custom bookmarks from index startWith onward with the shared io into its own
        /// rewound stream; GetRange must return a CustomizableBookmarkList or the cast throws.
        /// </summary>
        public Stream GetCustomBookmarks(int startWith)
        {
            var memstreamback     = new MemoryStream();
            var writeback         = new BinaryWriter((memstreamback));
            io.BinaryWrite(writeback, (CustomizableBookmarkList)RemotableObjectInstance.CustomBookmarks.GetRange(startWith));
            memstreamback.Position = 0;
            return memstreamback;            
        }

        #endregion /* helpermethods */
    }
}
