/*
 * Wraps a LaneError as the current selection and exposes its fields through ISelectedDefect and
 * ILaneError. It also records whether the whole repeat was chosen. Both constructors make sure the
 * wrapped error is never null, so the pass-through members can always dereference it.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace TubeSystem.Objects
{
    public class SelectedDefect : ISelectedDefect, ILaneError
    {
        private LaneError m_LaneError;
        private bool m_EntireRepeatSelected;

        public ILaneError LaneError => m_LaneError;
        public bool EntireRepeatSelected => m_EntireRepeatSelected;

        public int Lane => m_LaneError.Lane;
        public double DefectPosition => m_LaneError.DefectPosition;

        public InspectionDefectType DefectType => LaneError.DefectType;

        public int DefectStorageIndex => m_LaneError.DefectStorageIndex;

        public int EventStorageIndex => m_LaneError.EventStorageIndex;

        public int Track => m_LaneError.Track;

        public bool Accepted => m_LaneError.Accepted;

        /// <summary>
        /// Any negative position counts as no selection.
        /// </summary>
        public bool IsEmpty => DefectPosition < 0;

        public LaneType LaneMask => m_LaneError.LaneMask;

        public ILaneImageDefectMatrix DefectMatrix => m_LaneError.DefectMatrix;

        /// <summary>
        /// Invert and Toggle act on the wrapped LaneError instance itself, so a caller holding the
        /// same object sees the change.
        /// </summary>
        public void Invert(double maximum, int activeLanes) => m_LaneError.Invert(maximum, activeLanes);

        public bool Toggle(bool? toState) => m_LaneError.Toggle(toState);

        public SelectedDefect() {
            m_LaneError = new LaneError();
        }

        public SelectedDefect (LaneError error, bool entireRepeatSelected = false) {
            if (error == null ) {
                m_LaneError = new LaneError();
            } else {
                m_LaneError = error;
            }
            m_EntireRepeatSelected = entireRepeatSelected;
        }
    }
}
