/*
 * Reads one lane header of a DefectFileEntryData at a time: SelectIndexedPosition chooses the
 * index, and the properties then read that header's lane number and defective image mask.
 */
using TubeContracts.Inspection;

namespace TubeRecorder.DefectFile
{
#pragma warning disable 1591
    public class DefectFileEntryLane
    {
        private DefectFileEntryData m_entryData;
        /// <summary>
        /// Starts at 0, so the first lane header is read until another index is selected.
        /// </summary>
        private int m_currentIndex;

        public DefectFileEntryLane(DefectFileEntryData aDefectFileEntryData)
        {
            m_entryData = aDefectFileEntryData;
        }

        public int RealLaneNumber { get { return m_entryData.m_laneHeaders[m_currentIndex].LaneIndex; } }

        public uint DefectiveImageMask { get { return m_entryData.m_laneHeaders[m_currentIndex].DefectiveImageMask; } }

        public int FirstDefectiveImageIndex { get { return DefectFileEntryData.GetFirstSetBit(DefectiveImageMask); } }

        public void SelectIndexedPosition(int aIndexedPosition)
        {
            m_currentIndex = aIndexedPosition;
        }
    }
#pragma warning restore 1591
}
