/*
 * Keeps a roll's feature-inspection defects in four per-type lane collections (barcode, Delta E,
 * OCR and measurement) and fans each request out to them. Writes are routed by defect type or
 * flags, and reads are handled in one of four ways: concatenated, first non-null, nearest
 * position, or a single collection picked by category or track. The DistanceMonitoring category
 * always maps to the measurement collection. The Inverted flag is the only state shared across
 * calls: Invert flips it, and Clear, including the Clear inside AssignFrom, resets it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Enums.Inspection;
using TubeContracts.Inspection;
using TubeStorage.Binary;
using TubeSystem.Workflow;

namespace TubeSystem.Objects {
    public class FeatureDefects {
        /// <summary>
        /// Each collection is created once in the constructor with its own defect type and is never
        /// replaced, so clearing and copying change its contents in place.
        /// </summary>
        private RollMap.FeatureLanes m_DeltaEDefects;
        private RollMap.FeatureLanes m_BarcodeDefects;
        private RollMap.FeatureLanes m_OCRDefects;
        private RollMap.FeatureLanes m_MeasurementDefects;

        public FeatureDefects() {
            m_DeltaEDefects = new RollMap.FeatureLanes(InspectionDefectType.DeltaEDefect);
            m_BarcodeDefects = new RollMap.FeatureLanes(InspectionDefectType.BarcodeDefect);
            m_OCRDefects = new RollMap.FeatureLanes(InspectionDefectType.OCRDefect);
            m_MeasurementDefects = new RollMap.FeatureLanes(InspectionDefectType.MeasurementDefect);
        }

        /// <summary>
        /// True as soon as any of the four collections holds at least one entry.
        /// </summary>
        public bool HasDefects =>
                m_MeasurementDefects.Count > 0
                || m_DeltaEDefects.Count > 0
                || m_BarcodeDefects.Count > 0
                || m_OCRDefects.Count > 0;

        /// <summary>
        /// Tracks whether an odd number of Invert calls has happened since the last Clear; two
        /// Invert calls set it back to false.
        /// </summary>
        public bool Inverted { get; private set; }

        public void Clear() {
            m_DeltaEDefects.Clear();
            m_BarcodeDefects.Clear();
            m_OCRDefects.Clear();
            m_MeasurementDefects.Clear();
            Inverted = false;
        }

        /// <summary>
        /// Applies the same maximum and lane count to all four collections, so they stay mirrored
        /// together.
        /// </summary>
        public void Invert(double max, int lanes) {
            m_BarcodeDefects.Invert(max, lanes);
            m_DeltaEDefects.Invert(max, lanes);
            m_MeasurementDefects.Invert(max, lanes);
            m_OCRDefects.Invert(max, lanes);
            Inverted = !Inverted;
        }

        /// <summary>
        /// Routes by exact match on DefectType; a value that combines several flags, or any other
        /// type, matches no case and is dropped silently.
        /// </summary>
        public void Add(LaneError e) {
            switch (e.DefectType) {
                case InspectionDefectType.MeasurementDefect:
                    m_MeasurementDefects.Add(e);
                    break;

                case InspectionDefectType.DeltaEDefect:
                    m_DeltaEDefects.Add(e);
                    break;

                case InspectionDefectType.BarcodeDefect:
                    m_BarcodeDefects.Add(e);
                    break;

                case InspectionDefectType.OCRDefect:
                    m_OCRDefects.Add(e);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Unlike the other Add, this treats defectTypes as flags and adds one entry to each
        /// matching collection. It returns the entry from the last match in the order barcode,
        /// Delta E, measurement, OCR, so Barcode|OCR returns the OCR entry. It returns null when no
        /// listed flag is set.
        /// </summary>
        public LaneError Add(double pos, ILaneImageDefectMatrix defectMatrix, int defectStorageIndex, int eventStorageIndex, TubeContracts.Enums.InspectionDefectType defectTypes) {
            LaneError result = null;
            if (defectTypes.HasFlag(TubeContracts.Enums.InspectionDefectType.BarcodeDefect)) {
                result = m_BarcodeDefects.Add(pos, defectMatrix, defectStorageIndex, eventStorageIndex);
            }

            if (defectTypes.HasFlag(TubeContracts.Enums.InspectionDefectType.DeltaEDefect)) {
                result = m_DeltaEDefects.Add(pos, defectMatrix, defectStorageIndex, eventStorageIndex);
            }

            if (defectTypes.HasFlag(TubeContracts.Enums.InspectionDefectType.MeasurementDefect)) {
                result = m_MeasurementDefects.Add(pos, defectMatrix, defectStorageIndex, eventStorageIndex);
            }

            if (defectTypes.HasFlag(TubeContracts.Enums.InspectionDefectType.OCRDefect)) {
                result = m_OCRDefects.Add(pos, defectMatrix, defectStorageIndex, eventStorageIndex);
            }

            return result;
        }

        /// <summary>
        /// Serialises the chosen category's defects from the given start value. Any category other
        /// than the four listed throws NotSupportedException.
        /// </summary>
        public Stream RemoteToBinaryStreamWithLast(DefectCategory type, BinaryTypeIO io, int from) {
            switch (type) {
                case DefectCategory.Barcode:
                    return m_BarcodeDefects.RemoteToBinaryStreamWithLast(io, from);

                case DefectCategory.DeltaE:
                    return m_DeltaEDefects.RemoteToBinaryStreamWithLast(io, from);

                case DefectCategory.DistanceMonitoring:
                    return m_MeasurementDefects.RemoteToBinaryStreamWithLast(io, from);

                case DefectCategory.OCR:
                    return m_OCRDefects.RemoteToBinaryStreamWithLast(io, from);

                default:
                    throw new System.NotSupportedException($"Type '{type}' is not supported in this context.");
            }
        }

        /// <summary>
        /// Lane-restricted form of the overload above; note that lane moves from second parameter
        /// here to last argument in the collection call.
        /// </summary>
        public Stream RemoteToBinaryStreamWithLast(DefectCategory type, int lane, BinaryTypeIO io, int from) {
            switch (type) {
                case DefectCategory.Barcode:
                    return m_BarcodeDefects.RemoteToBinaryStreamWithLast(io, from, lane);

                case DefectCategory.DeltaE:
                    return m_DeltaEDefects.RemoteToBinaryStreamWithLast(io, from, lane);

                case DefectCategory.DistanceMonitoring:
                    return m_MeasurementDefects.RemoteToBinaryStreamWithLast(io, from, lane);

                case DefectCategory.OCR:
                    return m_OCRDefects.RemoteToBinaryStreamWithLast(io, from, lane);

                default:
                    throw new System.NotSupportedException($"Type '{type}' is not supported in this context.");
            }
        }

        /// <summary>
        /// Checks the collections in priority order barcode, Delta E, measurement, OCR; once one
        /// returns a defect, the ??= skips the later searches.
        /// </summary>
        public LaneError FindDefect(double defectPosition, int activeLanes) {
            var res = m_BarcodeDefects.FindDefect(defectPosition, activeLanes);
            res ??= m_DeltaEDefects.FindDefect(defectPosition, activeLanes);
            res ??= m_MeasurementDefects.FindDefect(defectPosition, activeLanes);
            res ??= m_OCRDefects.FindDefect(defectPosition, activeLanes);
            return res;
        }

        /// <summary>
        /// Concatenates in barcode, Delta E, measurement, OCR order without sorting or removing
        /// duplicates.
        /// </summary>
        public IEnumerable<LaneError> GetAllDefectsOnRepeat(double defectPosition, int activeLanes) {
            var res = new List<LaneError>();
            res.AddRange(m_BarcodeDefects.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            res.AddRange(m_DeltaEDefects.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            res.AddRange(m_MeasurementDefects.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            res.AddRange(m_OCRDefects.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            return res;
        }

        /// <summary>
        /// Asks each collection for its next defective repeat after from and returns the one at the
        /// smallest position. For example, barcode at 12.0 and OCR at 10.5 return the OCR entry.
        /// Returns null if all four find nothing.
        /// </summary>
        public LaneError FindNextDefectiveRepeats(double from, int activeLanes, DefectSearchTypes findAccepted, DefectWorkflowData workflow) {
            var sortedDict = new SortedDictionary<double, LaneError>();
            // Skips null results, and on an equal position keeps the first one added, so ties go
            // to barcode, then measurement, OCR, Delta E.
            void addToDict(SortedDictionary<double, LaneError> dic, LaneError l) {
                if (l != null && !dic.ContainsKey(l.DefectPosition)) {
                    dic.Add(l.DefectPosition, l);
                }
            }

            addToDict(sortedDict, m_BarcodeDefects.FindNextDefectiveRepeat(from, activeLanes, findAccepted, workflow));
            addToDict(sortedDict, m_MeasurementDefects.FindNextDefectiveRepeat(from, activeLanes, findAccepted, workflow));
            addToDict(sortedDict, m_OCRDefects.FindNextDefectiveRepeat(from, activeLanes, findAccepted, workflow));
            addToDict(sortedDict, m_DeltaEDefects.FindNextDefectiveRepeat(from, activeLanes, findAccepted, workflow));

            // SortedDictionary orders keys ascending, so element 0 is the lowest position.
            return sortedDict.Count > 0 ? sortedDict.ElementAt(0).Value : null;
        }

        /// <summary>
        /// Clear runs first, so existing entries are removed and Inverted ends up false whatever
        /// the state of other. Each collection then copies from its counterpart through the lane
        /// filter, which means other must not be null.
        /// </summary>
        public void AssignFrom(FeatureDefects other, Workflow.ILanesFilter laneFilter) {
            Clear();
            m_BarcodeDefects.AssignFrom(other.m_BarcodeDefects, laneFilter);
            m_DeltaEDefects.AssignFrom(other.m_DeltaEDefects, laneFilter);
            m_MeasurementDefects.AssignFrom(other.m_MeasurementDefects, laneFilter);
            m_OCRDefects.AssignFrom(other.m_OCRDefects, laneFilter);
        }

        /// <summary>
        /// Mirror of FindNextDefectiveRepeats that returns the candidate at the largest position,
        /// with the same null handling and tie order.
        /// </summary>
        public LaneError FindPreviousDefectiveRepeat(double from, int activeLanes, DefectSearchTypes findAccepted, DefectWorkflowData Workflow) {
            var sortedDict = new SortedDictionary<double, LaneError>();
            void addToDict(SortedDictionary<double, LaneError> dic, LaneError l) {
                if (l != null && !dic.ContainsKey(l.DefectPosition)) {
                    dic.Add(l.DefectPosition, l);
                }
            }

            addToDict(sortedDict, m_BarcodeDefects.FindPreviousDefectiveRepeat(from, activeLanes, findAccepted, Workflow));
            addToDict(sortedDict, m_MeasurementDefects.FindPreviousDefectiveRepeat(from, activeLanes, findAccepted, Workflow));
            addToDict(sortedDict, m_OCRDefects.FindPreviousDefectiveRepeat(from, activeLanes, findAccepted, Workflow));
            addToDict(sortedDict, m_DeltaEDefects.FindPreviousDefectiveRepeat(from, activeLanes, findAccepted, Workflow));


            // The last key in ascending order is the highest position.
            return sortedDict.Count > 0 ? sortedDict.ElementAt(sortedDict.Count - 1).Value : null;
        }

        /// <summary>
        /// Unknown categories return 0 here instead of throwing as the stream methods do.
        /// </summary>
        public int GetDefectCount(DefectCategory cat) {
            switch (cat) {
                case DefectCategory.Barcode:
                    return m_BarcodeDefects.Count;

                case DefectCategory.DeltaE:
                    return m_DeltaEDefects.Count;

                case DefectCategory.DistanceMonitoring:
                    return m_MeasurementDefects.Count;

                case DefectCategory.OCR:
                    return m_OCRDefects.Count;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Passes a fixed argument of 64 rather than a caller's active-lane count, then keeps only
        /// entries whose Accepted is true.
        /// </summary>
        public ListLaneError GetAllAcceptedDefects() {
            var res = new ListLaneError();
            res.AddRange(m_BarcodeDefects.GetAllEntriesUnsortedWithDuplicates(64).Where(d => d.Accepted));
            res.AddRange(m_DeltaEDefects.GetAllEntriesUnsortedWithDuplicates(64).Where(d => d.Accepted));
            res.AddRange(m_MeasurementDefects.GetAllEntriesUnsortedWithDuplicates(64).Where(d => d.Accepted));
            res.AddRange(m_OCRDefects.GetAllEntriesUnsortedWithDuplicates(64).Where(d => d.Accepted));
            return res;
        }		
		/// <summary>
		/// Compares track against the ids of the shared RollMapTracks instance; any track that is
		/// not the barcode, Delta E or number recognition id falls through to the measurement
		/// collection.
		/// </summary>
		public List<LaneError> GetTrackEvents(int track, int activeLanes) {
            var collection = m_MeasurementDefects;
            if (track == RollMap.RollMapTracks.Instance.BarcodeTrackId)
                collection = m_BarcodeDefects;
            else if (track == RollMap.RollMapTracks.Instance.DeltaETrackId)
                collection = m_DeltaEDefects;
            else if (track == RollMap.RollMapTracks.Instance.NumberRecognitionTrackId)
                collection = m_OCRDefects;

            return collection.GetAllEntriesUnsortedWithDuplicates(activeLanes);
        }

		/// <summary>
		/// Collects the lane's defects from all four collections in barcode, Delta E, measurement,
		/// OCR order.
		/// </summary>
		public IEnumerable<LaneError> GetAllDefectsOnLane(int lane) {
            var res = new ListLaneError();
            if (Inverted) {
                res.InvertEntries(0, 0);
            }
            res.AddRange(m_BarcodeDefects.GetAllDefectsFromLane(lane));
            res.AddRange(m_DeltaEDefects.GetAllDefectsFromLane(lane));
            res.AddRange(m_MeasurementDefects.GetAllDefectsFromLane(lane));
            res.AddRange(m_OCRDefects.GetAllDefectsFromLane(lane));
            return res;
        }

        /// <summary>
        /// Uses each collection's lane indexer; an unknown category gets a new empty list, so
        /// anything added to it is not stored.
        /// </summary>
        public IList<LaneError> GetLaneByType(int lane, DefectCategory cat) {
            switch (cat) {
                case DefectCategory.Barcode:
                    return m_BarcodeDefects[lane];

                case DefectCategory.DeltaE:
                    return m_DeltaEDefects[lane];

                case DefectCategory.DistanceMonitoring:
                    return m_MeasurementDefects[lane];

                case DefectCategory.OCR:
                    return m_OCRDefects[lane];

                default:
                    return new List<LaneError>();
            }
        }

        /// <summary>
        /// Takes a fresh snapshot of every collection's remote update mask; the DistanceMonitoring
        /// field is filled from the measurement collection.
        /// </summary>
        public FeatureDefectsUpdateMasks GetUpdateMasks() {
            return new FeatureDefectsUpdateMasks() {
                DistanceMonitoring = m_MeasurementDefects.GetRemoteUpdateMasks(),
                DeltaE = m_DeltaEDefects.GetRemoteUpdateMasks(),
                Barcode = m_BarcodeDefects.GetRemoteUpdateMasks(),
                OCR = m_OCRDefects.GetRemoteUpdateMasks()
            };
        }

        /// <summary>
        /// Only entries carrying the barcode flag are toggled, by position and only in the barcode
        /// collection; entries of every other type pass through unchanged.
        /// </summary>
        public void ToggleDefects(ListLaneError acceptedFeatureDefects, bool accepted, int activeLanes) {
            foreach (var error in acceptedFeatureDefects) {
                if ((error.DefectType & InspectionDefectType.BarcodeDefect) > 0) {
                    m_BarcodeDefects.Toggle(error.DefectPosition, accepted, activeLanes);
                }
            }
        }

        /// <summary>
        /// Same concatenation order as the other aggregate queries, using the caller's active-lane
        /// count.
        /// </summary>
        public IEnumerable<LaneError> GetAllDefects(int activeLanes) {
            var res = new List<LaneError>();
            res.AddRange(m_BarcodeDefects.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            res.AddRange(m_DeltaEDefects.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            res.AddRange(m_MeasurementDefects.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            res.AddRange(m_OCRDefects.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            return res;
        }
    }

    public class InspectionDefectsUpdateMasks {
        public long Small;
        public long Medium;
        public long Large;
    }

    /// <summary>
    /// One mask per feature category, filled by GetUpdateMasks.
    /// </summary>
    public class FeatureDefectsUpdateMasks {
        public long DistanceMonitoring;
        public long DeltaE;
        public long Barcode;
        public long OCR;
    }
}
